/*
 * Parse walks the template once, gathering literal characters in a buffer and yielding one
 * LiteralPart whenever a placeholder starts or the text ends, so adjacent literal runs merge. Each
 * placeholder becomes a PlaceHolderPart with a trimmed field name and an optional format. Parsing
 * is lazy, so errors surface only during enumeration.
 */
using System.Collections.Generic;
using System.Text;

namespace MisaZo.Types
{
	/// <summary> Splits a template into literal text and placeholders between StartToken and EndToken; a doubled token stands for itself. </summary>
	public class PlaceHolderParser
	{
		public string StartToken { get; set; } = "{";
		public string EndToken { get; set; } = "}";

		public abstract class Part { }

		public class LiteralPart : Part
		{
			public string Value { get; set; }
		}

		public class PlaceHolderPart : Part
		{
			public string Field { get; set; }
			public string Format { get; set; }
		}

		public IEnumerable<Part> Parse(string template)
		{
			var literal = new StringBuilder();
			var i = 0;
			while (i < template.Length)
			{
				// Doubled tokens are tested before a single start token, so "a{{b" yields the
				// literal "a{b" rather than a placeholder.
				if (string.CompareOrdinal(template, i, StartToken + StartToken, 0, StartToken.Length * 2) == 0)
				{
					literal.Append(StartToken);
					i += StartToken.Length * 2;
				}
				else if (string.CompareOrdinal(template, i, EndToken + EndToken, 0, EndToken.Length * 2) == 0)
				{
					literal.Append(EndToken);
					i += EndToken.Length * 2;
				}
				else if (string.CompareOrdinal(template, i, StartToken, 0, StartToken.Length) == 0)
				{
					// A missing end token throws when enumeration reaches this placeholder.
					var end = template.IndexOf(EndToken, i + StartToken.Length, System.StringComparison.Ordinal);
					if (end < 0)
						throw new System.FormatException($"Placeholder at {i} is not closed by '{EndToken}'.");
					if (literal.Length > 0)
					{
						yield return new LiteralPart { Value = literal.ToString() };
						literal.Clear();
					}
					var field = template.Substring(i + StartToken.Length, end - i - StartToken.Length);
					// Only the first colon splits, and the format stays untrimmed: "{Price:0.00}"
					// gives Field "Price", Format "0.00".
					var colon = field.IndexOf(':');
					yield return colon < 0
						? new PlaceHolderPart { Field = field.Trim() }
						: new PlaceHolderPart { Field = field.Substring(0, colon).Trim(), Format = field.Substring(colon + 1) };
					i = end + EndToken.Length;
				}
				else
				{
					literal.Append(template[i++]);
				}
			}
			if (literal.Length > 0)
				yield return new LiteralPart { Value = literal.ToString() };
		}
	}
}
