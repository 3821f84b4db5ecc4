/*
 * Title-cases words split on single spaces.
 */
using System.Collections.Generic;
using System.Linq;
using MisaZo.Helpers;

public static partial class _IEnumerable_Char_Extensions
{
    /// <summary>
    /// A word is fully uppercased when any entry of allUppercaseWords reports Equals against it.
    /// Any other word is split on hyphens, and each part is lowercased and then capitalized, so
    /// "ab-CD" becomes "Ab-Cd". Both levels are rejoined with their own delimiter.
    /// </summary>
    public static IEnumerable<char> CapitalizeAllWords(
        this IEnumerable<char> This, params IEnumerable<char>[] allUppercaseWords)
    {
        return
            SplitEStrings(This, " ")
            .Select(s =>
            {
                if (allUppercaseWords.Any(w =>
                  w.Equals(s)))
                {
                    return s.ToUpper();
                }
                else
                {
                    return SplitEStrings(s, "-")
                    .Select(s2 => s2.ToLower().Capitalize())
                    .ToDelimitedEString("-");
                }
            })
            .ToDelimitedEString(" ");
    }

}
