/*
 * Uppercases only the first char of a sequence, and joins char sequences through the generic
 * delimited-join helper.
 */
using System;
using System.Collections.Generic;
using MisaZo.Types;

public static partial class _IEnumerable_Char_Extensions
{
    public static IEnumerable<char> Capitalize(
        this IEnumerable<char> This)
    {
        // Later chars keep their case. Empty input yields nothing.
        var first = true;
        foreach (var c in This)
        {
            if (first)
            {
                yield return char.ToUpper(c);
                first = false;
            }
            else
            {
                yield return c;
            }
        }
    }
    /// <summary>
    /// Passes an identity selector so each sequence is joined as it is.
    /// </summary>
    public static IEnumerable<char> ToDelimitedEString(
        this IEnumerable<IEnumerable<char>> This, string delimiter)
        => _IEnumerable_T_Extensions.ToDelimitedEString<IEnumerable<char>>(This, delimiter, s => s);
}
