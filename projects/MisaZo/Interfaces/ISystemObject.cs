/*
 * Contract for objects that carry a readable and writable System flag.
 */
namespace MisaZo.Interfaces;

public interface ISystemObject
{
    bool System { get; set; }
}
