/*
 * Adapts a generic expression parser to SQL by supplying a reserved-word set, "=" as the equality
 * symbol and a Tokenizer factory, plus helpers that read tokens at a character offset in a query
 * string. Read builds a fresh reader and Tokenizer at the offset, takes one token in the given
 * direction and writes the reader's new offset back to the caller. Peek does the same on a copy of
 * the offset. Expect and ExpectOrThrow build on Peek and Read to consume a keyword only when it is
 * the next token. The Throw helpers return exceptions rather than throwing them, so callers write
 * "throw ThrowX(...)".
 */
using System;
using System.Collections.Generic;
using TELLAVEL.Expressions.Business.Types;
using MisaZo;
using MisaZo.Enums;
using MisaZo.Types;
using MisaZo.Types.Expression;

namespace TELLAVEL.GoodSql.Data.Sql
{
    public class Parser : ExpressionParserBase<Parser.TokenType, Parser.Context>
    {
        /// <summary>
        /// Lookups use the default string comparer, which is case-sensitive, so only the lowercase
        /// spellings listed here are members.
        /// </summary>
        internal static readonly HashSet<string> _keywords = new HashSet<string>
        {
            // selecting
            "as", "select", "top", "distinct", "from", "with", "nolock",

            // joining
            "inner", "full", "left", "right", "outer", "join", "cross", "apply", "on",

            // where clause
            "where", "group", "order", "asc", "desc", "by", "having",

            // unions
            "union", "all", "any", "pivot",

            // inserts
            "bulk", "insert", "into", "values",

            // updates
            "update", "set",

            // deletes
            "delete", "truncate",

            // merges
            "merge", "using", "matched",

            // programming
            "if", "then", "else", "while", "begin", "end", "return", "try", "catch", "commit", "rollback", "transaction", "tran",
            "declare", "cursor", "for",

            // define
            "create", "drop", "alter", "enable", "disable",
            "database", "schema", "table", "trigger", "synonym", "view", "procedure", "proc",
            "function", "returns", "index", "primary", "key", "unique", "clustered",
            "identity", "constraint", "default", "references", "collate",

            // analytics
            "over", "partition", "max",

            // operators
            "and", "or", "not", "like", "exists", "between",

            // ternary
            "case", "when",

            // equality
            "is", "null", "in",

            // symbolic
            "go", "use", "exec",

            // cursoring
            "open", "close", "deallocate", "fetch", "next",

            // other
            "waitfor", "delay", "time", "timeout", "print", "cast", "convert", "dateadd", "datediff", "datepart", "datename",
            "identity_insert",
        };

        protected override string EqualsSymbolText => "=";

        protected override TokenizerBase<TokenType> CreateTokenizer(TwoWayStringReader reader) => new Tokenizer(reader);

        /// <summary>
        /// Compares the next token's Text exactly, so "SELECT" does not match "select". It returns
        /// false and leaves position untouched when the text differs or when Peek finds no token.
        /// </summary>
        protected bool Expect(string query, string keyword, ref int position)
        {
            var seekedToken = Peek(query, Direction.Forward, position);

            if (seekedToken != null && seekedToken.Value.Text == keyword)
            {
                // Peek never moves the offset, so the matched token is read again here to advance
                // position past it.
                Read(query, Direction.Forward, ref position);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Follows the same match rule as Expect, but a missing keyword is an error. When no token
        /// is left, the found keyword in the message is null.
        /// </summary>
        protected void ExpectOrThrow(string query, string keyword, ref int position)
        {
            var seekedToken = Peek(query, Direction.Forward, position);

            if (seekedToken != null && seekedToken.Value.Text == keyword)
            {
                Read(query, Direction.Forward, ref position);
            }
            else
            {
                throw ThrowExpected(keyword, seekedToken?.Text);
            }
        }
        /// <summary>
        /// Kept only as a shorthand for Read with Direction.Forward.
        /// </summary>
        [Obsolete]
        protected ParseToken<TokenType>? ReadForward(string query, ref int position)
        {
            return Read(query, Direction.Forward, ref position);
        }
        [Obsolete]
        protected ParseToken<TokenType>? PeekForward(string query, int position)
        {
            return Peek(query, Direction.Forward, position);
        }
        /// <summary>
        /// Like every Throw helper below, this builds and returns a plain Exception without
        /// throwing it.
        /// </summary>
        protected Exception ThrowBadToken(ParseToken<TokenType> token)
        {
            return new Exception($"Unexpected token '{token}'.");
        }
        protected Exception ThrowExpected(string expressionType)
        {
            return new Exception($"Was expecting {expressionType} but couldn't parse it.");
        }
        protected Exception ThrowExpected(TokenType expected, TokenType found)
        {
            return new Exception($"Was expecting {expected} but found {found} instead.");
        }
        protected Exception ThrowExpected(string expectedKeyword, string foundKeyword)
        {
            return new Exception($"Was expecting keyword '{expectedKeyword}' but found keyword '{foundKeyword}' instead.");
        }
        protected Exception ThrowNoToken()
        {
            return new Exception($"No tokens found.");
        }
        protected Exception ThrowContextNeeded()
        {
            return new Exception($"Can't parse without context.");
        }
        protected Exception ThrowBadCharacter(char expected, char found)
        {
            return new Exception($"Was expecting '{expected}' but found '{found}' instead.");
        }
        protected Exception ThrowEndOfString()
        {
            return new Exception($"Unexpected start or end of string.");
        }
        /// <summary>
        /// No tokenizer state survives between calls. Each call starts from the integer offset
        /// alone, so callers must carry position forward themselves.
        /// </summary>
        public ParseToken<TokenType>? Read(string query, Direction direction, ref int position)
        {
            var reader = new TwoWayStringReader(query, position);
            var tokenizer = new Tokenizer(reader);

            var result = tokenizer.Read(direction);
            // The reader's offset after the token is what lets consecutive calls walk through the
            // query, or walk backward when direction is reversed.
            position = reader.Position;
            return result;
        }
        public ParseToken<TokenType>? Peek(string query, Direction direction, int position)
        {
            // Because int is passed by value into this local, Read's ref update changes only the
            // copy, and the caller's position stays where it was.
            var tmp_position = position;

            return Read(query, direction, ref tmp_position);
        }

        /// <summary>
        /// Extends the base context with the query text and an optional ContextType; a null
        /// ContextType is allowed by the nullable type.
        /// </summary>
        public class Context : ExpressionParserBase<TokenType, Context>.Context
        {
            public string Query;
            public ContextType? ContextType;
        }
        /// <summary>
        /// Identifiers and keywords get separate kinds, and literals are split into integer, float,
        /// binary, string and ODBC forms.
        /// </summary>
        public enum TokenType
        {
            None,
            Identifier, Keyword,
            IntegerLiteral, FloatLiteral,
            BinaryLiteral, StringLiteral, OdbcLiteral,
        }
    }
}
