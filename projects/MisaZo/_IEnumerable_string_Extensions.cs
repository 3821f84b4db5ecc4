using System.Collections.Generic;
using System.Text;

/// <summary>
/// Extension methods for <see cref="IEnumerable{String}"/>.
/// </summary>
public static class _IEnumerable_string_Extensions
{
    /// <summary>
    /// Produces the concatentation each of the enumerated strings in the list delimited by a deliminating string.
    /// </summary>
    /// <param name="This">The <see cref="IEnumerable{String}"/> instance that this method extends.</param>
    /// <param name="delimiter">The delimiting string.</param>
    /// <returns>The delimited string.</returns>
    public static string ToDelimitedString(this IEnumerable<string> This, string delimiter)
    {
        StringBuilder sb = new StringBuilder();
        // The lambda closes over sb, so every element is written into the builder whose contents
        // are returned.
        sb.AppendDelimited(This, delimiter, t => sb.Append(t));
        return sb.ToString();
    }
}
