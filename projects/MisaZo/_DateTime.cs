/*
 * Counts differences in calendar units, where each finer unit builds on the next coarser one. Also
 * rounds down, finds the next or previous day, and reinterprets a value's kind.
 */
using System;
using MisaZo.Attributes;
using MisaZo.Types;

namespace MisaZo
{
    public static class _DateTime_Extensions
    {
        public static int DiffDays(this DateTime This, DateTime dateTime) => This.GetDate().DiffDays(dateTime.GetDate());

        /// <summary>
        /// Beyond the day count, only the Hour fields are used, so minutes and smaller units are
        /// ignored.
        /// </summary>
        public static int DiffHours(this DateTime This, DateTime dateTime) => This.DiffDays(dateTime) * 24 + This.Hour - dateTime.Hour;

        public static int DiffMilliseconds(this DateTime This, DateTime dateTime) => This.DiffSeconds(dateTime) * 1000 + This.Millisecond - dateTime.Millisecond;

        public static int DiffMinutes(this DateTime This, DateTime dateTime) => This.DiffHours(dateTime) * 60 + This.Minute - dateTime.Minute;

        /// <summary>
        /// Only month and year fields are used: January compared with December of the previous year
        /// gives 1, even when the two values are a day apart.
        /// </summary>
        public static int DiffMonths(this DateTime This, DateTime dateTime) => (This.Month - dateTime.Month) + ((This.Year - dateTime.Year) * 12);

        public static int DiffSeconds(this DateTime This, DateTime dateTime) => This.DiffMinutes(dateTime) * 60 + This.Second - dateTime.Second;

        public static int DiffYears(this DateTime This, DateTime dateTime) => This.Year - dateTime.Year;

        public static DateTime FloorToMillisecond(this DateTime This)
        {
            // One millisecond is 10,000 ticks; 10,000,000 ticks are used below for one second.
            return This - TimeSpan.FromTicks(This.Ticks % 10000L);
        }

        public static DateTime FloorToSecond(this DateTime This)
        {
            return This - TimeSpan.FromTicks(This.Ticks % 10000000L);
        }

        public static DateTime GetNext(this DateTime This, DayOfWeek dayOfWeek)
        {
            // The step is always 0 to 6 days, so the same weekday returns today at midnight. From
            // Friday(5) to Monday(1), (7+1-5)%7 gives 3 days.
            return This.AddDays((7 + (int)(dayOfWeek - This.DayOfWeek)) % 7).Date;
        }

        /// <summary>
        /// The time of day is kept. A day beyond the current month's length spills into the next
        /// month through AddDays.
        /// </summary>
        public static DateTime GetNextDayOfMonth(this DateTime This, int day)
        {
            if (This.Day > day)
                return This.AddDays(day - This.Day).AddMonths(1);

            return This.AddDays(day - This.Day);
        }

        public static DateTime GetPrevious(this DateTime This, DayOfWeek dayOfWeek)
        {
            // The C# remainder keeps the dividend's sign, so the step is 0 to -6. From Friday to
            // Monday, (1-5-7)%7 gives -4.
            return This.AddDays(((((int)(dayOfWeek - This.DayOfWeek)) - 7) % 7)).Date;
        }

        public static DateTime ToLocalAlways(this DateTime This)
        {
            // The ticks are treated as UTC whatever the value's Kind, so a value that is already
            // local is shifted again.
            return new DateTime(This.Ticks, DateTimeKind.Utc).ToLocalTime();
        }

        public static DateTime ToUniversalAlways(this DateTime This)
        {
            return new DateTime(This.Ticks, DateTimeKind.Local).ToUniversalTime();
        }
    }
}
