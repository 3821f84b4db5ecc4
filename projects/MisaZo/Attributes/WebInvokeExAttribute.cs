/*
 * Attribute with settable request and response formats, which both default to Builtin (0); without
 * AttributeUsage it may be placed on any target.
 */
namespace MisaZo.Attributes;

using System;

using MisaZo.Enums;

public class WebInvokeExAttribute : Attribute
{
    public WebInvokeExAttribute()
    {
    }

    public WebMessageFormatEx RequestFormat { get; set; }

    public WebMessageFormatEx ResponseFormat { get; set; }
}
