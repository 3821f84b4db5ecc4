/*
 * Two message formats, where Builtin is 0 and so is the value of any unset field.
 */
namespace MisaZo.Enums;

public enum WebMessageFormatEx
{
    Builtin = 0,
    Form
}
