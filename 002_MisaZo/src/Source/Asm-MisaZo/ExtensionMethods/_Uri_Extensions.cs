using System;

public static class _Uri_Extensions
{
    public static Uri ReplaceQuery(this Uri This, string query)
    {
        return new Uri(This.Scheme + "://" + This.Host + This.AbsolutePath + (!string.IsNullOrEmpty(query) ? "?" + query : ""));
    }
}
