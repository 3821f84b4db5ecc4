using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Extension methods for <see cref="ICollection{T}"/>.
/// </summary>
public static class _ICollection_T_Extensions
{
	public static void AddRange<T>(this ICollection<T> This, IEnumerable<T> items)
	{
		// Copied first so that passing this collection, or a view over it, never modifies it
		// mid-enumeration.
		foreach (var item in items.ToList())
			This.Add(item);
	}

	public static void RemoveRange<T>(this ICollection<T> This, IEnumerable<T> items)
	{
		foreach (var item in items.ToList())
			This.Remove(item);
	}

	/// <summary> Removes the items that match; returns how many were removed. </summary>
	public static int RemoveWhere<T>(this ICollection<T> This, Func<T, bool> predicate)
	{
		// Collected before removing, because removing during its own enumeration would break the
		// enumerator.
		var toRemove = This.Where(predicate).ToList();
		foreach (var item in toRemove)
			This.Remove(item);
		return toRemove.Count;
	}
}
