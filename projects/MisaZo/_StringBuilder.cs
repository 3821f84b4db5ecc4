    /*
     * Extension methods for StringBuilder that append sequences with delimiters, copy substrings
     * and other builders char by char, fill format strings, search forward and backward, compare
     * prefixes and suffixes, and strip repeated leading or trailing strings. The search and
     * comparison methods read the builder through its indexer instead of turning it into a string.
     * TrimStart and TrimEnd use the StartsWith and EndsWith defined below, and Trim runs them in
     * that order. All three AppendFormatEx overloads end in one StringWriter call over the
     * builder.
     */
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;
    using System.Linq;
    using System;

    using MisaZo.Types;
    using IO = System.IO;
    using MisaZo.Helpers;
    using MisaZo.PropertiesAccessors;

    public static class _StringBuilder_Extensions
    {
        /// <summary>
        /// A delimiter goes before every item except the first, so [1,2,3] with ", " gives "1, 2,
        /// 3", and an empty collection appends nothing. Without appendItem, each item goes through
        /// StringBuilder.Append.
        /// </summary>
        public static void AppendDelimited<T>(this StringBuilder This, IEnumerable<T> collection, string delimiter, Action<T> appendItem = null)
        {
            if (appendItem == null)
                appendItem = (t) => This.Append(t);
            
            var f = true;

            foreach (var i in collection)
            {
                if (!f)
                    This.Append(delimiter);
                
                f = false;

                appendItem(i);
            }
        }

        /// <summary>
        /// Non-generic form with the same delimiter rule; appendItem has no default here and must
        /// be given.
        /// </summary>
        public static void AppendDelimited(this StringBuilder This, IEnumerable collection, string delimiter, Action<object> appendItem)
        {
            var f = true;

            foreach (var i in collection)
            {
                if (!f)
                    This.Append(delimiter);
                
                f = false;

                appendItem(i);
            }
        }

        /// <summary>
        /// The caller's action gets a callback and calls it once per item, passing an Action that
        /// writes that item. The delimiter is written before every call but the first, so the
        /// caller decides how many items there are. The captured first flag lives only for this one
        /// AppendDelimited call.
        /// </summary>
        public static void AppendDelimited(this StringBuilder This, string delimiter, Action<Action<Action>> action)
        {
            bool first = true;

            action(
                a =>
                {
                    if (first)
                        first = false;
                    else
                        This.Append(delimiter);

                    a();
                }
            );
        }
        /// <summary>
        /// Each field name is resolved on value through PropertyPathHelper.GetValue.
        /// </summary>
        public static void AppendFormatEx(this StringBuilder This, string format, object value)
            => This.AppendFormatEx(format, field => PropertyPathHelper.GetValue(value, field));
        /// <summary>
        /// A field missing from values makes the dictionary indexer throw KeyNotFoundException.
        /// </summary>
        public static void AppendFormatEx(this StringBuilder This, string format, Dictionary<string,object> values)
            => This.AppendFormatEx(format, field => values[field]);
        /// <summary>
        /// The StringWriter wraps This, so formatted output lands directly in the builder.
        /// </summary>
        public static void AppendFormatEx(this StringBuilder This, string format, Func<string,object> resolveField)
            => new IO.StringWriter(This).WriteFormatEx(format, resolveField);

        /// <summary>
        /// startIndex is an exclusive end, and a match must finish at or before it. With "abcabc"
        /// and "bc", the default -1 becomes 6, so the search starts at i=4 and returns 4. With
        /// startIndex 4 it starts at i=2 and returns 1. Characters are compared ordinally.
        /// </summary>
        public static int LastIndexOf(this StringBuilder This, string value, int startIndex = -1)
        {
            if (startIndex == -1)
                startIndex = This.Length;

            for (int i = startIndex - value.Length; i >= 0; i--)
            {
                bool f = true;
                for (int j = 0; j < value.Length; j++)
                {
                    if (This[i + j] != value[j])
                    {
                        f = false;
                        break;
                    }
                }
                if (f)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// The last possible start is Length - value.Length, so a value longer than the builder
        /// returns -1 without any compare.
        /// </summary>
        public static int IndexOf(this StringBuilder This, string value, int startIndex)
        {
            for (int i = startIndex; i <= This.Length - value.Length; i++)
            {
                bool f = true;
                for (int j = 0; j < value.Length; j++)
                {
                    if (This[i + j] != value[j])
                    {
                        f = false;
                        break;
                    }
                }
                if (f)
                    return i;
            }

            return -1;
        }

        public static StringBuilder Remove(this StringBuilder This, Range<int> position)
            => This.Remove(position.Start, position.GetLength());

        /// <summary>
        /// A length of -1 means up to the end of str.
        /// </summary>
        public static void AppendSubstring(this StringBuilder This, string str, int startIndex, int length = -1)
        {
            if (length == -1)
                length = str.Length - startIndex;

            if (startIndex + length > str.Length)
                throw new ArgumentOutOfRangeException("startIndex + length");

            for (int i = startIndex; i < startIndex + length; i++)
            {
                This.Append(str[i]);
            }
        }

        public static void AppendSB(this StringBuilder This, StringBuilder sb)
        {
            // The length is read once, so appending a builder to itself copies only its original
            // content, doubling it.
            int l = sb.Length;
            for (int i = 0; i < l; i++)
            {
                This.Append(sb[i]);
            }
        }

        /// <summary>
        /// Returns false instead of throwing when value would run past the end. Unlike StartsWith,
        /// the default comparison here is CurrentCulture.
        /// </summary>
        public static bool SubstringEquals(this StringBuilder This, int position, string value, StringComparison comparison = StringComparison.CurrentCulture)
        {
            if (This.Length < position + value.Length)
                return false;

            for (int i = 0; i < value.Length; i++)
            {
                if (!CharHelper.Equals(This[position + i], value[i], comparison))
                    return false;
            }

            return true;
        }

        public static void Trim(this StringBuilder This, params string[] trimStrings)
        {
            This.TrimStart(trimStrings);
            This.TrimEnd(trimStrings);
        }

        public static void TrimStart(this StringBuilder This, params string[] trimStrings)
        {
            // Shortest strings are tried first, and each pass removes one match and then starts
            // over. With {"ab","a"} on "aab", "a" is removed twice, leaving "b".
            trimStrings = trimStrings.OrderBy(s => s.Length).ToArray();

            while (true)
            {
                var f = false;
                foreach (var s in trimStrings)
                {
                    if (This.StartsWith(s, StringComparison.InvariantCulture))
                    {
                        This.Remove(0, s.Length);
                        f = true;
                        break;
                    }
                }
                if (!f)
                    return;
            }
        }

        public static void TrimEnd(this StringBuilder This, params string[] trimStrings)
        {
            // Longest strings are tried first. With {"b","ab"} on "xab", "ab" is removed in one
            // step, leaving "x".
            trimStrings = trimStrings.OrderByDescending(s => s.Length).ToArray();

            while (true)
            {
                var f = false;
                foreach (var s in trimStrings)
                {
                    if (This.EndsWith(s, StringComparison.InvariantCulture))
                    {
                        This.Remove(This.Length - s.Length, s.Length);
                        f = true;
                        break;
                    }
                }
                if (!f)
                    return;
            }
        }

        public static bool StartsWith(this StringBuilder This, StringInput str, StringComparison comparison = StringComparison.InvariantCulture)
        {
            // This length check comes before any indexing, so the indexer never reads past the
            // builder.
            if (str.Length > This.Length)
                return false;

            for (int i = 0; i < str.Length; i++)
            {
                if (!CharHelper.Equals(This[i], str[i], comparison))
                    return false;
            }

            return true;
        }

        public static bool EndsWith(this StringBuilder This, StringInput str, StringComparison comparison = StringComparison.InvariantCulture)
        {
            if (str.Length > This.Length)
                return false;

            for (int i = 0; i < str.Length; i++)
            {
                // The offset Length - str.Length lines str up with the builder's tail.
                if (!CharHelper.Equals(This[This.Length - str.Length + i], str[i], comparison))
                    return false;
            }

            return true;
        }
    }
