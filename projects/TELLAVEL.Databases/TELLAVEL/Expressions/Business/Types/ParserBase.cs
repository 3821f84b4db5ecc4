using System;
using MisaZo.Enums;
using MisaZo.Types;

namespace TELLAVEL.Expressions.Business.Types
{
    /// <summary> A parser over a tokenizer: <see cref="Parse(string)"/> reads one <typeparamref name="TResult"/> from the whole text. </summary>
    public abstract class ParserBase<TTokenType, TContext, TResult>
        where TTokenType : struct
        where TContext : ParserBase<TTokenType, TContext, TResult>.Context, new()
    {
        /// <summary>
        /// Subclasses add their parse state here; Parse(string) makes a fresh one for each call.
        /// </summary>
        public class Context
        {
            public TokenizerBase<TTokenType> Tokenizer;
        }

        public TResult Parse(string text)
        {
            var context = new TContext { Tokenizer = CreateTokenizer(new TwoWayStringReader(text)) };
            var result = Parse(context);
            // Any token left after the result is an error, so trailing text is never ignored.
            var rest = context.Tokenizer.Peek(Direction.Forward);
            if (rest != null)
                throw context.Tokenizer.CreateInvalidTokenException(rest);
            return result;
        }

        /// <summary> Reads one result at the context's position (a parser that only works on its own terms has none). </summary>
        protected virtual TResult Parse(TContext context) => throw new NotSupportedException(GetType().Name + " reads no result from a context.");

        protected abstract TokenizerBase<TTokenType> CreateTokenizer(TwoWayStringReader reader);
    }

    /// <summary>
    /// Reads tokens from a <see cref="TwoWayStringReader"/>, forwards or backwards (backwards: the token that ends before the position).
    /// </summary>
    public abstract class TokenizerBase<TTokenType> where TTokenType : struct
    {
        private readonly TwoWayStringReader _tr;

        protected TokenizerBase(TwoWayStringReader tr)
        {
            _tr = tr;
        }

        /// <summary> Moves the reader over blanks and comments. </summary>
        protected abstract void SkipBlanks(TwoWayStringReader reader);

        /// <summary> The token at the reader's position, the reader left after it; null at the end of the text. </summary>
        protected abstract ParseToken<TTokenType>? ReadToken(TwoWayStringReader reader);

        /// <summary>
        /// Backward reading tokenizes again from the start of the text, so each call costs time in
        /// proportion to the position.
        /// </summary>
        public ParseToken<TTokenType>? Read(Direction direction)
        {
            if (direction != Direction.Backward)
            {
                SkipBlanks(_tr);
                return ReadToken(_tr);
            }

            var end = _tr.Position;
            int lastStart = end;
            ParseToken<TTokenType>? last = null;
            _tr.Position = 0;
            while (true)
            {
                SkipBlanks(_tr);
                var start = _tr.Position;
                // Stops at the blanks just before the position, so the last whole token before
                // them is the one returned.
                if (start >= end)
                    break;
                var token = ReadToken(_tr);
                // A token that runs past the position is not returned; the one before it is.
                if (token == null || _tr.Position > end)
                    break;
                (last, lastStart) = (token, start);
            }
            // Leaves the reader at the start of the returned token, so repeated backward reads
            // step back one token at a time; with no token, the position is unchanged and the
            // result is null.
            _tr.Position = lastStart;
            return last;
        }

        /// <summary>
        /// The position is restored even when Read throws, as it does on an unterminated string.
        /// </summary>
        public ParseToken<TTokenType>? Peek(Direction direction)
        {
            var position = _tr.Position;
            try
            {
                return Read(direction);
            }
            finally
            {
                _tr.Position = position;
            }
        }

        /// <summary> Reads the token, which must be <paramref name="expected"/> (text compared case-insensitively). </summary>
        public void Expect(Direction direction, ParseToken<TTokenType> expected)
        {
            var token = Read(direction);
            // The type must match exactly; only the text is compared ignoring case.
            if (token == null || !token.Value.Type.Equals(expected.Type) || !string.Equals(token.Value.Text, expected.Text, StringComparison.InvariantCultureIgnoreCase))
                throw CreateInvalidTokenException(expected, token);
        }

        /// <summary>
        /// A snapshot is only the reader position; rolling back to it undoes every read since, for
        /// backtracking.
        /// </summary>
        public int SnapshotCreate() => _tr.Position;

        public void SnapshotRollback(int snapshot) => _tr.Position = snapshot;

        public Exception CreateInvalidTokenException(ParseToken<TTokenType>? token) =>
            CreateParserException(token == null ? "Unexpected end of text." : "Unexpected token '" + token.Value.Text + "'.");

        public Exception CreateInvalidTokenException(ParseToken<TTokenType> expected, ParseToken<TTokenType>? found) =>
            CreateParserException("Expected " + expected.Text + " but found " + (found == null ? "the end of text" : "'" + found.Value.Text + "'") + ".");

        /// <summary>
        /// The position is the reader's current one, which after a failed read is past the
        /// offending token, not at its start.
        /// </summary>
        public Exception CreateParserException(string message) => new ParserException(message, _tr.Position);
    }

    /// <summary> A syntax error, with the position in the text where it was found. </summary>
    public class ParserException : Exception
    {
        public ParserException(string message, int position) : base(message + " (position " + position + ")")
        {
            Position = position;
        }

        public int Position { get; }
    }
}
