/*
 * Data-free marker attribute that can be placed on properties and fields alike.
 */
namespace MisaZo.Attributes;

using System;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class XmlPreventGetOnDeserializeAttribute : Attribute
{
    public XmlPreventGetOnDeserializeAttribute()
    {
    }
}
