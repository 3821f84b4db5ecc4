/*
 * Rebuilds a URI with a new query, dropping the old query and fragment.
 */
using System;

public static class _Uri_Extensions
{
    public static Uri ReplaceQuery(this Uri This, string query)
    {
        // A null or empty query leaves the bare path with no question mark.
        return new Uri(This.GetLeftPart(UriPartial.Path) + (!string.IsNullOrEmpty(query) ? "?" + query : ""));
    }
}
