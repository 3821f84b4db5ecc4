/*
 * Pull-style JSON tokenizer over a TextReader. Besides standard JSON it accepts single-quoted
 * strings, unquoted property names, and new Date(...) and new TimeSpan(...) literals. The
 * constructor reads the first token and each Read moves to the next, so TokenType, Value and Depth
 * describe the current token. ReadToken skips whitespace, commas and a leading minus, then
 * dispatches on the next character to one ReadToken_* handler. The handlers keep a stack of
 * JsonState values, so a string is read as a property name inside an object and as a value
 * elsewhere. ReadNumber, ReadIdentifier and Expect do the character-level work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MisaZo.Types;
using System.Globalization;
using System.ComponentModel;

namespace MisaZo.Json
{
    //===================================================================================================
    public class JsonReader : IJsonReader
    {
        private readonly TextReader _tr;
        /// <summary>
        /// Mirrors the top of _stack, or is None when the stack is empty; PushState and PopState
        /// are the only places that assign it.
        /// </summary>
        private JsonState _currentState;
        /// <summary>
        /// Set by the ReadToken_* handlers; Read looks at the token being left to adjust _depth
        /// before it reads the next one.
        /// </summary>
        private JsonToken _tokenType;

        //================================================ PUBLIC PROPERTIES =================================================

        [DefaultValue("TimeSpan")]
        public string TimeSpanIdentifier { get; set; } = "TimeSpan";

        /// <summary>
        ///     The value of a string-type token read by the reader.The total length of the string is limited by this property.
        /// </summary>
        public int StringSizeLimit { get; set; } = 1024 * 1024;

        //============================================== READONLY FIELDS =================================================

        private readonly Stack<JsonState> _stack = new Stack<JsonState>();

        //============================================ AUTO PROPERTY FIELDS ==============================================

        private object _value = null;
        /// <summary>
        /// True right after a state is pushed, so ReadToken_Comma can reject a comma that comes
        /// before any item or property value.
        /// </summary>
        private bool _first = false;
        private int _depth = 0;

        //============================================ CONSTRUCTORS ============================================

        public JsonReader(TextReader tr)
        {
            _tr = tr;
            // Reads the first token eagerly, so TokenType and Value are ready before any call to
            // Read; malformed leading input therefore throws from the constructor.
            ReadToken();
        }


        //===================================== READONLY INTERFACE PROPERTIES ====================================

        public JsonState CurrentState
        {
            get { return _currentState; }
        }

        public JsonToken TokenType
        {
            get { return _tokenType; }
        }

        public virtual object Value
        {
            get { return _value; }
        }

        public int Depth
        {
            get { return _depth; }
        }

        //============================================= VARIABLE PROPERTIES ==================================================

        public bool ThrowIfStringTooBig { get; set; }


        //=========================================== INTERFACE PUBLIC METHODS ==============================================
        public void Read()
        {
            // The depth change is applied for the token being left, not the one about to be read.
            // For {"a":1}, StartObject is reported at depth 0, the name and the 1 at depth 1, and
            // EndObject also at depth 1; depth returns to 0 only on the token after it.
            switch (_tokenType)
            {
                case JsonToken.StartObject:
                case JsonToken.StartArray:
                    _depth++;
                    break;
                case JsonToken.EndObject:
                case JsonToken.EndArray:
                    _depth--;
                    break;
                default:
                    break;
            }
            ReadToken();
        }


        //=============================================== PRIVATE METHODS ===================================================


        private void PushState(JsonState s)
        {
            _currentState = s;
            _stack.Push(s);
            _first = true;
        }


        /// <summary>
        /// Restores the enclosing state, or None at top level. It clears _first because a finished
        /// item now precedes any comma.
        /// </summary>
        private void PopState()
        {
            _stack.Pop();
            _first = false;
            if (_stack.Count == 0)
                _currentState = JsonState.None;
            else
                _currentState = _stack.Peek();
        }


        /// <summary>
        /// Throws InvalidOperationException, not JsonException, listing every allowed state; for
        /// example, a '}' inside an array gives "Expected states Object, but encountered Array".
        /// </summary>
        private void VerifyState(JsonState[] states)
        {
            for (int i = 0; i < states.Length; i++)
            {
                if (states[i] == _currentState)
                    return;
            }

            var sb = new StringBuilder("Expected states ");
            foreach (var t in states)
            {
                sb.Append(t.ToString());
                sb.Append(", ");
            }

            sb.Append("but encountered ");
            sb.Append(_currentState);
            throw new InvalidOperationException(sb.ToString());
        }


        private void VerifyStateValue()
        {
            // A value may appear at top level, after a property name, or as an array item;
            // directly inside an object without a name it throws.
            VerifyState(new[] { JsonState.None, JsonState.ObjectValue, JsonState.Array });
        }

        //============================ READ TOKEN METHODS ==========================


        private void ReadToken()
        {
            // Cleared first so that structural tokens report a null Value.
            _value = null;

            // redo keeps the loop going over whitespace, a comma or a minus, none of which is a
            // token by itself. The two flags allow at most one comma and one minus before the next
            // token within a single call.
            bool redo;
            bool minusDone = false;
            bool commaDone = false;

            do
            {
                redo = false;
                // Peeks rather than reads so the chosen handler can consume the character itself;
                // only whitespace is consumed inline.
                char c = (char)_tr.PeekChar();
                switch (c)
                {
                    case ' ':
                    case '\t':
                    case '\n':
                    case '\r':
                        redo = true;
                        _tr.Read();
                        break;
                    case '{':
                        ReadToken_CurlyOpen();
                        break;
                    case '}':
                        ReadToken_CurlyClose();
                        break;
                    case '[':
                        ReadToken_SquareOpen();
                        break;
                    case ']':
                        ReadToken_SquareClose();
                        break;
                    case ',':
                        ReadToken_Comma(ref redo, ref commaDone);
                        break;
                    case '\'':
                    case '\"':
                        // Both quote styles are accepted, and the opening character is passed on
                        // so that only a matching quote closes the string.
                        ReadToken_Quote(c);
                        break;
                    case '-':
                        ReadToken_Minus(ref redo, ref minusDone);
                        break;
                    default:
                        // Letters, digits and any other character, including an end-of-input value
                        // cast to char, go to ReadToken_Other, which throws for anything that
                        // cannot start a token.
                        ReadToken_Other(c, ref minusDone);
                        break;
                }
            } while (redo);
        }


        private void ReadToken_CurlyOpen()
        {
            // FoundValue runs before the push, so the new object counts as the value of the
            // enclosing property or array slot, and an ObjectValue state is popped back to Object.
            FoundValue();
            PushState(JsonState.Object);
            _tokenType = JsonToken.StartObject;
            _tr.Read();
        }


        private void ReadToken_CurlyClose()
        {
            // A closing brace is legal only while the innermost state is Object, which also
            // rejects '}' directly after a property name.
            VerifyState(new[] { JsonState.Object });
            PopState();
            _tokenType = JsonToken.EndObject;
            _tr.Read();
        }


        private void ReadToken_SquareOpen()
        {
            FoundValue();
            PushState(JsonState.Array);
            _tokenType = JsonToken.StartArray;
            _tr.Read();
        }


        private void ReadToken_SquareClose()
        {
            VerifyState(new[] { JsonState.Array });
            PopState();
            _tokenType = JsonToken.EndArray;
            _tr.Read();
        }


        /// <summary>
        /// flag is the caller's redo, so after the comma is consumed ReadToken loops on to the next
        /// real token.
        /// </summary>
        private void ReadToken_Comma(ref bool flag, ref bool commaDone)
        {
            if (_first)
                throw new JsonException("found comma before any items in the list.");
            if (commaDone)
                throw new JsonException("too many commas.");
            flag = true;
            commaDone = true;
            _tr.Read();
        }


        private void ReadToken_Quote(char quoteCharacter)
        {
            _tr.Read(); // open "
            
            var value = new StringBuilder();
            // Characters past StringSizeLimit are still read up to the closing quote but are no
            // longer appended, so an over-long string is cut to the limit while the reader stays
            // in step with the input.
            int sizeLimit = StringSizeLimit;

            while (true)
            {
                int n = _tr.Read();
                if (n == -1)
                    throw new JsonException("Unexpected end of input inside string.");
                var c = (char)n;
                // Only the opening quote character ends the string, so a bare double quote inside
                // a single-quoted string is plain text, and the reverse also holds.
                if (c == quoteCharacter)
                    break;

                char c2;
                // An escaped quote is accepted only when it matches the delimiter, so \' inside a
                // double-quoted string throws.
                if (c == '\\')
                {
                    n = _tr.Read();
                    if (n == -1)
                        throw new JsonException(
                            "Unexpected end of input inside string, when reading character after slash.");
                    var c3 = (char)n;
                    switch (c3)
                    {
                        case 'r':
                            c2 = '\r';
                            break;
                        case 'n':
                            c2 = '\n';
                            break;
                        case 'b':
                            c2 = '\b';
                            break;
                        case 't':
                            c2 = '\t';
                            break;
                        case 'f':
                            c2 = '\f';
                            break;
                        case '\\':
                            c2 = '\\';
                            break;
                        case '/':
                            c2 = '/';
                            break;
                        case '"':
                        case '\'':
                            if (c3 == quoteCharacter)
                                c2 = c3;
                            else
                                throw new JsonException("bad character '" + c3.ToString() + "' after '\\'.");
                            break;
                        case 'u':
                            char[] hex = new char[4];
                            int bytesRead = _tr.Read(hex, 0, 4);
                            if (bytesRead < 4)
                                throw new JsonException(
                                    "Unexpected end of input inside string, when reading Unicode literal.");
                            c2 = (char)int.Parse(new string(hex), NumberStyles.AllowHexSpecifier);
                            break;
                        default:
                            throw new JsonException("bad character '" + c3.ToString() + "' after '\\'.");
                    }
                }
                else
                {
                    c2 = c;
                }

                if (value.Length < sizeLimit)
                    value.Append(c2);
            }
            _value = value.ToString();

            // Inside an object the string is a property name, so a ':' must follow, and
            // ObjectValue is pushed to wait for its value.
            if (_currentState == JsonState.Object)
            {
                Expect(':');
                _tokenType = JsonToken.PropertyName;
                PushState(JsonState.ObjectValue);
            }
            else
            {
                _tokenType = JsonToken.String;
                FoundValue();
            }
        }


        private void ReadToken_Minus(ref bool flag, ref bool minusDone)
        {
            // The minus is consumed and only remembered here; ReadToken_Other_Digit applies the
            // sign afterwards, so "-5" yields Integer -5. A second minus before the number throws.
            if (minusDone)
                throw new JsonException("too many minus signs.");
            _tr.Read();
            flag = true;
            minusDone = true;
        }


        private void ReadToken_Other(char c, ref bool minusDone)
        {
            // A word may start with a letter, '_' or '$', the same characters ReadIdentifier
            // continues with.
            if (char.IsLetter(c) || c == '_' || c == '$')
            {
                ReadToken_Other_Letter();
            }
            else if (char.IsDigit(c))
            {
                ReadToken_Other_Digit(ref minusDone);
            }
            else
            {
                throw new JsonException("Unexpected character or end of input: '" + c.ToString() + "'");
            }
        }


        private void ReadToken_Other_Letter()
        {
            string word = ReadIdentifier();

            // Keywords are matched case-sensitively, so True is taken as an unquoted property
            // name, not a boolean.
            if (word.Equals("true") || word.Equals("false"))
            {
                ReadToken_Other_Letter_Bool(word);
            }
            else if (word.Equals("null"))
            {
                ReadToken_Other_Letter_Null();
            }
            else if (word.Equals("new"))
            {
                ReadToken_Other_Letter_New();
            }
            else
            {
                ReadToken_Other_Letter_PropertyName(word);
            }
        }


        private void ReadToken_Other_Letter_Bool(string word)
        {
            FoundValue();
            _value = bool.Parse(word);
            _tokenType = JsonToken.Boolean;
        }


        private void ReadToken_Other_Letter_Null()
        {
            FoundValue();
            _tokenType = JsonToken.Null;
            _value = null;
        }


        private void ReadToken_Other_Letter_New()
        {
            string v2 = ReadIdentifier();
            // The identifier after new selects the literal. The TimeSpan name comes from
            // TimeSpanIdentifier, which is why a case guard is used instead of a constant, while
            // Date is fixed.
            switch (v2)
            {
                case "Date":
                    ReadToken_Other_Letter_New_Date();
                    break;
                case var timeSpanIdentifier when timeSpanIdentifier == TimeSpanIdentifier:
                    ReadToken_Other_Letter_New_TimeSpan();
                    break;
                default:
                    throw new JsonException("Expected \"Date\" or \"TimeSpan\" after \"new\" but found \"" + v2 + "\"");
            }
        }


        private void ReadToken_Other_Letter_New_Date()
        {
            Expect('(');
            // The (int)(long) cast unboxes the long that ReadNumber returns; an argument with a
            // fraction or exponent is boxed as double, and unboxing it throws
            // InvalidCastException.
            var year = (int)(long)ReadNumber();
            Expect(',');
            // The month argument is zero-based, as in JavaScript's Date, so 0 becomes month 1 and
            // 11 becomes 12.
            var month = (int)(long)ReadNumber() + 1;
            Expect(',');
            var day = (int)(long)ReadNumber();
            // Three arguments closed by ')' give a Date; a ',' instead continues with hour,
            // minute, second and milliseconds and gives a UTC DateTime.
            SkipWhiteSpaces();
            var c = (char)_tr.Read();
            switch (c)
            {
                case ')':
                    VerifyStateValue();
                    _tokenType = JsonToken.Date;
                    _value = new Date(year, month, day);
                    FoundValue();
                    break;
                case ',':
                    var hour = (int)(long)ReadNumber();
                    Expect(',');
                    var minute = (int)(long)ReadNumber();
                    Expect(',');
                    var second = (int)(long)ReadNumber();
                    Expect(',');
                    var ms = (int)(long)ReadNumber();
                    Expect(')');

                    VerifyStateValue();
                    _tokenType = JsonToken.DateTime;
                    _value = new DateTime(year, month, day, hour, minute, second, ms, DateTimeKind.Utc);
                    FoundValue();
                    break;
            }
        }


        private void ReadToken_Other_Letter_New_TimeSpan()
        {
            Expect('(');
            // Exactly five arguments are required, in the order days, hours, minutes, seconds,
            // milliseconds; for example (1,2,3,4,5) is one day, 2 h, 3 min, 4 s and 5 ms.
            int d = (int)(long)ReadNumber();
            Expect(',');
            int h = (int)(long)ReadNumber();
            Expect(',');
            int m = (int)(long)ReadNumber();
            Expect(',');
            int s = (int)(long)ReadNumber();
            Expect(',');
            int ms = (int)(long)ReadNumber();
            Expect(')');

            VerifyStateValue();
            _tokenType = JsonToken.TimeSpan;
            _value = new TimeSpan(d, h, m, s, ms);
            FoundValue();
        }


        private void ReadToken_Other_Letter_PropertyName(string word)
        {
            // The ':' check runs before the state check, so a bare word inside an array fails on
            // the missing colon.
            Expect(':');
            VerifyState(new[] { JsonState.Object });
            PushState(JsonState.ObjectValue);
            _tokenType = JsonToken.PropertyName;
            _value = word;
        }


        private void ReadToken_Other_Digit(ref bool minusDone)
        {
            object raw = ReadNumber();
            if (raw is double)
            {
                double d = (double)raw;
                // Multiplying by -1 applies a minus that ReadToken_Minus consumed earlier; for
                // example, -2.5 is read as 2.5 and then negated.
                _value = (minusDone ? -1 : 1) * d;
                _tokenType = JsonToken.Float;
            }
            else if (raw is long)
            {
                long i = (long)raw;
                _value = (minusDone ? -1 : 1) * i;
                _tokenType = JsonToken.Integer;
            }
            else
            {
                throw new ArgumentException("Was expecting number to be a double or a long, but found '" +
                    (raw == null ? null : raw.ToString()) + "'.");
            }
            FoundValue();
        }


        //=========================== READ CORE METHODS ===========================
        private string ReadIdentifier()
        {
            // Leading whitespace is skipped, so "new   Date" works. The word then collects
            // letters, digits, '_' and '$' and stops at any other character, which is left unread;
            // a -1 from PeekChar ends the word.
            SkipWhiteSpaces();
            var word = new StringBuilder();

            while (true)
            {
                int n = _tr.PeekChar();
                if (n == -1)
                    break;

                char c = (char)n;
                if (char.IsLetterOrDigit(c) || (c == '_') || (c == '$'))
                {
                    word.Append(c);
                    _tr.Read();
                }
                else
                    break;
            }

            return word.ToString();
        }


        private void FoundValue()
        {
            // Throws unless a value is allowed here. After a property's value it pops ObjectValue,
            // so the next string in the object is read as a property name again.
            VerifyStateValue();

            if (_currentState == JsonState.ObjectValue)
                PopState();
            _first = false;
        }


        /// <summary>
        /// Returns a boxed long when there is neither a fraction nor an exponent, and a double
        /// otherwise. Example: for 12.5e2, i=12, the fraction adds 5*0.1 to give 12.5, and the
        /// exponent gives 12.5*10^2 = 1250.0.
        /// </summary>
        private object ReadNumber()
        {
            SkipWhiteSpaces();

            // Sign
            bool negative = false;
            if ((char)_tr.PeekChar() == '-')
            {
                negative = true;
                _tr.Read();
            }

            // Integral part
            long i = 0;
            bool hasDigits = false;
            while (char.IsDigit((char)_tr.PeekChar()))
            {
                hasDigits = true;
                // Read returns the character code, so subtracting '0' gives the digit; reading '4'
                // then '2' gives 0*10+4 = 4, then 4*10+2 = 42.
                i = i * 10 + _tr.Read() - '0';
            }

            if (!hasDigits)
                throw new JsonException("expected a digit but found '" + (char)_tr.PeekChar() + "'");

            // Negative sign
            if (negative)
                i = -i;

            // Fraction part
            object result = i;
            if ((char)_tr.PeekChar() == '.')
            {
                _tr.Read();
                var f = (double)i;
                // d weights each fractional digit: the first by 0.1, the next by 0.01, and so on,
                // added on top of the integral part.
                var d = (double)0.1;
                while (char.IsDigit((char)_tr.PeekChar()))
                {
                    f += (_tr.Read() - '0') * d;
                    d /= 10;
                }
                result = f;
            }

            // Exponent part
            char e = (char)_tr.PeekChar();
            // An exponent always produces a double, even for whole numbers: 3e2 gives 300.0 and
            // 5E-1 gives 0.5.
            if (e == 'e' || e == 'E')
            {
                _tr.Read();
                bool negativeExp = false;
                char s = (char)_tr.PeekChar();
                if (s == '+' || s == '-')
                {
                    negativeExp = s == '-';
                    _tr.Read();
                }
                int exp = 0;
                bool hasExpDigits = false;
                while (char.IsDigit((char)_tr.PeekChar()))
                {
                    hasExpDigits = true;
                    exp = exp * 10 + _tr.Read() - '0';
                }
                if (!hasExpDigits)
                    throw new JsonException("expected a digit in exponent but found '" + (char)_tr.PeekChar() + "'");
                result = Convert.ToDouble(result) * Math.Pow(10, negativeExp ? -exp : exp);
            }

            return result;
        }

        private void Expect(char p)
        {
            SkipWhiteSpaces();
            // Consumes exactly one character after whitespace and throws JsonException if it is
            // not the expected one.
            char c = (char)_tr.Read();
            if (c != p)
                throw new JsonException("expected '" + p.ToString() + "' but found '" + c.ToString() + "'");
        }


        private void SkipWhiteSpaces()
        {
            // char.IsWhiteSpace covers a wider set than the four characters that ReadToken skips
            // between tokens.
            while (char.IsWhiteSpace((char)_tr.PeekChar()))
                _tr.Read();
        }
    }
}
