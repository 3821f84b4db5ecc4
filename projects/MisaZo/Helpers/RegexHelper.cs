using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace MisaZo.Helpers
{
	public static class RegexHelper
	{
		public const string AnyCharacter = ".";
		public const string LetterOrDigit = @"\w";
		public const string Digit = @"\d";
		public const string WhiteSpace = @"\s";
		public const string NotLetterOrDigit = @"\W";
		public const string NotDigit = @"\D";
		public const string NotWhiteSpace = @"\S";
		public const string Start = "^";
		public const string End = "$";
		public const string StringStart = @"\A";
		public const string StringEnd = @"\Z";

		public static readonly Regex NonAlphaNumericSymbols = new Regex(NotLetterOrDigit);

		public static readonly Regex HttpUrl = new Regex(@"http(?:s)?://[^ \r\n\t]{2,2048}");

		public static string OR(params string[] regexes)
		{
			return "(?:" + regexes.ToDelimitedString(")|(?:", true, s => s) + ")";
		}

		public static string ORWithCapture(params string[] regexes)
		{
			return "(" + regexes.ToDelimitedString(")|(", true, s => s) + ")";
		}

		public static string Group(string regex, params string[] names)
		{
			if (names == null || (names.Length == 1 && names[0] == ""))
				return @"(" + regex + ")";
			if (names.Length == 0)
				return @"(?:" + regex + ")";

			var sb = new StringBuilder();
			var closings = new StringBuilder();
			foreach (var n in names)
			{
				sb.Append(@"(?<");
				sb.Append(n);
				sb.Append('>');
				closings.Append(')');
			}
			sb.Append(regex);
			sb.Append(closings.ToString());
			return sb.ToString();
		}

		public static string ZeroOrOne(string regex)
		{
			return regex + '?';
		}

		public static string ZeroOrMore(string regex)
		{
			return regex + '*';
		}

		public static string OneOrMore(string regex)
		{
			return regex + '+';
		}

		public static string ZeroOrMoreLazy(string regex)
		{
			return regex + "*?";
		}

		public static string OneOrMoreLazy(string regex)
		{
			return regex + "+?";
		}

		public static string PositiveLookAhead(string regex)
		{
			return "(?=" + regex + ")";
		}

		public static string PositiveLookBehind(string regex)
		{
			return "(?<=" + regex + ")";
		}

		public static string NegativeLookAhead(string regex)
		{
			return "(?!" + regex + ")";
		}

		public static string NegativeLookBehind(string regex)
		{
			return "(?<!" + regex + ")";
		}

		public static string AtomicGroup(string regex)
		{
			return "(?>" + regex + ")";
		}

		public static string BackReference(string groupName)
		{
			return @"\k<" + groupName + ">";
		}

		public static string BackReference(int groupNumber)
		{
			if (groupNumber < 1 || groupNumber > 9)
				throw new ArgumentOutOfRangeException(nameof(groupNumber));
			return @"\" + groupNumber;
		}

		private static readonly HashSet<string> _characterClassSpecialSymbols = new HashSet<string>
		{
			"[", "]", "^", "-"
		};

		public static string Characters(params string[] chars)
		{
			return $"[{chars.ToDelimitedString("", false, c => _characterClassSpecialSymbols.Contains(c) ? @"\" + c : c)}]";
		}

		public static string NotCharacters(params string[] chars)
		{
			return $"[^{chars.ToDelimitedString("", false, c => _characterClassSpecialSymbols.Contains(c) ? @"\" + c : c)}]";
		}

		public static string Text(string text)
		{
			return Regex.Escape(text);
		}

		public static string Repeat(string regex, int? number)
		{
			return regex + '{' + number + '}';
		}

		public static string Repeat(string regex, int? minimum, int? maximum)
		{
			return regex + '{' + minimum + ',' + maximum + '}';
		}

		public static string CaseInsensitive(string regex)
		{
			return "(?i)" + regex + "(?-i)";
		}

		private static string GroupedPostfix(string regex, bool group, string postfix)
		{
			if (group)
				return GroupedPostfix(Group(regex), false, postfix);
			return regex + postfix;
		}
	}
}
