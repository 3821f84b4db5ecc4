/*
 * Lookup helpers for IDictionary that return a fallback instead of throwing on a missing key, plus
 * get-or-add, unordered equality and key/value inversion. All getters go through TryGetValue, so
 * they make a single lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MisaZo.Comparers;
using MisaZo.Helpers;

public static class _IDictionary_TKey_TValue_Extensions
{
	public static bool DictionaryEqual<TKey, TValue>
	(
		this IDictionary<TKey, TValue> This,
		IDictionary<TKey, TValue> other
	)
	{
		var comparer = KeyValuePairEqualityComparer<TKey, TValue>.One;

		// The count check runs first and short-circuits. The pairs are then matched in any order
		// with the key-value pair comparer.
		return This.Count == other.Count
			&& This.SequenceEqualAnyOrder(other, comparer);
	}

	public static TValue GetByKeyOrAdd<TKey, TValue>
	(
		this IDictionary<TKey, TValue> This,
		TKey key
	)
	where TValue
		: new()
	=>
		This.GetByKeyOrAdd(key, () => new TValue());

	public static IList<TValueItem> GetByKeyOrAdd<TKey, TValueItem>
	(
		this IDictionary<TKey, IList<TValueItem>> This,
		TKey key
	)
	=>
		This.GetByKeyOrAdd(key, () => new List<TValueItem>());

	public static TValue GetByKeyOrAdd<TKey, TValue>
	(
		this IDictionary<TKey, TValue> This,
		TKey key,
		Func<TValue> getValue
	)
	{
		// res is filled either by TryGetValue in the condition or by the add action, so it returns
		// the found or newly created value. getValue runs only when the key is absent, as decided
		// by FlowHelper.LockableIf.
		TValue res = default!;

		FlowHelper.LockableIf
		(
			() => !This.TryGetValue(key, out res!),
			This,
			() => This[key] = res = getValue()
		);

		return res;
	}

	[Obsolete("Use GetByKeyOrNull instead.")]
	public static TValue GetByKeyOrDefault<TKey, TValue>
	(
		this IDictionary<TKey, TValue> This,
		TKey key
	)
	=>
		This.GetByKeyOrDefault(key, () => default!);

	public static TValue GetByKeyOrDefault<TKey, TValue>
	(
		this IDictionary<TKey, TValue> This,
		TKey key,
		Func<TValue> getDefault
	)
	=>
		This.TryGetValue(key, out var value)
		? value
		: getDefault();

	[Obsolete("Use GetByKeyOrNull instead.")]
	public static TValue? GetByKeyOrDefaultStruct<TKey, TValue>
	(
		this IDictionary<TKey, TValue> This,
		TKey key
	)
	where TValue
		: struct
	=>
		This.GetByKeyOrDefaultStruct(key, () => default(TValue?));

	public static TValue? GetByKeyOrDefaultStruct<TKey, TValue>
	(
		this IDictionary<TKey, TValue> This,
		TKey key,
		Func<TValue?> getDefault
	)
	where TValue
		: struct
	=>
		This.TryGetValue(key, out var value)
		? value
		: getDefault();

	public static TValue? GetByKeyOrNull<TKey, TValue>
	(
		this IDictionary<TKey, TValue> This,
		TKey key
	)
	where TValue
		: class
	=>
		This.TryGetValue(key, out var value)
		? value
		: default;

	public static TValue? GetByKeyOrNullStruct<TKey, TValue>
	(
		this IDictionary<TKey, TValue> This,
		TKey key
	)
	where TValue
		: struct
	=>
		This.TryGetValue(key, out var value)
		? value
		: default(TValue?);

	public static Dictionary<TValue, TKey> Reverse<TKey, TValue>
		(this IDictionary<TKey, TValue> This)
	=>
		This
		.ToDictionary(kvp => kvp.Value, kvp => kvp.Key);
}
