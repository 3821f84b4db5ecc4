/*
 * Converts a regex capture into a Range from its Index to Index plus Length, e.g. index 3, length
 * 4 gives 3 to 7.
 */
using System.Text.RegularExpressions;
using MisaZo.Types;

public static class _Capture_Extensions
{
    /// <summary>Converts capture to a Range</summary>
    public static Range<int> ToRange(this Capture This)
    {
        return new Range<int>(This.Index, This.Index + This.Length);
    }
}
