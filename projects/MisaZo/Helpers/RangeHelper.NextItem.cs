/*
 * Finds the next or previous item over a sorted list of ranges. One method handles an item that
 * lies inside a range, and the other handles an item outside every range. The out-of-range search
 * reports wrapped when it goes round to the first or last range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MisaZo.Enums;
using MisaZo.Types;

namespace MisaZo.Helpers
{
	public static partial class RangeHelper
	{
		// The ranges are sorted. Unless a step is needed, the current item stands; else the incremented item, or the next range's edge.
		private static void GetNextItem_CurrentlyInRange<T>(ref T currentItem, IList<Range<T>> ranges, Direction direction, Func<T, Direction, T> increment, bool firstStep, out T nextItem, out bool wrapped, int currentRangeIndex)
			where T : IComparable
		{
			if (!firstStep)
			{
				nextItem = currentItem;
				wrapped = false;
				return;
			}

			var incremented = increment(currentItem, direction);
			if (ranges[currentRangeIndex].Contains(incremented))
			{
				nextItem = incremented;
				wrapped = false;
			}
			else
				GetNextItem_CurrentlyInRange_IncrementOutOfRange(ranges, direction, out nextItem, out wrapped, currentRangeIndex);
		}

		private static void GetNextItem_CurrentlyOutOfRange<T>(T currentItem, IList<Range<T>> ranges, Direction direction, out T nextItem, out bool wrapped)
			where T : IComparable
		{
			// Next takes the first range that starts after the item, and Previous takes the last
			// range that ends before it. For example, with ranges 1–3 and 7–9 and item 5, Next
			// gives 7 and Previous gives 3.
			var next = direction == Direction.Next
				? ranges.Where(r => r.Start.CompareTo(currentItem) > 0).Select(r => (Range<T>?)r).FirstOrDefault()
				: ranges.Where(r => r.End.CompareTo(currentItem) < 0).Select(r => (Range<T>?)r).LastOrDefault();
			// With no such range the search wraps: item 10 with Next gives 1, the first range's
			// start. This needs at least one range, because ranges[0] and Last() throw on an empty
			// list.
			wrapped = next == null;
			if (direction == Direction.Next)
				nextItem = (next ?? ranges[0]).Start;
			else
				nextItem = (next ?? ranges.Last()).End;
		}
	}
}
