/*
 * Replaces several substrings in one pass. At each position, the longest pattern found wins.
 */
using System;
using System.Collections.Generic;
using MisaZo.Helpers;

public static partial class _IEnumerable_Char_Extensions
{

    /// <summary>
    /// Uses CurrentCulture, which does not fold case in PerformMultiSearch.
    /// </summary>
    public static string ReplaceMultiple(this string This, IEnumerable<Tuple<string, string>> pairs)
    {
        return ReplaceMultiple(This, pairs, StringComparison.CurrentCulture);
    }
    public static string ReplaceMultiple(this IEnumerable<char> This, IEnumerable<Tuple<string, string>> pairs, StringComparison comparison)
    {
        return
            PerformMultiSearch(pairs,
            p => p.Item1,
            (p, curDict) =>
            {
                // The '\0' entry in a pattern's end node carries its replacement, which
                // findChecker returns as the output chars.
                curDict['\0'] = p.Item2;
            },
            comparison,
            This,
            dict =>
            {
                if (dict.TryGetValue('\0', out var res))
                {
                    return (string)res;
                }
                else
                {
                    return null;
                }
            },
            c =>
            {
                // Unmatched chars pass through unchanged. For example, pairs ("a","1") and
                // ("ab","2") turn "abc" into "2c".
                return new[] { c };
            },
            null).GetString();
    }

}
