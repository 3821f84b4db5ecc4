using System;
using System.Collections.Generic;
using MisaZo.Enums;
using MisaZo.Types;

/// <summary>
/// Extension methods for a <see cref="InclusionCollection"/>.
/// </summary>
public static class _InclusionCollection_Extensions
{
    /// <summary>
    /// Tests whether a specific item is included in this collection.
    /// </summary>
    /// <typeparam name="T">The type of the collection elements.</typeparam>
    /// <param name="This">The <see cref="InclusionCollection"/> that this method extends.</param>
    /// <param name="item">The item whose inclusion status is to be determined.</param>
    /// <returns>True if included, false if not.</returns>
    public static bool IsIncluded<T>(this InclusionCollection<T> This, T item)
    {
        // Inclusion depends on both Mode and List; these methods only pass both through to Mode
        // and add no logic of their own.
        return This.Mode.IsIncluded<T>(This.List, item);
    }

    /// <summary>
    /// Tests whether a specific item is included in this collection.
    /// </summary>
    /// <typeparam name="T">The type of the collection elements.</typeparam>
    /// <param name="This">The <see cref="InclusionCollection"/> that this method extends.</param>
    /// <param name="comparer">The condition whereby items match for the purpose of inclusion testing.</param>
    /// <returns>True if included, false if not.</returns>
    public static bool IsIncluded<T>(this InclusionCollection<T> This, Predicate<T> comparer)
    {
        // Same as the item overload, except that matching is decided by the predicate rather than
        // by a given item.
        return This.Mode.IsIncluded<T>(This.List, comparer);
    }

    /// <summary>
    /// Gets all items that are included in the inclusion list.
    /// </summary>
    /// <typeparam name="T">The type of the collection elements.</typeparam>
    /// <param name="This">The <see cref="InclusionCollection"/> that this method extends.</param>
    /// <param name="completeList">The complete list of all items.</param>
    /// <returns>An array of items.</returns>
    public static IEnumerable<T> GetActive<T>(this InclusionCollection<T> This, IEnumerable<T> completeList)
    {
        // completeList supplies the candidates; which of them come back depends on how Mode treats
        // List.
        return This.Mode.GetActive<T>(This.List, completeList);
    }
}
