/*
 * Wraps a whole number of days for date arithmetic. Conversion from TimeSpan keeps only
 * TimeSpan.Days, dropping hours and smaller parts.
 */
namespace MisaZo.Types;

using System;

public struct DaySpan
{
  public static explicit operator DaySpan(TimeSpan timeSpan) => new DaySpan(timeSpan.Days);
  public static explicit operator TimeSpan(DaySpan daySpan) => new TimeSpan(daySpan.Days, 0, 0, 0);

  /// <summary>
  /// Goes through DateTime.AddDays, so the time of day is kept.
  /// </summary>
  public static DateTime operator +(DateTime dateTime, DaySpan daySpan) => dateTime.AddDays(daySpan.Days);

  private readonly int _value;
  public DaySpan(int days)
  {
    _value = days;
  }
  public int Days => _value;
}
