/*
 * Splits T-SQL text into tokens for the parser. SkipBlanks moves the reader past whitespace and
 * comments. ReadToken reads one token starting at the reader's position, sets Position just after
 * it, and returns null at the end of the text. Words found in Parser._keywords and every symbol
 * become Keyword tokens, so keywords and punctuation are matched the same way.
 */
using System;
using System.Text;
using TELLAVEL.Expressions.Business.Types;
using MisaZo.Types;
using TokenType = TELLAVEL.GoodSql.Data.Sql.Parser.TokenType;

namespace TELLAVEL.GoodSql.Data.Sql
{
    /// <summary>
    /// The tokens of T-SQL. Keywords and symbols are Keyword tokens (keywords in lower case); [bracketed] and "quoted"
    /// names are identifiers without their quotes; N'…' and '…' are string literals without their quotes.
    /// </summary>
    public class Tokenizer : TokenizerBase<TokenType>
    {
        /// <summary>
        /// Only these pairs are read as one symbol; any other punctuation, such as + or ::, is read
        /// one character at a time.
        /// </summary>
        private static readonly string[] _twoCharacterSymbols = { ">=", "<=", "<>", "!=", "!<", "!>" };

        public Tokenizer(TwoWayStringReader tr) : base(tr)
        {
        }

        protected override void SkipBlanks(TwoWayStringReader reader)
        {
            var text = reader.Text;
            var i = reader.Position;
            while (i < text.Length)
            {
                if (char.IsWhiteSpace(text[i]))
                    i++;
                else if (string.CompareOrdinal(text, i, "--", 0, 2) == 0)
                    i = text.IndexOf('\n', i) is var end && end >= 0 ? end + 1 : text.Length;
                else if (string.CompareOrdinal(text, i, "/*", 0, 2) == 0)
                    i = text.IndexOf("*/", i + 2, StringComparison.Ordinal) is var end && end >= 0 ? end + 2 : text.Length;
                else
                    break;
            }
            reader.Position = i;
        }

        protected override ParseToken<TokenType>? ReadToken(TwoWayStringReader reader)
        {
            var text = reader.Text;
            var start = reader.Position;
            if (start >= text.Length)
                return null;

            var c = text[start];
            // The quotes are dropped, and a doubled closing quote stands for one: [a]]b] gives the
            // identifier a]b.
            if (c == '[')
                return Token(TokenType.Identifier, ReadQuoted(reader, start + 1, ']'));
            if (c == '"')
                return Token(TokenType.Identifier, ReadQuoted(reader, start + 1, '"'));
            if (c == '\'')
                return Token(TokenType.StringLiteral, ReadQuoted(reader, start + 1, '\''));
            // N is a prefix only when a quote follows at once: N'abc' gives the literal abc, the
            // same token as 'abc', while Name starts a word.
            if ((c == 'N' || c == 'n') && start + 1 < text.Length && text[start + 1] == '\'')
                return Token(TokenType.StringLiteral, ReadQuoted(reader, start + 2, '\''));
            // An ODBC escape is taken whole, braces included, up to the first }; without a closing
            // brace, it takes the rest of the text.
            if (c == '{')
            {
                var end = text.IndexOf('}', start);
                reader.Position = end < 0 ? text.Length : end + 1;
                return Token(TokenType.OdbcLiteral, text.Substring(start, reader.Position - start));
            }

            var i = start;
            // Checked before numbers, since 0 is a digit: 0x1F gives one binary literal, where the
            // number branch would stop at x.
            if (c == '0' && start + 1 < text.Length && (text[start + 1] == 'x' || text[start + 1] == 'X'))
            {
                for (i = start + 2; i < text.Length && Uri.IsHexDigit(text[i]); i++) { }
                return Token(TokenType.BinaryLiteral, text.Substring(start, (reader.Position = i) - start));
            }
            // A leading dot counts only before a digit. So .5 and 1. are float literals, 12 is an
            // integer literal, and a lone . falls through to the symbols.
            if (char.IsDigit(c) || c == '.' && start + 1 < text.Length && char.IsDigit(text[start + 1]))
            {
                while (i < text.Length && char.IsDigit(text[i]))
                    i++;
                var type = TokenType.IntegerLiteral;
                if (i < text.Length && text[i] == '.')
                {
                    type = TokenType.FloatLiteral;
                    for (i++; i < text.Length && char.IsDigit(text[i]); i++) { }
                }
                return Token(type, text.Substring(start, (reader.Position = i) - start));
            }
            // @, # and $ may start or continue a word, so @var, @@ROWCOUNT and ##temp are single
            // tokens.
            if (char.IsLetter(c) || c == '_' || c == '@' || c == '#' || c == '$')
            {
                while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '@' || text[i] == '#' || text[i] == '$'))
                    i++;
                var word = text.Substring(start, (reader.Position = i) - start);
                // Keywords are lower-cased while identifiers keep their case: SELECT gives the
                // keyword select.
                return Parser._keywords.Contains(word.ToLower())
                    ? Token(TokenType.Keyword, word.ToLower())
                    : Token(TokenType.Identifier, word);
            }

            // Two characters are tried only when two remain: <> is one token, and < > is two.
            var symbolLength = start + 1 < text.Length && Array.IndexOf(_twoCharacterSymbols, text.Substring(start, 2)) >= 0 ? 2 : 1;
            reader.Position = start + symbolLength;
            return Token(TokenType.Keyword, text.Substring(start, symbolLength));
        }

        private static ParseToken<TokenType>? Token(TokenType type, string text) => new ParseToken<TokenType>(type, text);

        /// <summary> The text from <paramref name="from"/> up to the closing quote (a doubled one stands for itself), the reader left after it. </summary>
        private string ReadQuoted(TwoWayStringReader reader, int from, char quote)
        {
            var text = reader.Text;
            var result = new StringBuilder();
            for (var i = from; i < text.Length; i++)
            {
                if (text[i] != quote)
                    result.Append(text[i]);
                else if (i + 1 < text.Length && text[i + 1] == quote)
                    result.Append(text[++i]);
                else
                {
                    reader.Position = i + 1;
                    return result.ToString();
                }
            }
            // Without a closing quote, the reader is left at the end of the text. The message says
            // string for a single quote and name for ] or a double quote.
            reader.Position = text.Length;
            throw CreateParserException("Unterminated " + (quote == '\'' ? "string" : "name") + ".");
        }
    }
}
