using System;
using System.Collections.Generic;
using System.IO;
using MisaZo.Helpers;

/// <summary>
/// Extension methods for <see cref="string"/>.
/// </summary>
public static class _String_Extensions
{
	/// <summary> Whether <paramref name="value"/> stands in this string at <paramref name="position"/>. </summary>
	public static bool SubstringEquals(this string This, int position, string value, StringComparison comparison = StringComparison.CurrentCulture)
		=> position + value.Length <= This.Length && string.Compare(This, position, value, 0, value.Length, comparison) == 0;

	public static string RemoveNonAlphaNumericSymbols(this string This) => RegexHelper.NonAlphaNumericSymbols.Replace(This, "");

	/// <summary> Replaces each "{name}" placeholder by the value of that name in <paramref name="values"/>. </summary>
	public static string Format(this string This, IDictionary<string, object> values)
	{
		var writer = new StringWriter();
		writer.WriteFormatEx(This, field => values[field]);
		return writer.ToString();
	}
}
