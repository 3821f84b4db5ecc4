using System;
using System.Collections.Generic;
using System.Linq;
using MisaZo.Enums;
using MisaZo.Types;

namespace MisaZo.Helpers
{
	public static partial class RangeHelper
	{
		public static void GetNextItem<T>(T currentItem, IList<Range<T>> ranges, Direction direction, Func<T, Direction, T> increment, bool firstStep, out T nextItem, out bool wrapped)
			where T : IComparable
		{
			var i = ranges.IndexWhere(r => r.Contains(currentItem));
			if (i != -1)
				GetNextItem_CurrentlyInRange(ref currentItem, ranges, direction, increment, firstStep, out nextItem, out wrapped, i);
			else
				GetNextItem_CurrentlyOutOfRange(currentItem, ranges, direction, out nextItem, out wrapped);
		}

		private static void GetNextItem_CurrentlyInRange_IncrementOutOfRange<T>(IList<Range<T>> ranges, Direction direction, out T nextItem, out bool wrapped, int currentRangeIndex) where T : IComparable
		{
			if (LoopHelper.IsInsideRange(0, ranges.Count, currentRangeIndex + direction.GetCoefficient(), direction))
			{
				if (direction == Direction.Next)
					nextItem = ranges[currentRangeIndex + 1].Start;
				else
					nextItem = ranges[currentRangeIndex - 1].End;
				wrapped = false;
			}
			else
			{
				if (direction == Direction.Next)
					nextItem = ranges[0].Start;
				else
					nextItem = ranges.Last().End;
				wrapped = true;
			}
		}
	}
}
