using System;
using System.Collections.Generic;
using System.Linq;
using MisaZo.Enums;
using MisaZo.Types;


namespace MisaZo.Helpers
{
  /// <summary>
  /// Sustinator class used for quick checking of values / indices and to quickly iterate the text in the proper directions,
  /// so we dont have to worry about using two different codepaths.
  /// </summary>
  public static class LoopHelper
  {
    public delegate bool LoopStepDelegate(ref int i);

    /// <summary>
    /// Only the bound in the walking direction is checked: lower when Backward, upper (exclusive)
    /// when Forward. Any other direction throws.
    /// </summary>
    public static bool IsInsideRange(IComparable lowerBound, IComparable upperBound, IComparable value, Direction direction)
    {
      switch (direction)
      {
        case Direction.Backward: return value.CompareTo(lowerBound) >= 0;
        case Direction.Forward: return value.CompareTo(upperBound) < 0;
      }
      throw new ArgumentOutOfRangeException(nameof(direction));
    }

    public static bool IsInsideRange<T>(Range<T> range, T value, Direction direction) where T : IComparable<T>
    {
      switch (direction)
      {
        case Direction.Backward: return value.CompareTo(range.Start) >= 0;
        case Direction.Forward: return value.CompareTo(range.End) < 0;
      }
      throw new ArgumentOutOfRangeException(nameof(direction));
    }

    public static void PerformLoop(int lowerBound, int upperBound, Direction direction, LoopStepDelegate step)
    {
      // Forward starts at lowerBound and backward at upperBound.
      PerformLoop(direction == Direction.Forward ? lowerBound : upperBound, lowerBound, upperBound, direction, step);
    }

    /// <summary>
    /// Forward visits startIndex up to upperBound - 1. Backward visits startIndex - 1 down to
    /// lowerBound, so startIndex itself is excluded. The step may move i by ref, and returning
    /// false stops the loop.
    /// </summary>
    public static void PerformLoop(int startIndex, int lowerBound, int upperBound, Direction direction, LoopStepDelegate step)
    {
      if (direction == Direction.Forward)
      {
        for (var i = startIndex; i < upperBound; ++i)
        {
          if (!step(ref i))
            break;
        }
      }
      else
      {
        for (var i = startIndex - 1; i >= lowerBound; --i)
        {
          if (!step(ref i))
            break;
        }
      }
    }

    public static string GetSubstring(string str, int index, int len, Direction direction)
    {
      var halfSize = (len - 1f) / 2;
      // If direction casts to 1, the start is index; if it casts to -1, the start is index - (len
      // - 1). For len 3 and index 5, that gives 5 or 3.
      return str.Substring((int)(index - halfSize + halfSize * (int)direction), len);
    }

    public static Boolean HasSubstring(String str, Int32 index, Int32 len, Int32 direction)
    {
      // True only if both index and the far end, index + (len - 1) * direction, lie inside the
      // string.
      if (index < 0 || index >= str.Length || index + (len - 1) * direction < 0 || index + (len - 1) * direction >= str.Length)
      {
        return false;
      }
      return true;
    }


    /// <summary>
    /// Shifts the subject items that correspond to the specified indices by a direction.
    /// </summary>
    /// <param name="direction"></param>
    /// <param name="indicesToMove">The indices to move. Needs to be sorted. Read max. twice (from performance reasons).</param>
    /// <param name="getItem">Param: index. Returns the relative item.</param>
    /// <param name="setItem">
    /// Param 1: index.
    /// Param 2: new item.
    ///</param>
    /// <returns>New indices concerning the newly moved items.</returns>
    public static IEnumerable<Int32> ShiftItems(Direction direction, IEnumerable<Int32> indicesToMove, Int32 numItems, Func<Int32, Object> getItem, Action<Int32, Object> setItem)
    {
      var newIndices = new List<Int32>();
      PerformLoop(0, numItems, direction.Reverse(), delegate (ref Int32 i)
        {
          if (indicesToMove.Contains(i))
          {
            var newIndex = i + direction.GetCoefficient();
            if (newIndex >= 0 && newIndex < numItems)
            {
              var item = getItem(i);
              var item2 = getItem(newIndex);
              setItem(i, item2);
              setItem(newIndex, item);
              newIndices.Add(newIndex);
            }
            else
            {
              return false;
            }
          }
          return true;
        });
      return newIndices;
    }

  }
}
