/*
 * Splits a char sequence on any of several separator strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public static partial class _IEnumerable_Char_Extensions
{
    /// <summary>
    /// Unmatched chars collect in a buffer shared by the callbacks. Each separator match emits and
    /// clears it, and the final callback emits what remains. So "a,,b" split on "," gives "a", "",
    /// "b", and empty input gives one empty string.
    /// </summary>
    public static IEnumerable<IEnumerable<char>> SplitEStrings(
        this IEnumerable<char> This,
        params string[] separators)
    {
        var comparison = StringComparison.InvariantCulture;
        var buffer = new StringBuilder();
        return
            PerformMultiSearch(separators,
            p => p,
            (p, dict) =>
            {
                // A '\0' key only marks the node as a separator's end. Its value is unused.
                dict['\0'] = null;
            },
            comparison,
            This,
            dict =>
            {
                if (dict.ContainsKey('\0'))
                {
                    var res = buffer.ToString();
                    buffer.Clear();
                    return new[] { res };
                }
                else
                {
                    return null;
                }
            },
            c =>
            {
                buffer.Append(c);
                return null;
            },
            () =>
            {
                return new[] { buffer.ToString() };
            });

    }
}
