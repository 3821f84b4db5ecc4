/*
 * Splits expression text into tokens. ReadToken picks the kind from the first character: quoted
 * literals, integer or decimal numbers, identifiers (keywords when found in the keyword set,
 * ignoring case), and one- or two-character symbols. Blanks are whitespace only.
 */
using System.Collections.Generic;
using System.Text;
using MisaZo.Types;

namespace TELLAVEL.Expressions.Business.Types
{
    public enum ExpressionTokenType
    {
        Symbol,
        Number,
        DecimalNumber,
        Literal,
        Identifier,
        Keyword,
    }

    /// <summary> The tokens of the C#-like expression language: symbols, numbers, quoted strings, identifiers and keywords. </summary>
    public class ExpressionTokenizer : TokenizerBase<ExpressionTokenType>
    {
        /// <summary>
        /// Words are matched lower-cased and returned lower-cased, so NULL and Null both read as
        /// the keyword null.
        /// </summary>
        private static readonly HashSet<string> _keywords = new HashSet<string> { "null", "true", "false", "not", "switch", "new", "case", "default", "int32", "string", "and", "or" };
        /// <summary>
        /// Tried on the first character plus the next one, e.g. '=&gt;' is one token but '=+' is
        /// two.
        /// </summary>
        private static readonly string[] _twoCharacterSymbols = { "=>", "==", "!=", "<>", ">=", "<=" };

        public ExpressionTokenizer(TwoWayStringReader tr) : base(tr)
        {
        }

        protected override void SkipBlanks(TwoWayStringReader reader)
        {
            while (reader.Peek() != -1 && char.IsWhiteSpace((char)reader.Peek()))
                reader.Read();
        }

        protected override ParseToken<ExpressionTokenType>? ReadToken(TwoWayStringReader reader)
        {
            if (reader.Peek() == -1)
                return null;
            var c = (char)reader.Read();
            // Both double and single quotes start a literal, which must close with the same quote.
            if (c == '"' || c == '\'')
                return new ParseToken<ExpressionTokenType>(ExpressionTokenType.Literal, ReadQuoted(reader, c));

            var text = new StringBuilder().Append(c);
            if (char.IsDigit(c))
            {
                var type = ExpressionTokenType.Number;
                // A dot is taken only once and only when a digit follows. '1.5' is one
                // DecimalNumber, and '1.x' is Number '1' with the reader put back before the dot.
                // '1.2.3' gives '1.2', then the symbol '.'. There is no sign, so '-1' is the
                // symbol '-' and then a Number.
                while (reader.Peek() != -1 && (char.IsDigit((char)reader.Peek()) || reader.Peek() == '.' && type == ExpressionTokenType.Number))
                {
                    if (reader.Peek() == '.')
                    {
                        var position = reader.Position;
                        reader.Read();
                        if (reader.Peek() == -1 || !char.IsDigit((char)reader.Peek()))
                        {
                            reader.Position = position;
                            break;
                        }
                        type = ExpressionTokenType.DecimalNumber;
                        text.Append('.');
                    }
                    text.Append((char)reader.Read());
                }
                return new ParseToken<ExpressionTokenType>(type, text.ToString());
            }
            // An identifier starts with a letter, '_' or '@' and continues with letters, digits
            // and '_', so '@' counts only at the start, e.g. '@p1' is one identifier.
            if (char.IsLetter(c) || c == '_' || c == '@')
            {
                while (reader.Peek() != -1 && (char.IsLetterOrDigit((char)reader.Peek()) || reader.Peek() == '_'))
                    text.Append((char)reader.Read());
                var word = text.ToString();
                // Only keywords are lower-cased; identifiers keep their case.
                return _keywords.Contains(word.ToLower())
                    ? new ParseToken<ExpressionTokenType>(ExpressionTokenType.Keyword, word.ToLower())
                    : new ParseToken<ExpressionTokenType>(ExpressionTokenType.Identifier, word);
            }
            // Any other character, known or not, becomes a Symbol token rather than an error.
            if (reader.Peek() != -1 && System.Array.IndexOf(_twoCharacterSymbols, c.ToString() + (char)reader.Peek()) >= 0)
                text.Append((char)reader.Read());
            return new ParseToken<ExpressionTokenType>(ExpressionTokenType.Symbol, text.ToString());
        }

        /// <summary> The text up to the closing quote; a backslash takes the next character as it is. </summary>
        private string ReadQuoted(TwoWayStringReader reader, char quote)
        {
            var text = new StringBuilder();
            while (true)
            {
                var c = reader.Read();
                // End of text before the closing quote raises a parser exception.
                if (c == -1)
                    throw CreateParserException("Unterminated string.");
                if (c == quote)
                    return text.ToString();
                // A backslash makes the next character literal, so \" stays inside a double-quoted
                // string and \n gives 'n'. A backslash at the very end is kept, and the next read
                // reports the unterminated string.
                if (c == '\\' && reader.Peek() != -1)
                    c = reader.Read();
                text.Append((char)c);
            }
        }
    }
}
