using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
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
		// A placeholder name missing from values throws KeyNotFoundException.
		writer.WriteFormatEx(This, field => values[field]);
		return writer.ToString();
	}

	/// <summary> The bytes written in hexadecimal digits, two a byte, in the <paramref name="length"/> characters from <paramref name="start"/>. </summary>
	public static byte[] ToByteArray(this string This, int start, int length)
	{
		// An odd length drops the last digit. ("0aff", 0, 4) gives { 0x0A, 0xFF }. A non-hex pair
		// throws FormatException.
		var bytes = new byte[length / 2];
		for (var i = 0; i < bytes.Length; i++)
			bytes[i] = Convert.ToByte(This.Substring(start + 2 * i, 2), 16);
		return bytes;
	}

	/// <summary> The text after the first <paramref name="value"/>, or "" when it does not occur. </summary>
	public static string SubstringAfter(this string This, string value)
	{
		// Ordinal, so no culture rules apply. An empty value matches at 0 and returns the whole
		// string.
		var index = This.IndexOf(value, StringComparison.Ordinal);
		return index < 0 ? "" : This.Substring(index + value.Length);
	}

	public static bool Contains(this string This, string value, StringComparison comparison) => This.IndexOf(value, comparison) >= 0;

	public static string Capitalize(this string This) => new string(((IEnumerable<char>)This).Capitalize().ToArray());

	/// <summary>
	/// Capital runs are tried first, and they backtrack to leave the last capital for a following
	/// lowercase word. Digit runs and runs of other chars are words of their own, so no char is
	/// dropped.
	/// </summary>
	private static readonly Regex _rgxWordByCaps = new Regex(@"[A-Z]+(?![a-z])|[A-Z]?[a-z]+|\d+|[^A-Za-z\d]+");

	/// <summary> The words of a name written in capitals: "LoginCredentials" gives "Login", "Credentials"; "IPAddress" gives "IP", "Address". </summary>
	public static IEnumerable<string> SplitByCaps(this string This) => _rgxWordByCaps.Matches(This).Cast<Match>().Select(m => m.Value);

	/// <summary> The text in lines of at most <paramref name="maxLength"/> characters, each broken at the last space past <paramref name="minLength"/> where there is one. </summary>
	public static IEnumerable<string> SplitByLines(this string This, int minLength, int maxLength)
	{
		// A null string gives one empty line. CRLF and LF both split lines, but a lone CR stays in
		// the text.
		foreach (var paragraph in (This ?? "").Replace("\r\n", "\n").Split('\n'))
		{
			var rest = paragraph;
			while (rest.Length > maxLength)
			{
				// Searches positions minLength through maxLength, so a space right at maxLength
				// still gives a line of maxLength chars.
				var cut = rest.LastIndexOf(' ', maxLength, maxLength - minLength + 1);
				// With no space in range the line is cut hard. Min 5, max 10 on twelve letters
				// gives ten letters, then two.
				if (cut < minLength) cut = maxLength;
				yield return rest.Substring(0, cut).TrimEnd();
				// The space at the cut and any following ones are dropped from the next line.
				rest = rest.Substring(cut).TrimStart();
			}
			yield return rest;
		}
	}
}
