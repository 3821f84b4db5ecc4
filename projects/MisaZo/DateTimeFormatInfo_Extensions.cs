/*
 * Writes a DateTimeFormatInfo as a JSON object that holds only the settings that differ from the
 * invariant culture, so an instance matching it in every checked setting comes out as an empty
 * object. The checks run in a fixed order inside one writer.Object callback, and each pairs a
 * PropertyName with a Value or an Array call. Anything reading this output has to treat an absent
 * property as the invariant value.
 */
using System;
using System.Globalization;
using System.Linq;
using MisaZo.Json;

public static class _DateTimeFormatInfo_Extensions
{
    /// <summary>
    /// The baseline for every comparison below, fetched once and shared by all calls.
    /// </summary>
    private static readonly DateTimeFormatInfo _default = CultureInfo.InvariantCulture.DateTimeFormat;

    public static void Serialize(this DateTimeFormatInfo This, IJsonWriter writer)
    {
        writer.Object(() =>
            {
                // The first day is compared with Sunday directly rather than with _default, and
                // the enum is passed to writer.Value as it is.
                if (This.FirstDayOfWeek != DayOfWeek.Sunday)
                {
                    writer.PropertyName("FirstDayOfWeek");
                    writer.Value(This.FirstDayOfWeek);
                }

                // SequenceEqual compares element by element in order, so one differing day name,
                // e.g. at index 1, writes the whole seven-item array.
                if (!This.DayNames.SequenceEqual(_default.DayNames))
                {
                    writer.PropertyName("DayNames");
                    writer.Array(This.DayNames);
                }

                if (!This.AbbreviatedDayNames.SequenceEqual(_default.AbbreviatedDayNames))
                {
                    writer.PropertyName("AbbreviatedDayNames");
                    writer.Array(This.AbbreviatedDayNames);
                }

                if (!This.ShortestDayNames.SequenceEqual(_default.ShortestDayNames))
                {
                    writer.PropertyName("ShortestDayNames");
                    writer.Array(This.ShortestDayNames);
                }

                if (!This.MonthNames.SequenceEqual(_default.MonthNames))
                {
                    writer.PropertyName("MonthNames");
                    writer.Array(This.MonthNames);
                }

                if (!This.AbbreviatedMonthNames.SequenceEqual(_default.AbbreviatedMonthNames))
                {
                    writer.PropertyName("AbbreviatedMonthNames");
                    writer.Array(This.AbbreviatedMonthNames);
                }

                // String Equals here is ordinal and case-sensitive, so "am" counts as different
                // from "AM" and is written.
                if (!This.AMDesignator.Equals(_default.AMDesignator))
                {
                    writer.PropertyName("AMDesignator");
                    writer.Value(This.AMDesignator);
                }

                if (!This.PMDesignator.Equals(_default.PMDesignator))
                {
                    writer.PropertyName("PMDesignator");
                    writer.Value(This.PMDesignator);
                }

                if (!This.DateSeparator.Equals(_default.DateSeparator))
                {
                    writer.PropertyName("DateSeparator");
                    writer.Value(This.DateSeparator);
                }

                if (!This.TimeSeparator.Equals(_default.TimeSeparator))
                {
                    writer.PropertyName("TimeSeparator");
                    writer.Value(This.TimeSeparator);
                }

                if (!This.ShortDatePattern.Equals(_default.ShortDatePattern))
                {
                    writer.PropertyName("ShortDatePattern");
                    writer.Value(This.ShortDatePattern);
                }

                if (!This.ShortTimePattern.Equals(_default.ShortTimePattern))
                {
                    writer.PropertyName("ShortTimePattern");
                    writer.Value(This.ShortTimePattern);
                }
            });
    }
}
