/*
 * Method-level attribute that holds one string, Properties, which is set through its constructor
 * and can't be changed afterward.
 */
namespace MisaZo.Attributes;

using System;

[AttributeUsage(AttributeTargets.Method)]
public class JsonResponseAttribute : Attribute
{
    public JsonResponseAttribute(string properties)
    {
        Properties = properties;
    }

    public string Properties { get; private set; }
}
