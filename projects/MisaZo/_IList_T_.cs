using System;
using System.Collections.Generic;
using MisaZo.Comparers;
using MisaZo.Helpers;
using MisaZo.Types;

public static class _IList_T_Extensions
{
	/// <summary> Makes the list hold the items of <paramref name="items"/> (in their order) instead of its own. </summary>
	public static void Assign<T>(this IList<T> This, IEnumerable<T> items)
	{
		// The source is copied before clearing, so assigning a list to itself keeps its items. A
		// null source just clears.
		var list = items?.ToList() ?? new List<T>();
		This.Clear();
		foreach (var item in list) This.Add( item );
	}

	#region BubbleSort
	public static void BubbleSort<T>(this IList<T> This, Comparison<T> comparison = null)
	{
		This.BubbleSort( comparison != null ? new DelegateComparer<T>( comparison ) : null );
	}

	public static void BubbleSort<T>(this IList<T> This, IComparer<T> comparer = null)
	{
		if (comparer == null) comparer = Comparer<T>.Default;

		var swapped = true;
		// Passes repeat until one makes no swap. Each pass carries the largest remaining item to
		// the end.
		while (swapped)
		{
			swapped = false;
			for (var i = 0; i < This.Count - 1; i++)
				if (comparer.Compare( This[i], This[i + 1] ) > 0)
				{
					This.Swap( i, i + 1 );
					swapped = true;
				}
		}
	}
	#endregion BubbleSort

	#region Concat
	public static List<T> Concat<T>(this IList<T> This, IList<T> that)
	{
		var concatenated = new List<T>( This.Count + that.Count );
		concatenated.AddRange( This );
		concatenated.AddRange( that );
		return concatenated;
	}
	#endregion Concat

	#region GetOrDefault
	public static T GetOrDefault<T>(this IList<T> This, int index)
	  where T : class
	{
		if (index >= 0 && index < This.Count)
			return This[index];
		return null;
	}

	public static T? GetOrDefaultStruct<T>(this IList<T> This, int index)
	  where T : struct
	{
		if (index >= 0 && index < This.Count)
			return This[index];
		return null;
	}
	#endregion GetOrDefault

	#region GetPowerSet
	public static IList<T>[] GetPowerSet<T>(this IList<T> This)
	{
		// Each index from 0 to 2^n - 1 is a bitmask where bit k set means This[k] is in that
		// subset. For 3 items there are 8 subsets, and index 5 (binary 101) gives {This[0],
		// This[2]}.
		var length = (int)System.Math.Pow( 2, This.Count );
		var powerSet = new IList<T>[length];

		// Index 0 has no bits set, so it is the empty subset and the loop starts at 1.
		powerSet[0] = new T[0];

		for (var ind = 1; ind < length; ind++)
		{
			var set = new List<T>();

			for (var ind2 = 0; ind2 < This.Count; ind2++)
				if ((ind >> ind2) % 2 != 0)
					set.Add( This[ind2] );

			powerSet[ind] = set;
		}

		return powerSet;
	}
	#endregion GetPowerSet

	#region MergeSort
	/// <summary>
	///		Sorting in O(nlog(n))
	///	<para>MergeSort: Stable (Consistent), Not In Place (Sorts the same array, but uses a constant extra array),  Recursive (but could be written non-recursively).</para>
	/// </summary>
	/// <see cref="http://www.dotnetperls.com/merge-sort"/>
	public static void MergeSort<T>(this IList<T> This, Comparison<T> comparison = null)
	{
		This.MergeSort( comparison != null ? new DelegateComparer<T>( comparison ) : null );
	}
	public static void MergeSort<T>(this IList<T> This, IComparer<T> comparer = null)
	{
		// O(n log(n)): Finally the (left, right) range would contain just one element where obviously the array is sorted, returns
		// O(n): Thoughout the recursive function there are n nodes in each level of recusion which takes O(n) merging time.
		if (comparer == null) comparer = Comparer<T>.Default;
		MergeSort_Recursive( This, comparer, 0, This.Count - 1 );
	}

	// O(n log(n)): Finally the (left, right) range would contain just one element where obviously the array is sorted, returns
	// O(n): Thoughout the recursive function there are n nodes in each level of recusion which takes O(n) merging time.
	private static void MergeSort_Recursive<T>(IList<T> list, IComparer<T> comparer, int left, int right)
	{
		if (right > left)
		{
			// For left 0 and right 5, middle is 2, which splits the range into [0..2] and [3..5].
			var middle = (right + left) / 2;

			// Recursive call: sorts the left and right sides
			MergeSort_Recursive( list, comparer, left, middle );
			MergeSort_Recursive( list, comparer, middle + 1, right );

			// Sorts parts of the array together: left and right are sorted at this point
			MergeSort_Main( list, comparer, left, middle, right );
		}
	}

	private static void MergeSort_Main<T>(IList<T> list, IComparer<T> comparer, int low, int middle, int high)
	{
		var left = low;
		var right = middle + 1;
		// temp collects the merged range and is copied back over low..high at the end.
		var temp = new T[high - low + 1];
		var tempIndex = 0;

		while (left <= middle && right <= high)
		{
			// Taking from the left run on ties (<= 0) keeps equal items in their original order,
			// which makes the sort stable.
			if (comparer.Compare( list[left], list[right] ) <= 0)
			{
				temp[tempIndex] = list[left];
				left++;
			}
			else
			{
				temp[tempIndex] = list[right];
				right++;
			}

			tempIndex++;
		}

		if (left <= middle)
		{
			while (left <= middle)
			{
				temp[tempIndex] = list[left];
				left++;
				tempIndex++;
			}
		}

		if (right <= high)
		{
			while (right <= high)
			{
				temp[tempIndex] = list[right];
				right++;
				tempIndex++;
			}
		}

		// Copy elements from temp to array
		for (var counter = 0; counter < temp.Length; counter++)
			list[low + counter] = temp[counter];
	}
	#endregion MergeSort

	#region QuickSort
	/// <summary>
	///		<b>Quicksort</b> is a well-known sorting algorithm that is served as the basis for the default sorting behavior of the Array object. It uses the <u>divide and conquer strategy</u>.
	///	This is a sorting algorithm (which can be used to sort elements). It uses divide and conquer algorithm, by taking a pivot element and making one sub-array the elements greater then
	/// the chosen pivot, another with the elements less than the pivot, recursively calling itself for each sub-array.
	/// </summary>
	/// <remarks>Quick sort is also known as partition-exchange sort.</remarks>
	/// <see cref="http://www.dotnetperls.com/quicksort"/>
	public static void QuickSort<T>(this IList<T> This, Comparison<T> comparison = null)
	{
		This.QuickSort( comparison != null ? new DelegateComparer<T>( comparison ) : null );
	}

	public static void QuickSort<T>(this IList<T> This, IComparer<T> comparer = null)
	{
		// Explanation: http://www.dotnetperls.com/quicksort
		if (This.Count == 0) return;
		if (comparer == null) comparer = Comparer<T>.Default;
		QuickSort_Recursive( This, comparer, 0, This.Count - 1 );
	}

	private static void QuickSort_Recursive<T>(IList<T> elements, IComparer<T> comparer, int left, int right)
	{
		//
		// Find the pivot element such that the elements smaller than pivot are on the left
		// and elements greater than pivot are on the right
		//
		var i = left;
		var j = right;
		// The pivot value is captured rather than its index, because the swaps below move elements
		// around.
		var pivot = elements[(left + right) / 2];

		while (i <= j)
		{
			while (comparer.Compare( elements[i], pivot ) < 0)
			{
				i++;
			}

			while (comparer.Compare( elements[j], pivot ) > 0)
			{
				j--;
			}
			// The scans may leave i and j crossed, and then nothing is swapped. At the end,
			// [left..j] holds items not greater than the pivot and [i..right] items not less.
			if (i <= j)
			{
				// swap elements
				var tmp = elements[i];
				elements[i] = elements[j];
				elements[j] = tmp;

				i++;
				j--;
			}
		}

		//
		// Recursively sort sub-halves
		//
		if (left < j) // Sort the left part
		{
			QuickSort_Recursive( elements, comparer, left, j );
		}

		if (i < right) // Sort the right part
		{
			QuickSort_Recursive( elements, comparer, i, right );
		}
	}
	#endregion QuickSort

	#region RemoveAndGetLast
	/// <remarks> When clearing, it's a good idea to do it in reverse order because Remove methods are usually of order O(n). </remarks>
	public static T RemoveLastItem<T>(this IList<T> This)
	{
		var index = This.Count - 1;
		var last = This[index];
		This.RemoveAt( index );
		return last;
	}
	#endregion RemoveAndGetLast

	#region Swap
	[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
	public static void Swap<T>(this IList<T> This, int first, int second) => FlowHelper.Swap( Ref.Create( This, first ), Ref.Create( This, second ) );
	#endregion Swap
}
