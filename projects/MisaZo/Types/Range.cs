/*
 * Serializable value-type range that holds a Start and an End of any T, exposed both typed and as
 * objects through IRange. Contains is inclusive at both ends and needs IComparable at run time,
 * and equality compares the two ends pairwise. Addition shifts both ends and works only when T is
 * int.
 */
namespace MisaZo.Types;

using System;
using System.Runtime.Serialization;

using MisaZo.Interfaces;

[Serializable]
[DataContract]
public struct Range<T> : IRange<T>, IRange
{
    /// <summary>
    /// Shifts both ends by num, so Range(3, 7) + 2 gives Range(5, 9); the casts go through object
    /// because Range&lt;T&gt; can't be converted to Range&lt;int&gt; directly. Any T other than int
    /// throws NotSupportedException.
    /// </summary>
    public static Range<T> operator +(Range<T> range, T num)
    {
        if (typeof(T) == typeof(int))
        {
            var toAdd = Convert.ToInt32(num);
            var intRange = (Range<int>)(object)range;
            return (Range<T>)(object)new Range<int>(intRange.Start + toAdd, intRange.End + toAdd);
        }
        else
        {
            throw new NotSupportedException("Operator + is only supported for Range<int>.");
        }
    }

    #region Constructors
    public Range(T start, T end)
    {
        _start = start;
        _end = end;
    }

    public Range(T item)
    {
        _start = item;
        _end = item;
    }
    #endregion

    #region IRange<T> Members

    private T _start;

    [DataMember]
    public T Start
    {
        get => _start;
        set => _start = value;
    }

    private T _end;

    [DataMember]
    public T End
    {
        get => _end;
        set => _end = value;
    }

    /// <summary>
    /// Inclusive test: with Start 1 and End 5, both 1 and 5 are contained but 6 is not. A null end
    /// or null value returns false, and a T that doesn't implement IComparable throws
    /// InvalidCastException at the cast.
    /// </summary>
    public bool Contains(T value)
    {
        if (Start == null || End == null || value == null)
        {
            return false;
        }

        return ((IComparable)Start).CompareTo(value) <= 0 && ((IComparable)value).CompareTo(End) <= 0;
    }
    #endregion

    #region ToString(), Equals(), GetHashCode()
    public override string ToString()
    {
        return string.Format("{0} - {1}", Start, End);
    }

    public override bool Equals(object obj)
    {
        // Arguments that aren't a Range<T> fall back to ValueType.Equals, which returns false for
        // a different type or null.
        return obj is Range<T> ? Equals((Range<T>)obj) : base.Equals(obj);
    }

    public bool Equals(Range<T> obj)
    {
        return Equals(Start, obj.Start) && Equals(End, obj.End);
    }

    /// <summary>
    /// XOR of the two end hashes, skipping nulls, so a range whose Start equals End hashes to 0 and
    /// swapped ends give the same hash.
    /// </summary>
    public override int GetHashCode()
    {
        var value = 0;
        if (Equals(Start, null) == false)
            value ^= Start.GetHashCode();
        if (Equals(End, null) == false)
            value ^= End.GetHashCode();
        return value;
    }
    #endregion

    #region IRange
    /// <summary>
    /// Explicit interface members box Start and End for callers that only know IRange.
    /// </summary>
    object IRange.Start => Start;

    object IRange.End => End;
    #endregion
}
