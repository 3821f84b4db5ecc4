/*
 * Contract for objects that carry a readable and writable Guid identifier.
 */
using System;

namespace MisaZo.Interfaces;

public interface IGuidObject
{
    Guid Guid { get; set; }
}
