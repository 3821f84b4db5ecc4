using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using MisaZo.Comparers;
using MisaZo.Enums;
using MisaZo.Helpers;
using MisaZo.Types;

public static class _IEnumerable_T_Extensions
{
	#region Contains
	/// <summary>
	/// Null elements and a null str compare as string.Equals does, so null matches null.
	/// </summary>
	public static bool Contains(this IEnumerable<string> This, string str, StringComparison stringComparison) => This.Any(s => string.Equals( str, s, stringComparison ));
	#endregion Contains

	#region First
	#region FirstOrNull
	/// <summary>
	/// Null means empty, no match, or a null first match; these can't be told apart.
	/// </summary>
	public static T FirstOrNull<T>(this IEnumerable<T> This, Func<T, bool> predicate = null)
	  where T : class
	{
		if (predicate != null)
		{
			foreach (var item in This)
				if (predicate(item))
					return item;
		}
		else
		{
			foreach (var item in This)
				return item;
		}
		return null;
	}

	[ObsoleteAttribute("Use FirstOrNull instead (naming change)")]
	public static T FirstOrDefaultClass<T>(this IEnumerable<T> This, Func<T, bool> predicate = null)
	  where T : class
	  => FirstOrNull( This, predicate );
	#endregion FirstOrNull

	#region FirstOrNullStruct
	/// <summary>
	/// The result is wrapped so a default value such as 0 stays distinguishable from no match.
	/// </summary>
	public static T? FirstOrNullStruct<T>(this IEnumerable<T> This, Func<T, bool> predicate = null)
	  where T : struct
	{
		if (predicate != null)
		{
			foreach (var item in This)
				if (predicate(item))
					return item;
		}
		else
		{
			foreach (var item in This)
				return item;
		}
		return null;
	}
	#endregion FirstOrNullStruct
	#endregion First

	#region GroupAdjacentBy
	public static IEnumerable<IGrouping<TKey, TItem>> GroupAdjacentBy<TItem, TKey>(this IEnumerable<TItem> This, Func<TItem, TKey> keySelector)
	{ return This.GroupAdjacentBy( keySelector, DelegateEqualityComparer<TKey>.Default ); }

	/// <summary>
	/// Only neighbours with equal keys share a group, so keys 1,1,2,1 give three groups: [1,1],
	/// [2], [1].
	/// </summary>
	public static IEnumerable<IGrouping<TKey, TItem>> GroupAdjacentBy<TItem, TKey>(this IEnumerable<TItem> This, Func<TItem, TKey> keySelector, IEqualityComparer<TKey> equalityComparer)
	{
		var groupingList = new List<TItem>();

		var key = default(TKey);
		foreach (var item in This)
		{
			// The key starts at default(TKey); a first item whose key equals it joins the empty
			// list, which is still yielded under that same key.
			if (!equalityComparer.Equals( key, keySelector( item ) ))
			{
				if (groupingList.Count > 0)
				{
					yield return new Grouping<TKey, TItem>( key, groupingList );
					// A new list, not Clear, because the yielded grouping keeps a reference to the
					// old one.
					groupingList = new List<TItem>();
				}

				key = keySelector( item );
			}

			groupingList.Add( item );
		}
		if (groupingList.Count > 0)
			yield return new Grouping<TKey, TItem>( key, groupingList );
	}

	/// <summary>
	/// Wraps the list as given, with no copy.
	/// </summary>
	private class Grouping<TKey, TItem> : IGrouping<TKey, TItem>
	{
		private readonly IEnumerable<TItem> _list;

		public Grouping(TKey key, IEnumerable<TItem> list)
		{
			this.Key = key;
			this._list = list;
		}

		public TKey Key { get; private set; }

		public IEnumerator<TItem> GetEnumerator()
		{ return this._list.GetEnumerator(); }

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{ return this.GetEnumerator(); }
	}
	#endregion GroupAdjacentBy

	#region IndexOf
	/// <summary>
	/// Without a comparison, static object.Equals is used, so nulls compare equal. Returns -1 when
	/// not found.
	/// </summary>
	public static int IndexOf<T>(this IEnumerable<T> This, T item, Func<T, T, bool> comparison = null)
	{
		var i = 0;
		if (comparison == null)
			comparison = ( x, y ) => Equals( x, y );

		foreach (T curr in This)
			if (comparison( curr, item ))
				return i;
			else
				i++;

		return -1;
	}
	#endregion IndexOf

	#region IndexWhere
	public static int IndexWhere<T>(this IEnumerable<T> This, Func<T, bool> predicate)
	{
		var idx = 0;
		foreach (var item in This)
		{
			if (predicate( item )) { return idx; }
			idx++;
		}
		return -1;
	}
	#endregion IndexWhere

	#region LastIndexWhere
	/// <summary>
	/// Walks the whole sequence; firstIdx ends as the index of the last match, or -1.
	/// </summary>
	public static int LastIndexWhere<T>(this IEnumerable<T> This, Func<T, bool> predicate)
	{
		var idx = 0;
		var firstIdx = -1;
		foreach (var item in This)
		{
			if (predicate( item ))
			{
				firstIdx = idx;
			}
			idx++;
		}
		return firstIdx;
	}
	#endregion LastIndexWhere

	#region OrderBy
	/// <summary>
	/// Any Direction value other than the two named throws.
	/// </summary>
	public static IOrderedEnumerable<TSource> OrderBy<TSource, TKey>(this IEnumerable<TSource> This, Func<TSource, TKey> keySelector, Direction direction)
	{
		switch (direction)
		{
			case Direction.Ascending: return This.OrderBy( keySelector );
			case Direction.Descending: return This.OrderByDescending( keySelector );
			default: throw new ArgumentOutOfRangeException( "direction" );
		}
	}

	public static IEnumerable<TSource> OrderByNumericString<TSource>(this IEnumerable<TSource> This, Func<TSource, string> keySelector)
	{ return This.OrderBy( keySelector, new NumericStringComparer() ); }

	public static IEnumerable<TSource> OrderByNumericStringDescending<TSource>(this IEnumerable<TSource> This, Func<TSource, string> keySelector)
	{ return This.OrderByDescending( keySelector, new NumericStringComparer() ); }
	#endregion OrderBy

	#region OrderByTopological
	/// <summary>
	/// Each item comes after its dependencies; otherwise input order is kept, and dependencies
	/// absent from the input are added too. Example: A depends on B, input [A, C] gives [B, A, C].
	/// Null dependencies mean none. Recursion goes as deep as the longest dependency chain.
	/// </summary>
	public static IList<T> OrderByTopological<T>(this IEnumerable<T> This, Func<T, IEnumerable<T>> getDependencies, IEqualityComparer<T> comparer = null, bool ignoreCyclicDependency = false)
	{
		if (comparer == null) comparer = EqualityComparer<T>.Default;

		var sorted = new List<T>();
		// visit = true: means we already visited this node. Either its dependencies are already processed and added to sorted or not yet sorted but the node shows up again while visiting it for sorting (CyclicException)
		var visited = new Dictionary<T, bool>( comparer );
		foreach (var item in This)
			OrderByTopological_Visit( item, getDependencies, sorted, visited, ignoreCyclicDependency );

		return sorted;
	}
	private static void OrderByTopological_Visit<T>(T item, Func<T, IEnumerable<T>> getDependencies, List<T> sorted, Dictionary<T, bool> visited, bool ignoreCyclicDependency)
	{
		// true marks a node still being visited; false a node already in sorted.
		if (visited.TryGetValue( item, out var isInProcess ))
		{
			// this node is already processed
			if (isInProcess)
			{
				// there already was an attempt to visit this node
				if (ignoreCyclicDependency)
					return;

				// Reaching a node still being visited means a cycle. When ignored, that edge is
				// skipped and the node is placed once its own visit completes.
				throw new ArgumentException( "Cyclic dependency found." );
			}
		}
		else
		{
			// Marked before recursing so a cycle back to it is detected.
			visited[item] = true;

			var dependencies = getDependencies( item );
			if (dependencies != null)
				foreach (var dependency in dependencies)
					OrderByTopological_Visit( dependency, getDependencies, sorted, visited, ignoreCyclicDependency );

			// Added only after all its dependencies, which puts them first.
			visited[item] = false;
			sorted.Add( item );
		}
	}
	#endregion OrderByTopological

	#region OrderOrThenBy
	/// <summary>
	/// An already ordered sequence gains a secondary key; anything else starts a new ordering.
	/// </summary>
	public static IOrderedEnumerable<T> OrderOrThenBy<T, TKey>(this IEnumerable<T> This, Func<T, TKey> keySelector, Direction direction)
	{
		var orderedEnumerable = This as IOrderedEnumerable<T>;
		return orderedEnumerable != null ? orderedEnumerable.ThenBy( keySelector, direction ) : This.OrderBy( keySelector, direction );
	}

	public static IOrderedEnumerable<T> ThenBy<T, TKey>(this IOrderedEnumerable<T> This, Func<T, TKey> keySelector, Direction direction)
	{
		switch (direction)
		{
			case Direction.Ascending: return This.ThenBy( keySelector );
			case Direction.Descending: return This.ThenByDescending( keySelector );
			default: throw new ArgumentOutOfRangeException( "direction" );
		}
	}
	#endregion OrderOrThenBy

	#region Reverse2
	public static IEnumerable<T> Reverse2<T>(this IEnumerable<T> This)
	{
		// For a list, items are read by index from the end without buffering, so changes to the
		// list during enumeration are seen; other sequences go through Enumerable.Reverse, which
		// buffers them.
		if (This is IList<T> list)
		{
			// Performance: do not create an enumerator in order to avoid GC
			return new ReverseEnumerable<T>( list );
		}
		return This.Reverse();
	}

	private class ReverseEnumerable<T> : IEnumerable<T>
	{
		private readonly IList<T> _list;
		public ReverseEnumerable(IList<T> list) { this._list = list; }
		public IEnumerator<T> GetEnumerator() => new ReverseEnumerator<T>( this._list );
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => this.GetEnumerator();
	}

	private class ReverseEnumerator<T> : IEnumerator<T>
	{
		private readonly IList<T> _list;
		private int _index;

		public ReverseEnumerator(IList<T> list)
		{
			this._list = list;
			// Index starts one past the end; MoveNext steps down first, so an empty list ends at
			// once.
			this._index = this._list.Count;
		}

		/// <summary>
		/// Valid only after MoveNext returned true.
		/// </summary>
		public T Current => this._list[this._index];
		object System.Collections.IEnumerator.Current => this.Current;

		public void Dispose() { }

		public bool MoveNext() => --this._index >= 0;

		public void Reset() => this._index = this._list.Count;
	}
	#endregion Reverse2


	#region SelectIndexed
	public static IEnumerable<IndexedItem<T>> SelectIndexed<T>(this IEnumerable<T> This)
	{
		return This.Select( ( x, i ) => new IndexedItem<T>( x, i ) );
	}
	#endregion SelectIndexed

	#region SelectRecursive

	/// <summary> The items and, depth-first, the children of each, their children and so on. </summary>
	public static IEnumerable<T> SelectRecursive<T>(this IEnumerable<T> This, Func<T, IEnumerable<T>> getChildren)
	{
		// Depth-first pre-order: each item, then its whole subtree, before its next sibling. A
		// null from getChildren means no children.
		foreach (var item in This)
		{
			yield return item;
			var children = getChildren( item );
			if (children != null)
				foreach (var child in children.SelectRecursive( getChildren ))
					yield return child;
		}
	}

	/// <summary>
	/// 	Recursively selects items from the tree.
	/// </summary>
	/// <typeparam name="T">Common type for <see cref="TFolder"/> and <see cref="TItem"/>.</typeparam>
	/// <typeparam name="TFolder">Type of folder items.</typeparam>
	/// <typeparam name="TItem">Type of regular items.</typeparam>
	/// <param name="This">The root.</param>
	/// <param name="getFolderItems">Returns the children of a folder.</param>
	/// <param name="subTreePredicate">Returns <b>true</b> if a subtree should be evaluated.</param>
	/// <returns>Elements in a tree.</returns>
	/// <remarks>
	/// 	The method is using the depth-first pre-order tree traversal approach.
	/// 	Reference: http://en.wikipedia.org/wiki/Tree_traversal
	/// </remarks>
	public static IEnumerable<TItem> SelectRecursive<T, TFolder, TItem>(this IEnumerable<T> This, Func<TFolder, IEnumerable<T>> getFolderItems, Func<T, bool> subTreePredicate = null)
	  where T : class
	  where TFolder : class, T
	  where TItem : class, T
	{
		// An item may be yielded as TItem and also descended as TFolder; subTreePredicate only
		// decides descent, never whether the item itself is yielded.
		foreach (var item in This)
		{
			var itemItem = item as TItem;
			if (itemItem != null)
			{
				yield return itemItem;
			}

			if (subTreePredicate == null || subTreePredicate( item ))
			{
				var folder = item as TFolder;
				if (folder != null)
				{
					foreach (TItem childItem in SelectRecursive<T, TFolder, TItem>( getFolderItems( folder ), getFolderItems, subTreePredicate ))
					{
						yield return childItem;
					}
				}
			}
		}
	}

	/// <summary>
	/// 	Recursively selects items from the tree, but in reversed order.
	/// </summary>
	/// <typeparam name="T">Common type for <see cref="TFolder"/> and <see cref="TItem"/>.</typeparam>
	/// <typeparam name="TFolder">Type of folder items.</typeparam>
	/// <typeparam name="TItem">Type of regular items.</typeparam>
	/// <param name="This">The root.</param>
	/// <param name="getFolderItems">Returns the children of a folder.</param>
	/// <param name="subTreePredicate">Returns <b>true</b> if a subtree should be evaluated.</param>
	/// <returns>Elements in a tree.</returns>
	/// <remarks>
	/// 	The method is using a minor change of the depth-first pre-order tree traveral approach.
	/// 	Reference: http://en.wikipedia.org/wiki/Tree_traversal
	///		This allows for nice things like iterating and deleting all leafs in a tree: tree.SelectRecursiveReverse[ x => x.IsVisible ].Foreach[ x => x.Parent.Remove( x ) ]
	/// </remarks>
	public static IEnumerable<TItem> SelectRecursiveReverse<T, TFolder, TItem>(this IEnumerable<T> This, Func<TFolder, IEnumerable<T>> getFolderItems, Func<T, bool> subTreePredicate = null)
	 where T : class
	 where TFolder : class, T
	 where TItem : class, T
	{
		// Post-order: a folder's subtree comes before the folder itself, so children are yielded
		// before parents.
		foreach (var item in This)
		{
			if (subTreePredicate == null || subTreePredicate( item ))
			{
				var folder = item as TFolder;
				if (folder != null)
				{
					foreach (var childItem in SelectRecursiveReverse<T, TFolder, TItem>( getFolderItems( folder ), getFolderItems, subTreePredicate ))
					{
						yield return childItem;
					}
				}
			}

			if (item is TItem itemItem)
			{
				yield return itemItem;
			}
		}
	}
	#endregion SelectRecursive

	#region Separate
	/// <summary>
	///		Separates a sequence of items into two arrays based on a <paramref name="predicate"/>.
	///	<para>
	///	The first array contains all items which met the <paramref name="predicate"/>.
	///	</para>
	///	<para>
	///	The second array contains all items which did not meet the <paramref name="predicate"/>.
	///	</para>
	/// </summary>
	/// <typeparam name="T">Type of the sequence elements.</typeparam>
	/// <param name="This">Sequence of elements.</param>
	/// <param name="predicate"><u>Delegate</u>(item):<br/><i>Indicates whether the item should be placed in the first or second sequence.</i></param>
	/// <remarks>
	///		Having (enumerator + predicate) creates two sub-enumerators that are out-of-sync.
	///	To consume an out-of-sync enumerator would cause it to call GetEnumerator and create a new subenumerator for the predicate, therefore the method eagerly enumerates the sequence.
	/// </remarks>
	public static Tuple<T[], T[]> Separate<T>(this IEnumerable<T> This, Func<T, bool> predicate)
	{
		// One pass with one predicate call per item; both arrays may be empty.
		var matched_temp = new List<T>();
		var unmatched_temp = new List<T>();

		foreach (var item in This)
			if (predicate( item )) matched_temp.Add( item );
			else unmatched_temp.Add( item );

		return Tuple.Create( matched_temp.ToArray(), unmatched_temp.ToArray() );
	}
	#endregion Separate

	#region SequenceEqualAnyOrder
	/// <summary>
	/// Compares as multisets: [a, a, b] equals [b, a, a] but not [a, b, b]. Nulls are counted apart
	/// because a dictionary key can't be null.
	/// </summary>
	public static bool SequenceEqualAnyOrder<T>(this IEnumerable<T> This, IEnumerable<T> that, IEqualityComparer<T> comparer = null)
	{
		var sortedItems = comparer != null ? new Dictionary<T, int>( comparer ) : new Dictionary<T, int>();
		var nullCount = 0;
		foreach (var item in This)
		{
			if (item == null) { nullCount++; continue; }
			sortedItems.TryGetValue( item, out var count );
			sortedItems[item] = count + 1;
		}

		foreach (var item in that)
		{
			if (item == null)
			{
				if (nullCount == 0)
					return false;
				nullCount--;
				continue;
			}

			if (!sortedItems.TryGetValue( item, out var count ))
				return false;

			// Reaching zero removes the entry, so an empty dictionary at the end means every item
			// was matched.
			if (count == 1)
				sortedItems.Remove( item );
			else
				sortedItems[item] = count - 1;
		}

		// all of the items are accounted for
		return sortedItems.Count == 0 && nullCount == 0;
	}
	#endregion SequenceEqualAnyOrder

	#region StartsWith
	/// <summary>
	/// True when collection is empty, false when this sequence ends first; extra items in this
	/// sequence are ignored.
	/// </summary>
	public static bool StartsWith<T>(this IEnumerable<T> This, IEnumerable<T> collection, IEqualityComparer<T> comparer = null)
	{
		if (comparer == null)
			comparer = new DelegateEqualityComparer<T>( ( x, y ) => Equals( x, y ), x => x.GetHashCode() );

		using (var enumerator = This.GetEnumerator())
			using (var enumerator2 = collection.GetEnumerator())
				while (enumerator2.MoveNext())
				{
					if (!enumerator.MoveNext())
						return false;

					if (!comparer.Equals( enumerator.Current, enumerator2.Current ))
						return false;
				}
		return true;
	}
	#endregion StartsWith

	#region ToConcurrentDictionary
	public static ConcurrentDictionary<TKey, TValue> ToConcurrentDictionary<T, TKey, TValue>(this IEnumerable<T> This, Func<T, TKey> getKey, Func<T, TValue> getValue)
	{
		// TryAdd fails on a duplicate key, which throws here; getKey runs once more for the
		// message. A null key throws in the dictionary.
		var dictionary = new ConcurrentDictionary<TKey, TValue>();
		foreach (var item in This)
			if (!dictionary.TryAdd( getKey( item ), getValue( item ) ))
				throw new InvalidOperationException( $"Duplicated key '{getKey( item )}'." );

		return dictionary;
	}
	#endregion ToConcurrentDictionary

	#region ToDelimitedString
	/// <summary>
	/// Lazy; the delimiter goes only between items, so an empty sequence yields nothing.
	/// </summary>
	public static IEnumerable<char> ToDelimitedEString<T>(this IEnumerable<T> This, string delimiter, Func<T, IEnumerable<char>> appendItem)
	{
		var first = true;
		foreach (var item in This)
		{
			if (first)
				first = false;
			else
				foreach (var charItem in delimiter)
					yield return charItem;

			foreach (var charItem in appendItem( item ))
				yield return charItem;
		}
	}

	public static string ToDelimitedString<T>(this IEnumerable<T> This, string delimiter, Action<System.Text.StringBuilder, T> appendItem = null)
	{
		// Capacity is only a starting size; the builder grows as needed.
		var sb = new System.Text.StringBuilder( capacity: 64 ); // usually enough
		sb.AppendDelimited( This, delimiter, appendItem != null ? t => appendItem( sb, t ) : (Action<T>)null );
		return sb.ToString();
	}

	public static string ToDelimitedString<T>(this IEnumerable<T> This, string delimiter, bool includeEmpties, Func<T, string> toString)
	{
		var sb = new System.Text.StringBuilder( capacity: 64 ); // usually enough
		var isFirst = true;
		foreach (var item in This)
		{
			var itemStr = toString( item );
			// Skipped items add no delimiter: "a", "", "b" with "," give "a,b", or "a,,b" with
			// includeEmpties.
			if (includeEmpties || !string.IsNullOrEmpty( itemStr ))
			{
				if (!isFirst)
					sb.Append( delimiter );
				isFirst = false;
				sb.Append( itemStr );
			}
		}

		return sb.ToString();
	}

	/// <summary>
	/// The getters fill the placeholders in order: getters[0] is {0}, getters[1] is {1}.
	/// </summary>
	public static string ToDelimitedString<T>(this IEnumerable<T> This, string delimiter, string formatString, params Func<T, object>[] getters)
	{ return This.ToDelimitedString( delimiter, includeEmpties: true, toString: t => { var properties = new System.Collections.ArrayList(); foreach (var getter in getters) properties.Add( getter( t ) ); return string.Format( formatString, properties.ToArray() ); } ); }
	#endregion ToDelimitedString

	#region ToSet
	/// <summary>
	/// 	Creates a set from this sequence of items.
	/// </summary>
	/// <typeparam name="T">Type of sequence element.</typeparam>
	/// <param name="This">The sequence to create a set from.</param>
	/// <returns>A set from this sequence of items.</returns>
	public static ISet<T> ToSet<T>(this IEnumerable<T> This)
	{
		// Duplicates collapse under the default equality comparer.
		return new HashSet<T>( This );
	}
	#endregion ToSet

	#region ToTree
	/// <remarks> Assume the items are in a certain order. </remarks>
	public static IEnumerable<TreeNode<T>> ToTree<T>(this IEnumerable<T> This, Func<T, T> getParent)
	{
		// A parent equal to default(T) makes a root. Each item must be unique and not null, or
		// dict.Add throws.
		var roots = new List<TreeNode<T>>();
		var dict = new Dictionary<T, TreeNode<T>>(); // O(1)
		// Children whose parent comes later are attached after the loop, so they follow the
		// children attached in order; a parent never in the sequence makes that lookup throw.
		var noparentLater = new List<TreeNode<T>>();

		foreach (var item in This)
		{
			var node = new TreeNode<T> { Value = item };
			dict.Add( item, node );

			var parent = getParent( item );
			if (Equals( parent, default( T ) ))
			{
				roots.Add( node );
			}
			else
			{
				if (dict.TryGetValue( parent, out var parentNode ))
					parentNode.Children.Add( node );
				else
					noparentLater.Add( node );
			}
		}

		// add remaining items into the tree
		foreach (var node in noparentLater)
			dict[getParent( node.Value )].Children.Add( node );

		return roots;
	}

	/// <remarks> Assume the items are in a certain order. </remarks>
	public static IEnumerable<TreeNode<TContainer>> ToTree<TContainer, TValue>(this IEnumerable<TContainer> This, Func<TContainer, TValue> getValue, Func<TContainer, TValue> getParent)
	{
		// Containers whose value is default are left out of the lookup, so they can't be found as
		// parents; duplicate values throw in ToDictionary. A default parent value makes a root.
		var dict = This.Where( c => !Equals( getValue( c ), default(TValue) ) ).ToDictionary( c => getValue( c ) );
		return This.ToTree( x => Equals( getParent( x ), default(TValue) ) ? default(TContainer) : dict[getParent( x )] );
	}
	#endregion ToTree

	#region Xor
	public static int Xor<T>(this IEnumerable<T> This, Func<T, int> selector)
	{
		// Order doesn't matter, an empty sequence gives 0, and a value appearing twice cancels: 5
		// ^ 3 ^ 5 = 3.
		var output = 0;
		foreach (var item in This)
			output ^= selector( item );

		return output;
	}
	#endregion Xor
}
