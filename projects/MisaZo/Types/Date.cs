/*
 * Stores a calendar date as one count of days from 1/1/1, so comparison, subtraction and adding
 * days are plain integer operations. Year, month and day are recomputed from the count on each
 * access by splitting it into 400-, 100-, 4- and 1-year cycles. The year/month/day constructor
 * accepts only years 1 to 9999. Conversion to DateTime, formatting and hashing go through
 * DateTime; conversion from DateTime, parsing and comparing a DateTime go through its GetDate.
 */
namespace MisaZo.Types;

using System;

/// <summary>
/// Represents a date starting with year 1, month 1, day 1
/// </summary>
public struct Date : IFormattable, IComparable, IComparable<Date>
{
  private enum Part
  {
    Year,
    DayOfYear,
    Month,
    DayOfMonth,
  }

  public const int NumDaysInYear = 365;
  /// <summary>
  /// 4 years hold 1461 days, 100 years hold 36524 (one fewer leap day) and 400 years hold 146097.
  /// </summary>
  public const int NumDaysIn4Years = NumDaysInYear * 4 + 1;
  public const int NumDaysIn100Years = NumDaysIn4Years * 25 - 1;
  public const int NumDaysIn400Years = NumDaysIn100Years * 4 + 1;
  /// <summary>
  /// Cumulative days before each month. Index 12 is the year length. The tables check day ranges
  /// and locate the month in GetPart.
  /// </summary>
  public static readonly int[] DaysToMonth = new int[] { 0, 31, 59, 90, 120, 151, 181, 212, 243, 273, 304, 334, 365 };
  public static readonly int[] DaysToMonthLeap = new int[] { 0, 31, 60, 91, 121, 152, 182, 213, 244, 274, 305, 335, 366 };

  public static readonly Date MinValue = new Date() { _value = 0 };
  /// <summary>
  /// int.MaxValue days lies far past year 9999, so this value cannot convert to DateTime.
  /// </summary>
  public static readonly Date MaxValue = new Date() { _value = int.MaxValue };

  /// <summary>
  /// Zero-based day count, where 0 is 1/1/1.
  /// </summary>
  private int _value;

  public static Date Today => DateTime.Today.GetDate();

  public static implicit operator DateTime(Date value) => new DateTime(year: value.Year, month: value.Month, day: value.Day);
  public static explicit operator Date(DateTime value) => value.GetDate();

  public static bool operator >(Date left, Date right) => left._value > right._value;
  public static bool operator <(Date left, Date right) => left._value < right._value;
  public static bool operator ==(Date left, Date right) => left._value == right._value;
  public static bool operator !=(Date left, Date right) => left._value != right._value;
  public static bool operator >=(Date left, Date right) => left._value >= right._value;
  public static bool operator <=(Date left, Date right) => left._value <= right._value;

  /// <summary>
  /// No range check, so the result may be negative or beyond year 9999.
  /// </summary>
  public static Date operator +(Date left, DaySpan right) => new Date() { _value = left._value + right.Days };
  public static DaySpan operator -(Date left, Date right) => new DaySpan(left._value - right._value);
  public static Date operator -(Date left, DaySpan right) => new Date() { _value = left._value - right.Days };

  public static Date Min(Date left, Date right) => left < right ? left : right;
  public static Date Max(Date left, Date right) => left > right ? left : right;

  public static Date Parse(string str) => DateTime.Parse(str).GetDate();
  public static Date Parse(string str, System.Globalization.CultureInfo cultureInfo) => DateTime.Parse(str, cultureInfo).GetDate();
  public static Date Parse(string str, System.Globalization.DateTimeFormatInfo format) => DateTime.Parse(str, format).GetDate();

  public Date(int year, int month, int day)
  {
    if (year < 1 || year > 9999) throw new ArgumentOutOfRangeException(nameof(year));
    if (month < 1 || month > 12) throw new ArgumentOutOfRangeException(nameof(month));

    int[] daysToMonthTable = DateTime.IsLeapYear(year) ? DaysToMonthLeap : DaysToMonth;
    // The month length is the difference between adjacent table entries, e.g. February in a leap
    // year is 60 - 31 = 29.
    if (day < 1 || day > daysToMonthTable[month] - daysToMonthTable[month - 1]) throw new ArgumentOutOfRangeException(nameof(day));

    year--;
    month--;
    day--;

    // Example 2000-03-01: year 1999 gives 729635 + 499 - 19 + 4 = 730119 days before 2000. The
    // leap table adds 60 for two months and day adds 0, so the count is 730179.
    _value = (year * NumDaysInYear + year / 4 - year / 100 + year / 400) + daysToMonthTable[month] + day;
  }

  public int Year => GetPart(Part.Year);
  public int DayOfYear => GetPart(Part.DayOfYear);
  public int Month => GetPart(Part.Month);
  public int Day => GetPart(Part.DayOfMonth);

  /// <summary>
  /// Day 0 was a Monday, and (0 + 1) % 7 = 1 is DayOfWeek.Monday.
  /// </summary>
  public DayOfWeek DayOfWeek => (DayOfWeek)((_value + 1) % 7);

  public Date FirstDayOfMonth => this - new DaySpan(Day - 1);


  public Date AddDays(int days)
  {
    return new Date() { _value = _value + days };
  }

  /// <summary>
  /// Example: Jan 31 plus 1 month gives num 1, so month is 2 and the day is clamped to 28 or 29.
  /// From January, -1 gives num -1, so month is 12 + 0 = 12 and the year changes by -12 / 12 = -1.
  /// </summary>
  public Date AddMonths(int months)
  {
    if (months < -120000 || months > 120000)
    {
      throw new ArgumentOutOfRangeException(nameof(months));
    }
    int year = this.Year;
    int month = this.Month;
    int day = this.Day;
    int num = month - 1 + months;
    if (num >= 0)
    {
      month = (num % 12 + 1);
      year += num / 12;
    }
    else
    {
      month = 12 + (num + 1) % 12;
      year += (num - 11) / 12;
    }
    if (year < 1 || year > 9999)
    {
      throw new ArgumentOutOfRangeException(nameof(months));
    }
    int num2 = DateTime.DaysInMonth(year, month);
    if (day > num2)
    {
      day = num2;
    }
    return new Date(year, month, day);
  }

  /// <summary>
  /// Clamps the day only when the new year is valid. An invalid year goes to the constructor, which
  /// throws. Example: Feb 29, 2024 plus 1 gives Feb 28, 2025.
  /// </summary>
  public Date AddYears(int number)
  {
    int year = Year + number;
    int day = Day;
    if (year >= 1 && year <= 9999)
    {
      day = Math.Min(day, DateTime.DaysInMonth(year, Month));
    }
    return new Date(year, Month, day);
  }

  public int DiffYears(Date date) => Year - date.Year;
  /// <summary>
  /// Compares calendar fields only, ignoring days. Jan 31 against Dec 31 of the year before gives
  /// 1.
  /// </summary>
  public int DiffMonths(Date date) => Month - date.Month + (Year - date.Year) * 12;
  public int DiffDays(Date date) => _value - date._value;

  public override string ToString()
  {
    // Numbers are not padded, e.g. 2024/3/5.
    return Year.ToString() + "/" + Month.ToString() + "/" + Day.ToString();
  }

  public string ToString(string format, IFormatProvider formatProvider)
  {
    return ((DateTime)this).ToString(format, formatProvider);
  }

  public string ToString(string format)
  {
    return ((DateTime)this).ToString(format);
  }

  public override bool Equals(object obj)
  {
    // A DateTime is equal only when its time of day is zero and its date matches.
    if (obj is Date d)
      return _value == d._value;
    else if (obj is DateTime dateTime)
      return dateTime.TimeOfDay == TimeSpan.Zero && dateTime.GetDate() == this;
    else
      return false;
  }

  public override int GetHashCode()
  {
    // For years up to 9999 this uses DateTime's hash, so a Date and an equal midnight DateTime
    // hash alike, as Equals requires.
    if (Year <= 9999)
      return ((DateTime)this).GetHashCode();
    return _value.GetHashCode();
  }

  public int CompareTo(object obj)
  {
    if (obj is Date d)
      return _value.CompareTo(d._value);
    else if (obj is DateTime dateTime)
      return _value.CompareTo(dateTime.GetDate()._value);
    else
      throw new ArgumentException("Object must be of type Date or DateTime.", nameof(obj));
  }

  public int CompareTo(Date other) => _value.CompareTo(other._value);

  /// <summary>
  /// Peels off whole 400-, 100-, 4- and 1-year cycles from the day count, then finds the month in
  /// the cumulative table.
  /// </summary>
  private int GetPart(Part part)
  {
    int num = _value;

    int num400 = num / NumDaysIn400Years;
    num -= num400 * NumDaysIn400Years;

    int num100 = num / NumDaysIn100Years;
    // The last day of a 400-year cycle would give 4 centuries. Clamping to 3 keeps it as the final
    // leap day of the fourth century.
    if (num100 == 4) { num100 = 3; }
    num -= num100 * NumDaysIn100Years;

    int num4 = num / NumDaysIn4Years;
    num -= num4 * NumDaysIn4Years;

    int num1 = num / NumDaysInYear;
    // Day 1460 of a 4-year cycle would give 4. Clamping keeps it as day 366 of the leap year.
    if (num1 == 4) { num1 = 3; }

    if (part == Part.Year) { return num400 * 400 + num100 * 100 + num4 * 4 + num1 + 1; }

    num -= num1 * NumDaysInYear;
    if (part == Part.DayOfYear) { return num + 1; }

    // The fourth year of each 4-year block is leap, except in the last block of a century (num4
    // 24), unless that century ends a 400-year cycle (num100 3).
    int[] dayToMonthTable = (num1 == 3) && ((num4 != 24) || (num100 == 3)) ? DaysToMonthLeap : DaysToMonth;

    // No month reaches 64 days, so num / 64 never passes the correct index. The loop stops at the
    // first entry above num, which is the 1-based month. Example: num 59 in a common year stops at
    // m 3 with day 59 - 59 + 1 = 1, i.e. March 1.
    int m = num >> 6;
    while (num >= dayToMonthTable[m]) { m++; };

    if (part == Part.Month) { return m; }
    return num - dayToMonthTable[m - 1] + 1;
  }
}
