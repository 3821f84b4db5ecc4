/*
 * Prepends "a " or "an " to a char sequence. isConsonant overrides the check on the first char.
 */
using System.Collections.Generic;
using System.Linq;
using MisaZo;
using MisaZo.Helpers;

public static partial class _IEnumerable_Char_Extensions
{
    public static IEnumerable<char> PrefixWithIndefArticle(
        this IEnumerable<char> This,
        bool? isConsonant = default(bool?))
    {
        yield return 'a';
        // Without isConsonant, First() is called on the input, so an empty sequence throws once
        // enumeration reaches this point.
        if (!(isConsonant ?? This.First().IsConsonant()))
        {
            yield return 'n';
        }
        yield return ' ';

        foreach (var c in This)
            yield return c;
    }
}
