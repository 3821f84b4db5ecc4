/*
 * Time units numbered 0 to 3 from Seconds up to Days, with Seconds as the default.
 */
namespace MisaZo.Enums;

public enum TimeSpanConversionType
{
    Seconds = 0,
    Minutes,
    Hours,
    Days
}
