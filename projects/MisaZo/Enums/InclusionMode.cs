/*
 * Two filtering modes, where OnlyIncluded is 0 and so is the default of an unset value.
 */
namespace MisaZo.Enums;

public enum InclusionMode
{
    OnlyIncluded = 0,
    AllExceptExcluded
}
