/*
 * Lazily lowers or raises the case of each char, one at a time, using char.ToLower and
 * char.ToUpper.
 */
using System.Collections.Generic;

public static partial class _IEnumerable_Char_Extensions
{
    public static IEnumerable<char> ToLower(this IEnumerable<char> This)
    {
        foreach (var c in This)
        {
            yield return char.ToLower(c);
        }
    }
    public static IEnumerable<char> ToUpper(
        this IEnumerable<char> This)
    {
        foreach (var c in This)
        {
            yield return char.ToUpper(c);
        }
    }
}
