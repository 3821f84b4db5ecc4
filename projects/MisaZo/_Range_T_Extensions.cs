using System;
using MisaZo.Types;

/// <summary>
/// Extension methods for <see cref="Range{T}"/> of type <see cref="IComparable"/>.
/// </summary>
public static class _Range_T_Extensions
{
    /// <summary>
    /// Gets the minimal value of the range.
    /// </summary>
    /// <typeparam name="T">The type of the range.</typeparam>
    /// <param name="This">The <see cref="Range{T}"/> instance that this method extends.</param>
    /// <returns>The minimal value of the range.</returns>
    public static T GetMinimum<T>(this Range<T> This)
        where T : IComparable
    {
        // Start and End may be given in either order: Start 5, End 2 gives 2; when they are equal,
        // End is returned.
        if (This.Start.CompareTo(This.End) < 0) 
        {
            return This.Start;
        }

        return This.End;
    }

    /// <summary>
    /// Gets the maximal value of the range.
    /// </summary>
    /// <typeparam name="T">The type of the range.</typeparam>
    /// <param name="This">The <see cref="Range{T}"/> instance that this method extends.</param>
    /// <returns>The maximal value of the range.</returns>
    public static T GetMaximum<T>(this Range<T> This)
        where T : IComparable
    {
        // Mirrors GetMinimum: Start 5, End 2 gives 5; when they are equal, End is returned.
        if (This.Start.CompareTo(This.End) > 0) 
        {
            return This.Start;
        }

        return This.End;
    }
}
