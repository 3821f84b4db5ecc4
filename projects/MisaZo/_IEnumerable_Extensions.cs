using System;
using System.Collections;
using System.Text;

/// <summary>
/// Extension methods for <see cref="IEnumerable"/>.
/// </summary>
public static class _IEnumerable_Extensions
{
    /// <summary>
    /// Converts the enumerated list into a delimited string by transforming each element of the enumeration <see cref="Object.ToString"/>  method.
    /// </summary>
    /// <param name="This">The <see cref="IEnumerable"/> instance that this method extends.</param>
    /// <param name="delimiter">The delimiter used to seperate each enumerated element.</param>
    /// <param name="includeEmpties">True to include elements that where <see cref="Object.ToString"/> yields an empty string.</param>
    /// <param name="toString">A conversion of an element to a string.</param>
    private static string ToDelimitedString(this IEnumerable This, string delimiter, bool includeEmpties, Func<object, string> toString)
    {
        StringBuilder sb = new StringBuilder();
        // The flag puts the delimiter only between kept elements: with ",", elements "a", "", "b"
        // give "a,b" when empties are excluded and "a,,b" when included.
        bool first = true;

        foreach (object o in This)
        {
            string str = toString(o);
            // Skipped empties consume no delimiter; an empty enumeration returns an empty string.
            if (includeEmpties || !String.IsNullOrEmpty(str))
            {
                if (!first)
                    sb.Append(delimiter);

                first = false;
                sb.Append(str);
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Converts the enumerated list into a delimited string by transforming each element using a format string.
    /// </summary>
    /// <param name="This">The <see cref="IEnumerable"/> instance that this method extends.</param>
    /// <param name="delimiter">The delimiter used to seperate each enumerated element.</param>
    /// <param name="includeEmpties">True to include elements that where <see cref="Object.ToString"/> yields an empty string.</param>
    /// <param name="formatString">A composite format string used to create a string from the element of the enumerated list.</param>
    /// <param name="getters">A collection of function delegates each returning the object next used to construct the string of the delimited string.</param>
    public static string ToDelimitedString(this IEnumerable This, string delimiter, bool includeEmpties, string formatString, params Func<object, object>[] getters)
    {
        // Getter results become format arguments in order: getters returning "a" and 3 with
        // "{0}:{1}" produce "a:3".
        return ToDelimitedString(This, delimiter, includeEmpties, t =>
        {
            ArrayList al = new ArrayList();

            foreach (Func<object, object> getter in getters)
            {
                al.Add(getter(t));
            }

            // A placeholder index at or beyond the number of getters makes String.Format throw
            // FormatException.
            return String.Format(formatString, al.ToArray());
        });
    }
}
