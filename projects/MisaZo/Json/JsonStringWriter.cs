/*
 * TextWriter decorator that escapes each character for use inside a JSON string literal and
 * forwards the result to an inner writer. Only Write(char) is overridden; the base class's string
 * and array overloads funnel into it, so they are escaped as well. It writes no surrounding
 * quotes.
 */
using System.Text;
using System.IO;

namespace MisaZo.Json
{
    public class JsonStringWriter : TextWriter
    {
        private readonly TextWriter _textWriter;
        private readonly JsonStringQuoteType _quoteType;

        public JsonStringWriter(TextWriter textWriter, JsonStringQuoteType quoteType)
        {
            _textWriter = textWriter;
            _quoteType = quoteType;
        }


        public override Encoding Encoding
        {
            // Reports UTF-8 regardless of the inner writer's encoding.
            get { return Encoding.UTF8; }
        }


        public override void Write(char value)
        {
            switch (value)
            {
                case '\r':
                    _textWriter.Write("\\r");
                    break;
                case '\n':
                    _textWriter.Write("\\n");
                    break;
                case '\t':
                    _textWriter.Write("\\t");
                    break;
                case '\f':
                    _textWriter.Write("\\f");
                    break;
                case '\b':
                    _textWriter.Write("\\b");
                    break;
                case '\\':
                    _textWriter.Write("\\\\");
                    break;
                case '\"':
                case '\'':
                    // Only the quote character returned by _quoteType.GetCharacter() gets a
                    // backslash; the other quote is written unchanged.
                    if (value == _quoteType.GetCharacter())
                    {
                        _textWriter.Write("\\");
                    }
                    _textWriter.Write(value);
                    break;
                default:
                    if (value < ' ')
                    {
                        _textWriter.Write("\\u");
                        _textWriter.Write(((int)value).ToString("x4"));
                        break;
                    }
                    _textWriter.Write(value);
                    break;
            }
        }
    }
}
