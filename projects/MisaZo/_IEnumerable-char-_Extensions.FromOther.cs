/*
 * Holds the shared matching engine behind the replace and split helpers, plus char-by-char
 * equality. PerformMultiSearch first builds a trie of nested dictionaries from the search items.
 * It then scans the text once, trying the longest match at each position. Callers plug in
 * callbacks that tag trie nodes, turn a matched node into output, handle unmatched characters and
 * emit trailing output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MisaZo.Helpers;
using MisaZo.Types;

public static partial class _IEnumerable_Char_Extensions
{
    #region (IEnumerable<char> + IEnumerable<char>) [MisaZo]
    /// <summary>
    /// Walks both sequences together through FlowHelper.EnumerateMultiple, comparing one pair of
    /// chars per step with the given comparison. Either callback returning false stops the walk and
    /// leaves the result false.
    /// </summary>
    public static bool Equals(this IEnumerable<char> This, IEnumerable<char> other, StringComparison stringComparison = StringComparison.CurrentCulture)
    {
        var res = true;
        FlowHelper.EnumerateMultiple(new[] { This, other }, d =>
        {
            if (!CharHelper.Equals(d[0], d[1], stringComparison))
            {
                res = false;
                return false;
            }
            return true;
        }, i =>
        {
            res = false;
            return false;
        });
        return res;

    }
    /// <summary>
    /// Forces the whole sequence into an array before building the string.
    /// </summary>
    public static string GetString(this IEnumerable<char> This)
    {
        return new string(This.ToArray());
    }
    /// <summary>
    /// Each trie node maps a char to the next node. searchItemFinalizer receives the node where an
    /// item's last char ends, so callers can store a marker there. Results are produced lazily as
    /// the text is consumed.
    /// </summary>
    private static IEnumerable<TResult> PerformMultiSearch<TSearchItem, TResult>(
        IEnumerable<TSearchItem> items,
        Func<TSearchItem, string> searchItemGetter,
        Action<TSearchItem, Dictionary<char, object>> searchItemFinalizer,
        StringComparison comparison,
        IEnumerable<char> text,
        Func<Dictionary<char, object>, IEnumerable<TResult>> findChecker,
        Func<char, IEnumerable<TResult>> notFoundCharacterAction,
        Func<IEnumerable<TResult>> finalizer)
    {
        // Only the three IgnoreCase comparisons fold case. Any other value, including the
        // culture-sensitive ones, compares raw chars.
        var ignoreCase = comparison == StringComparison.CurrentCultureIgnoreCase
            || comparison == StringComparison.InvariantCultureIgnoreCase
            || comparison == StringComparison.OrdinalIgnoreCase;
        var searchDict = new Dictionary<char, object>();
        foreach (var item in items)
        {
            var curDict = searchDict;
            foreach (var c in searchItemGetter(item))
            {
                var c2 = c;
                if (ignoreCase)
                {
                    // Item chars are uppercased here and the text is uppercased below, so both
                    // sides of every lookup are folded the same way.
                    c2 = char.ToUpper(c);
                }
                if (!curDict.TryGetValue(c2, out var nextDict))
                {
                    curDict[c2] = nextDict = new Dictionary<char, object>();
                }
                curDict = (Dictionary<char, object>)nextDict;
            }
            // An item with no chars marks the root node itself.
            searchItemFinalizer?.Invoke(item, curDict);
        }

        var stack = new Stack<Dictionary<char, object>>();

        if (ignoreCase)
            text = text.Select(c => char.ToUpper(c));

        var enumerator = new RewindingEnumerator<char>(text);
        // At each text position, follows the trie as far as the text allows. Each node passed is
        // pushed, so the deepest (longest) prefix is popped first.
        while (enumerator.MoveNext())
        {
            var curDict = searchDict;
            int? numAhead = 0; var aheadEnd = false;
            stack.Clear();
            while (curDict.TryGetValue(enumerator.Current, out var nextDict))
            {
                curDict = (Dictionary<char, object>)nextDict;
                stack.Push(curDict);
                numAhead++;
                // Running out of text mid-walk sets aheadEnd, so the back-off below does not step
                // back over a char that was never read past.
                if (!enumerator.MoveNext())
                {
                    aheadEnd = true;
                    break;
                }
            }
            // Pops from the longest prefix downward and stops at the first node findChecker
            // accepts. For example, items "a" and "ab" with text "abx" accept the "ab" node, not
            // "a".
            while (stack.Count > 0)
            {
                var dict = stack.Pop();
                var res = findChecker.Invoke(dict);
                if (res != null)
                {
                    foreach (var r in res)
                        yield return r;
                    if (aheadEnd)
                        break;
                    // After a match, steps back once so the outer MoveNext lands on the char right
                    // after the match.
                    enumerator.MovePrevious();
                    break;
                }
                // Each rejected node undoes one char of look-ahead. When every node is rejected,
                // numAhead returns to 0.
                numAhead--;
                if (!aheadEnd)
                    enumerator.MovePrevious();
                aheadEnd = false;
            }
            // Only when no match was taken at this position is the single current char handed to
            // notFoundCharacterAction. A null result means it produces no output.
            if (numAhead == 0)
            {
                var res = notFoundCharacterAction.Invoke(enumerator.Current);
                if (res != null)
                {
                    foreach (var r in res)
                        yield return r;
                }
            }
        }
        // finalizer runs once, after the whole text is consumed.
        if (finalizer != null)
        {
            foreach (var r in finalizer.Invoke())
                yield return r;
        }
    }
    #endregion
}
