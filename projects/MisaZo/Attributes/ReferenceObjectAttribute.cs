/*
 * Parameterless marker attribute that can be applied only to properties and holds no data.
 */
namespace MisaZo.Attributes;

using System;

[AttributeUsage(AttributeTargets.Property)]
public class ReferenceObjectAttribute : Attribute
{
    public ReferenceObjectAttribute()
    {
    }
}
