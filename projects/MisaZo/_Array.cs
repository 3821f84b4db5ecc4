/*
 * Array helpers that concatenate into newly allocated arrays and search for a subsequence by
 * comparing elements with object.Equals.
 */
using System;

namespace MisaZo
{
    public static class _Array_Extensions
    {
        public static T[] Concat<T>(this T[] This, params T[] that)
        {
            T[] array = new T[This.LongLength + that.LongLength];
            Array.Copy(This, array, This.Length);
            Array.Copy(that, 0, array, This.Length, that.Length);
            return array;
        }

        /// <summary>
        /// The first pass sums all lengths so that the result is allocated once; the second pass
        /// copies each array at a running offset.
        /// </summary>
        public static T[] Concat<T>(this T[] This, params T[][] that)
        {
            long length = This.Length;

            for (int i = 0; i < that.Length; i++)
                length += that[i].Length;

            T[] array = new T[length];
            Array.Copy(This, array, This.Length);
            long copyIndex = This.Length;

            for (int i = 0; i < that.Length; i++)
            {
                Array.Copy(that[i], 0, array, copyIndex, that[i].Length);
                copyIndex += that[i].Length;
            }

            return array;
        }

        /// <summary>
        /// The search restarts after each mismatch. Search must be non-empty when This is
        /// non-empty, because search[0] is read.
        /// </summary>
        public static int IndexOf<T>(this T[] This, T[] search)
        {
            int searchIndex = 0;

            for (int i = 0; i < This.Length; i++)
            {
                if (object.Equals(This[i], search[searchIndex]))
                {
                    searchIndex++;

                    if (searchIndex >= search.Length)
                        return i - searchIndex + 1;
                }
                else
                {
                    // Rewinding by searchIndex, together with the loop's i++, resumes one element
                    // past where the failed partial match began. For This=[1,1,2] and
                    // search=[1,2], the mismatch at i=1 rewinds to 0, and the match is then found
                    // at index 1.
                    i -= searchIndex;
                    searchIndex = 0;
                }
            }

            return -1;
        }

        /// <summary>
        /// Searches only within [index, index+count).
        /// </summary>
        public static int IndexOfPartial<T>(this T[] This, int index, int count, T[] search)
        {
            int searchIndex = 0;
            for (int i = index; i < index + count; i++)
            {
                if (object.Equals(This[i], search[searchIndex]))
                {
                    searchIndex++;

                    if (searchIndex >= search.Length)
                        return i - searchIndex + 1;
                }
                else
                {
                    i -= searchIndex;
                    searchIndex = 0;
                }
            }

            if (searchIndex == 0)
                return -1;

            // Reached when the range ends during a partial match, and gives where that match
            // starts. For This=[5,1,2], index 0, count 3 and search=[2,3], only the trailing 2
            // matches, so the result is 3-1=2.
            return index + count - searchIndex;
        }

        /// <summary>
        /// Bounds are not checked; a count of 0 returns true.
        /// </summary>
        public static bool SubArrayEqual<T>(this T[] This, int index, T[] that, int thatIndex, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (!object.Equals(This[index + i], that[thatIndex + i]))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
