/*
 * Extension methods for walking and filling a tree in which each node holds a Value and maps keys
 * to child subtrees. The walks are pre-order and depth-first: a node is visited or yielded before
 * its children. SetValue and GetSubTreeOrAdd create a missing child through GetByKeyOrAdd in the
 * dictionary extensions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MisaZo.Interfaces;
using MisaZo.Types;

public static class _IDictionaryTree_TKey_TValue_Extensions
{
	public static IEnumerable<Tuple<TKey[], TValue>> SelectRecursiveHierarchy<TKey, TValue>
		(this IDictionaryTree<TKey, TValue> This)
	{
		// One stack is shared by the whole lazy walk and holds the keys from the root down to the
		// current node.
		var stack = new Stack<TKey>();

		return SelectRecursiveHierarchy_Enumerator(stack, This);
	}
	
	private static IEnumerable<Tuple<TKey[], TValue>> SelectRecursiveHierarchy_Enumerator<TKey, TValue>
		(Stack<TKey> stack, IDictionaryTree<TKey, TValue> This)
	{
		// Stack enumerates top-first, so Reverse gives the root-first path, copied into a new
		// array. For a root with child a, which has child b, the results are [], [a] and [a,b].
		yield return Tuple.Create(stack.Reverse().ToArray(), This.Value);

		foreach (var kvp in This)
		{
			stack.Push(kvp.Key);

			foreach (var tuple in SelectRecursiveHierarchy_Enumerator(stack, kvp.Value))
			{
				yield return tuple;
			}

			// Popping after the child's results are consumed restores the path for the next
			// sibling.
			stack.Pop();
		}
	}

	public static IEnumerable<TValue> SelectRecursive<TKey, TValue>
		(this IDictionaryTree<TKey, TValue> This)
	{
		yield return This.Value;

		foreach (var value in This.Values)
		{
			foreach (var value_2 in SelectRecursive(value))
			{
				yield return value_2;
			}
		}
	}

	public static void SetValue<TKey, TValue>
	(
		this IDictionaryTree<TKey, TValue> This,
		TKey key, TValue value
	)
	=>
		This.GetSubTreeOrAdd(key)
			.Value = value;

	/// <summary>
	/// If the key is missing, a new empty DictionaryTree is stored under it and returned.
	/// </summary>
	public static IDictionaryTree<TKey, TValue> GetSubTreeOrAdd<TKey, TValue>
	(
		this IDictionaryTree<TKey, TValue> This,
		TKey key
	)
	=>
		This
		.GetByKeyOrAdd(key, () => new DictionaryTree<TKey, TValue>());

	public static void ForEachRecursive<TKey, TValue>
	(
		this IDictionaryTree<TKey, TValue> This,
		Action<IDictionaryTree<TKey, TValue>> action
	)
	{
		// The action runs on the node before any of its subtrees.
		action(This);

		foreach (var subTree in This.Values)
		{
			ForEachRecursive(subTree, action);
		}
	}
}
