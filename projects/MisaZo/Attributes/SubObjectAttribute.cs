/*
 * Parameterless marker attribute, limited to properties, that carries no values of its own.
 */
namespace MisaZo.Attributes;

using System;

[AttributeUsage(AttributeTargets.Property)]
public class SubObjectAttribute : Attribute
{
    public SubObjectAttribute()
    {
    }
}
