/*
 * Two numbered date enums; DateTimePartType repeats DatePartType's values 1 to 5 and adds time
 * parts 6 to 9, so neither has a member for the default value 0.
 */
namespace MisaZo.Enums;

public enum DatePartType
{
    Year = 1,
    Month = 2,
    Day = 3,
    DayOfWeek = 4,
    DayOfYear = 5,
}

public enum DateTimePartType
{
    Year = 1,
    Month = 2,
    Day = 3,
    DayOfWeek = 4,
    DayOfYear = 5,
    Hour = 6,
    Minute = 7,
    Second = 8,
    Millisecond = 9
}
