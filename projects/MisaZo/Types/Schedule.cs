/*
 * Describes a recurring schedule as four frequencies for month, week, day and time, each a repeat
 * interval plus a list of ranges. The default constructor creates only Time, and the copy
 * constructor clones each frequency that is present. Schedule equality compares the four
 * frequencies, and Frequency equality ignores the order of its ranges.
 */
namespace MisaZo.Types;

using System;
using System.Collections.Generic;
using System.Linq;


public class Schedule
{
    public Schedule()
    {
        Time = new Frequency<TimeSpan>();
    }

    public Schedule(Schedule source)
    {
        // Requires source.Time to be non-null, since Time is cloned directly while the other three
        // go through IfNotNullClone.
        Month = source.Month.IfNotNullClone();
        Week = source.Week.IfNotNullClone();
        Day = source.Day.IfNotNullClone();
        Time = source.Time.Clone();
    }

    public Frequency<int> Month { get; set; }
    public Frequency<int> Week { get; set; }
    public Frequency<int> Day { get; set; }
    public Frequency<TimeSpan> Time { get; set; }

    public override bool Equals(object obj)
    {
        // The as cast yields null for other types, which the typed overload reports as unequal.
        return Equals(obj as Schedule);
    }

    public virtual bool Equals(Schedule obj)
    {
        return obj != null &&
            Equals(Month, obj.Month) &&
            Equals(Week, obj.Week) &&
            Equals(Day, obj.Day) &&
            Equals(Time, obj.Time);
    }

    public override int GetHashCode()
    {
        // A null frequency contributes 0 to the XOR of the four hashes.
        return (Month == null ? 0 : Month.GetHashCode()) ^ (Week == null ? 0 : Week.GetHashCode()) ^ (Day == null ? 0 : Day.GetHashCode()) ^ (Time == null ? 0 : Time.GetHashCode());
    }

    /// <summary>
    /// Repetition spec for a value type T; copies get their own ranges list, and because Range is a
    /// struct, editing a copy's list leaves the source untouched.
    /// </summary>
    public class Frequency<T> : Interfaces.ICloneable<Frequency<T>>
        where T : struct
    {
        public Frequency()
        {
            Ranges = new List<Range<T>>();
        }

        /// <summary>
        /// The params array is copied into a new list, so a call such as new
        /// Frequency&lt;int&gt;(2, new Range&lt;int&gt;(1, 5)) keeps no link to the array.
        /// </summary>
        public Frequency(T repeatInterval, params Range<T>[] ranges)
        {
            RepeatInterval = repeatInterval;
            Ranges = new List<Range<T>>(ranges);
        }

        public Frequency(Frequency<T> source)
        {
            RepeatInterval = source.RepeatInterval;
            Ranges = source.Ranges.ToList();
        }

        public T RepeatInterval { get; set; }
        public IList<Range<T>> Ranges { get; set; }

        public Frequency<T> Clone() => new Frequency<T>(this);

        public override bool Equals(object obj) => Equals(obj as Frequency<T>);

        /// <summary>
        /// Sorts both lists by Start and then End before comparing, so [(5 - 9), (1 - 3)] equals
        /// [(1 - 3), (5 - 9)]; duplicates still count, because SequenceEqual needs equal lengths.
        /// </summary>
        public virtual bool Equals(Frequency<T> obj)
        {
            return obj != null &&
            Equals(RepeatInterval, obj.RepeatInterval) &&
            Ranges.OrderBy(r => r.Start).ThenBy(r => r.End).SequenceEqual(obj.Ranges.OrderBy(r => r.Start).ThenBy(r => r.End));
        }

        /// <summary>
        /// Combines the interval hash with the ranges' collection hash by XOR.
        /// </summary>
        public override int GetHashCode() => RepeatInterval.GetHashCode() ^ Ranges.GetCollectionHashCode();
    }
}
