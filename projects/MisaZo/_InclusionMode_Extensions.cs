using System;
using System.Collections.Generic;
using MisaZo.Enums;

/// <summary>
/// Extension methods for <see cref="InclusionMode"/>.
/// </summary>
public static class _InclusionMode_Extensions
{
    /// <summary>
    /// Tests whether a specific item is included in a list.
    /// </summary>
    /// <typeparam name="T">The type of the collection elements.</typeparam>
    /// <param name="This">The <see cref="InclusionMode"/> that this method extends.</param>
    /// <param name="list">The list serving as the inclusion/exclusion list.</param>
    /// <param name="item">The item whose inclusion status is to be determined.</param>
    /// <returns>True if included, false if not.</returns>
    public static bool IsIncluded<T>(this InclusionMode This, IEnumerable<T> list, T item)
    {
        // Matches by object.Equals, so a null item matches a null entry, and no custom
        // IEqualityComparer is used.
        return IsIncluded(This, list, t => object.Equals(t, item));
    }

    /// <summary>
    /// Tests whether a specific item is included in a list.
    /// </summary>
    /// <typeparam name="T">The type of the collection elements.</typeparam>
    /// <param name="This">The <see cref="InclusionMode"/> that this method extends.</param>
    /// <param name="list">The list serving as the inclusion/exclusion list.</param>
    /// <param name="comparer">The condition whereby items match for the purpose of inclusion testing.</param>
    /// <returns>True if included, false if not.</returns>
    public static bool IsIncluded<T>(this InclusionMode This, IEnumerable<T> list, Predicate<T> comparer)
    {
        // A null list counts as empty: nothing is listed, so only AllExceptExcluded includes the
        // item.
        if (list != null)
        {
            foreach (T item in list)
            {
                // The first match decides. A listed item is included under OnlyIncluded and
                // excluded under AllExceptExcluded. Any other mode gives false either way.
                if (comparer(item))
                    return This == InclusionMode.OnlyIncluded;
            }
        }

        return This == InclusionMode.AllExceptExcluded;
    }

    /// <summary>
    /// Gets all items that are included according to an inclusion list.
    /// </summary>
    /// <typeparam name="T">The type of the collection elements.</typeparam>
    /// <param name="This">The <see cref="InclusionMode"/> that this method extends.</param>
    /// <param name="list">The list serving as the inclusion/exclusion list.</param>
    /// <param name="completeList">The complement of the inclusion or exclusion list.</param>
    /// <returns>An array of items.</returns>
    public static T[] GetActive<T>(this InclusionMode This, IEnumerable<T> list, IEnumerable<T> completeList)
    {
        List<T> result = new List<T>();
        // Any mode other than these two returns an empty array. OnlyIncluded copies the list as it
        // is, with order and duplicates kept.
        switch (This)
        {
            case InclusionMode.OnlyIncluded:
                result.AddRange(list);
                break;
            case InclusionMode.AllExceptExcluded:
                // Each item of completeList is checked with Equals against the whole list, so the
                // cost is the product of both lengths. The order of completeList is kept.
                foreach (T v in completeList)
                {
                    bool ok = false;
                    foreach (T v2 in list)
                    {
                        if (Equals(v, v2))
                        {
                            ok = true;
                            break;
                        }
                    }

                    if (!ok)
                        result.Add(v);
                }
                break;
        }

        return result.ToArray();
    }
}
