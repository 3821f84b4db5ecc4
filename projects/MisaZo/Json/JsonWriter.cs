using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MisaZo.Extensions;
using MisaZo.Helpers;
using MisaZo.Types;

namespace MisaZo.Json
{
    /// <summary>
    /// A JSON emitter
    /// </summary>
    public class JsonWriter : IJsonWriter
    {
        #region Constructors
        /// <summary>
        /// Create a new JSON output
        /// </summary>
        /// <param name="tw"></param>
        public JsonWriter(TextWriter tw)
        {
            _tw = tw;
            // With no args the text is written verbatim rather than used as a format string, so
            // braces in names or values are not read as placeholders.
            _write = (format, args) =>
            {
                if (args != null && args.Length > 0)
                    _tw.Write(format, args);
                else
                    _tw.Write(format);
            };
        }
        #endregion

        #region Object properties
        // Current state
        private JsonState _currentState = JsonState.None;
        /// <summary>
        /// Get the current state
        /// </summary>
        public JsonState CurrentState
        {
            get { return _currentState; }
        }

        // State stack
        private readonly Stack<JsonState> _stack = new Stack<JsonState>();

        // Flags
        private bool _first = true;
        private bool _firstDone;

        /// <summary>
        /// The default quote type for strings.
        /// Defaults to Double quotes (")
        /// </summary>
        public JsonStringQuoteType DefaultQuoteType { get; set; } = JsonStringQuoteType.Double;

        // List of external literals
        private readonly List<string> _externalStrings = new List<string>();
        /// <summary>
        /// The external string literals that are used by this JsonWriter
        /// </summary>
        public IEnumerable<string> ExternalStrings { get { return _externalStrings; } }

        /// <summary>
        /// If set to true, objects like dates will be written as strings, instead of keywords for the 
        /// JavaScript interpreter.
        /// </summary>
        [DefaultValue(false)]
        public bool StrictJson { get; set; }

        /// <summary>
        /// Format to use when writing DateTime objects
        /// </summary>
        public DateTimeJsonFormat DateTimeFormat { get; set; }

        /// <summary>
        /// Name of the variable to use for setting string values from external sources  (i.e.: __JE[0])
        /// </summary>
        public string ExternalStringsVariable { get; set; } = "__JE";

        /// <summary>
        /// Name of the TimeSpan variable for the JSON translator backend. Defaults to TimeSpan.
        /// </summary>
        [global::System.ComponentModel.DefaultValue("TimeSpan")]
        public string TimeSpanIdentifier { get; set; } = "TimeSpan";

        #endregion

        #region Writers
        /// <summary>
        /// Write the given format with the given arguments
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public void Write(string format, params object[] args)
        {
            // Raw output, with no state check and no comma.
            _write(format, args);
        }
        #endregion

        #region Objects
        /// <summary>
        /// Start a new JSON object
        /// </summary>
        public void StartObject()
        {
            // Value_Begin must run before PushState. It checks the position and writes the comma
            // for the outer container.
            Value_Begin();
            PushState(JsonState.Object);
            _write("{");
        }
        /// <summary>
        /// Asynchroniously start a new JSON object
        /// </summary>
        /// <returns></returns>
        public async Task StartObjectAsync()
        {
            Value_Begin();
            PushState(JsonState.Object);
            // Only the brace is written asynchronously; any comma from Value_Begin has already
            // been written synchronously.
            await _tw.WriteAsync("{");
        }
        /// <summary>
        /// End the current JSON object
        /// </summary>
        public void EndObject()
        {
            // Closing in any other state throws, including right after a property name with no
            // value.
            VerifyState(JsonState.Object);
            PopState();
            _write("}");
        }
        #endregion

        #region Arrays
        /// <summary>
        /// Start a new JSON array
        /// </summary>
        public void StartArray()
        {
            Value_Begin();
            PushState(JsonState.Array);
            _write("[");
        }
        /// <summary>
        /// Start a new JSON array asynchroniously
        /// </summary>
        /// <returns></returns>
        public async Task StartArrayAsync()
        {
            Value_Begin();
            PushState(JsonState.Array);
            await _tw.WriteAsync("[");
        }
        /// <summary>
        /// End the current JSON array
        /// </summary>
        public void EndArray()
        {
            VerifyState(JsonState.Array);
            PopState();
            _write("]");
        }
        #endregion

        #region Properties
        /// <summary>
        /// Needs at least one character, so an empty name is always quoted. Names starting with a
        /// digit still match.
        /// </summary>
        static readonly Regex _rgxPropertyValid = new Regex(@"^[a-zA-Z_$0-9]+$");
        static readonly string[] _builtinKeywords = new string[] { "if", "else", "while", "do", "if", "class", "function", "this" };
        /// <summary>
        /// List of builtin keywords for JavaScript.
        /// </summary>
        public static string[] BuiltinKeywords { get { return _builtinKeywords; } }
        
        /// <summary>
        /// Write a property name
        /// </summary>
        /// <param name="name"></param>
        public virtual void PropertyName(string name)
        {
            PropertyName(name, StrictJson);
        }

        /// <summary>
        /// Write a property name
        /// </summary>
        /// <param name="name"></param>
        /// <param name="forceEscape"></param>
        public virtual void PropertyName(string name, bool forceEscape)
        {
            VerifyState(JsonState.Object);
            CheckStart();
            // CheckStart runs before PushState because the comma belongs to the enclosing object's
            // member list.
            PushState(JsonState.ObjectValue);
            // In non-strict mode "a1" is written bare and "my-key" quoted. StrictJson quotes every
            // name through PropertyName(string).
            if (_rgxPropertyValid.IsMatch(name) && !forceEscape)
            {
                _write(name);
            }
            else
            {
                _write(JsonHelper.EscapeString(name, DefaultQuoteType));
            }
            _write(":");
        }
        #endregion

        delegate void WriteDelegate(string format, params object[] args);
        readonly TextWriter _tw;
        readonly WriteDelegate _write;

        #region Values
        /// <summary>
        /// Write out a value based on its object type
        /// </summary>
        /// <param name="value"></param>
        public void Value(object value)
        {
            // Unsigned integers widen to ulong and signed ones to long. Null is tested first, and
            // unlisted types throw ArgumentException.
            if (value == null) Null();
            else if (value is byte b) Value((ulong)b);
            else if (value is ushort u) Value((ulong)u);
            else if (value is uint ui) Value((ulong)ui);
            else if (value is ulong ul) Value(ul);
            else if (value is sbyte sb) Value((long)sb);
            else if (value is short s) Value((long)s);
            else if (value is int i) Value((long)i);
            else if (value is long l) Value(l);
            else if (value is decimal d) Value(d);
            else if (value is float f) Value(f);
            else if (value is double db) Value(db);
            else if (value is DateTime dt) Value(dt);
            else if (value is TimeSpan ts) Value(ts);
            else if (value is Date dd) Value(dd);
            else if (value is string st) Value(st);
            else if (value is char ch) Value(ch);
            else if (value is bool bo) Value(bo);
            else if (value is Enum en) Value(en);
            else if (value is Guid g) Value(g);
            else throw new ArgumentException("Failed to get JSON for value " + value.ToString());
        }

        /// <summary>
        /// Output a null value
        /// </summary>
        public void Null()
        {
            Value_Begin();
            _write("null");
            Value_End();
        }

        /// <summary>
        /// Output a long value
        /// </summary>
        /// <param name="value"></param>
        public void Value(long value)
        {
            Value_Begin();
            _write(value.ToString());
            Value_End();
        }
        /// <summary>
        /// Output a ulong value
        /// </summary>
        /// <param name="value"></param>
        public void Value(ulong value)
        {
            Value_Begin();
            _write(value.ToString());
            Value_End();
        }

        /// <summary>
        /// Output the value of a char, with the given quote type.
        /// The default is Double (").
        /// </summary>
        /// <param name="value"></param>
        /// <param name="quoteType"></param>
        public void Value(char value, JsonStringQuoteType? quoteType = null)
        {
            Value_Begin();
            _write(JsonHelper.EscapeString(value.ToString(), quoteType ?? DefaultQuoteType));
            Value_End();
        }

        /// <summary>
        /// Output a string value
        /// </summary>
        /// <param name="value"></param>
        /// <param name="external">
        /// If true, the string will be output as an external string to avoid 
        /// encoding problems
        /// </param>
        /// <param name="quoteType">
        /// The quotes to use when wrapping the string.
        /// If null, the DefaultQuoteType property will be used
        /// </param>
        public void Value(string value, bool external = false, JsonStringQuoteType? quoteType = null)
        {
            if (value == null) Null();
            else
            {
                Value_Begin();
                if (external)
                {
                    // Every call appends, even for a repeated string, and refers to its index: the
                    // third external string is written as __JE[2]. The output is a script
                    // expression, so ExternalStrings must be supplied in this order.
                    _externalStrings.Add(value);
                    _write(ExternalStringsVariable);
                    _write("[");
                    _write((_externalStrings.Count - 1).ToString());
                    _write("]");
                }
                else
                {
                    _write(JsonHelper.EscapeString(value, quoteType ?? DefaultQuoteType));
                }
                Value_End();
            }
        }

        /// <summary>
        /// Output a string stream value
        /// </summary>
        /// <param name="value"></param>
        /// <param name="quoteType">
        /// The quotes to use when wrapping the string.
        /// If null, the DefaultQuoteType property will be used
        /// </param>
        public void Value(StringStream value, JsonStringQuoteType? quoteType = null)
        {
            if (value == null) Null();
            else
            {
                var qtt = quoteType ?? DefaultQuoteType;
                Value_Begin();
                // The quotes go straight to _tw and only the content passes through
                // JsonStringWriter, so the quotes themselves are not escaped.
                _tw.Write(qtt.GetCharacter());
                // Disposing the wrapper leaves _tw open, because TextWriter's base Dispose does
                // nothing.
                using (var jsw = new JsonStringWriter(_tw, qtt))
                {
                    value.WriteTo(jsw);
                    _tw.Write(qtt.GetCharacter());
                    Value_End();
                }
            }
        }

        /// <summary>
        /// Output a boolean value
        /// </summary>
        /// <param name="value"></param>
        public void Value(bool value)
        {
            Value_Begin();
            // Lowercasing "True" and "False" gives the JSON literals.
            _write(value.ToString().ToLower());
            Value_End();
        }

        /// <summary>
        /// Output a DateTime value
        /// </summary>
        /// <param name="value"></param>
        public void Value(DateTime value)
        {
            // Month - 1 matches zero-based months, and JsonReader adds the 1 back. Fields are
            // written as stored, with no time-zone conversion. Under StrictJson the same text
            // becomes a quoted string, which JsonReader returns as a String token.
            string tpl = string.Format("new Date({0}, {1}, {2}, {3}, {4}, {5}, {6})", value.Year, value.Month - 1, value.Day, value.Hour, value.Minute, value.Second, value.Millisecond);

            // If using strict JSON, this needs to be a string
            if (StrictJson) Value(tpl);
            else
            {
                Value_Begin();
                _write(tpl);
                Value_End();
            }
        }

        /// <summary>
        /// Output a Date value
        /// </summary>
        /// <param name="value"></param>
        public void Value(Date value)
        {
            string tpl = string.Format("new Date({0}, {1}, {2})", value.Year, value.Month - 1, value.Day);

            // If using strict JSON, this needs to be a string
            if (StrictJson) Value(tpl);
            else
            {
                Value_Begin();
                _write(tpl);
                Value_End();
            }
        }

        /// <summary>
        /// Output a TimeSpan value
        /// </summary>
        /// <param name="value"></param>
        public void Value(TimeSpan value)
        {
            // Days come from Math.Floor(TotalDays) and the rest from the components, so 1.5 days
            // is written as (1, 12, 0, 0, 0). JsonReader parses it back only if its
            // TimeSpanIdentifier matches.
            string tpl = string.Format("new {0}({1}, {2}, {3}, {4}, {5})", TimeSpanIdentifier, Math.Floor(value.TotalDays), value.Hours, value.Minutes, value.Seconds, value.Milliseconds);

            // If using strict JSON, this needs to be a string
            if (StrictJson) Value(tpl);
            else
            {
                Value_Begin();
                _write(tpl);
                Value_End();
            }
        }

        /// <summary>
        /// Output a decimal value
        /// </summary>
        /// <param name="value"></param>
        public void Value(decimal value)
        {
            Value_Begin();
            // The invariant culture keeps '.' as the decimal separator whatever the thread culture
            // is.
            _write(value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            Value_End();
        }

        /// <summary>
        /// Output a double value
        /// </summary>
        /// <param name="value"></param>
        public void Value(double value)
        {
            Value_Begin();
            _write(value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            Value_End();
        }

        /// <summary>
        /// Output a float value
        /// </summary>
        /// <param name="value"></param>
        public void Value(float value)
        {
            Value_Begin();
            _write(value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            Value_End();
        }

        /// <summary>
        /// Output a Guid value
        /// </summary>
        /// <param name="guid"></param>
        public void Value(Guid guid)
        {
            // The Guid is written as a quoted string in its default hyphenated form.
            Value(guid.ToString());
        }

        /// <summary>
        /// Output the value of an enum
        /// </summary>
        /// <param name="value"></param>
        public void Value(Enum value)
        {
            if (value == null) Null();
            else Value((long)EnumHelper.ToValue<int>(value));
        }
        #endregion

        #region Interfaces
        /// <summary>
        /// Output an enumerable
        /// </summary>
        [Obsolete("Use the Array extension method instead.", true)]
        public void Value(global::System.Collections.IEnumerable enumerable)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Output a dictionary
        /// </summary>
        /// <param name="dictionary"></param>
        [Obsolete("Use the Dictionary extension method instead.", true)]
        public void Value(System.Collections.IDictionary dictionary)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Output a serializable interface
        /// </summary>
        [Obsolete("Use the IJsonSerializable.Serialize method instead.", true)]
        public void Value(IJsonSerializable serializable)
        {
        }
        #endregion

        #region Helpers
        /// <summary>
        /// A pending ObjectValue is popped first, so the nested container takes its place and
        /// ObjectValue never lies below another state. For {"a":[1]} the stack goes [Object],
        /// [Object, ObjectValue], [Object, Array], then [Object].
        /// </summary>
        private void PushState(JsonState s)
        {
            if (_currentState == JsonState.ObjectValue)
                _stack.Pop();

            _currentState = s;
            _stack.Push(s);
            // This reset keeps a comma off the new container's first item.
            _first = true;
            _firstDone = false;
        }
        private void PopState()
        {
            // Callers verify the state first, so the stack is not empty. Clearing _first gives the
            // next sibling a comma.
            _stack.Pop();
            _first = false;
            _firstDone = false;

            if (_stack.Count == 0)
                _currentState = JsonState.None;
            else
                _currentState = _stack.Peek();
        }
        private void VerifyState(params JsonState[] states)
        {
            foreach (var state in states)
                if (state == _currentState)
                    return;

            var sb = new System.Text.StringBuilder("Expected states ");
            foreach (var state in states)
            {
                sb.Append(state.ToString());
                sb.Append(", ");
            }
            sb.Append("but encountered ");
            sb.Append(_currentState);

            throw new InvalidOperationException(sb.ToString());
        }

        private void VerifyStateValue()
        {
            // A value may appear at top level, after a property name, or in an array, but never
            // directly in an object.
            VerifyState(JsonState.None, JsonState.ObjectValue, JsonState.Array);
        }
        private void CheckStart()
        {
            // Commas go only between items of an Array or Object, and a value after a property
            // name never gets one.
            if (_currentState == JsonState.Array || _currentState == JsonState.Object)
            {
                // _firstDone stays set until Value_End or a state change, so a second CheckStart
                // for the same item writes no second comma.
                if (!_first && !_firstDone) _write(",");
                _first = false;
                _firstDone = true;
            }
        }
        private void Value_Begin()
        {
            VerifyStateValue();
            CheckStart();
        }
        private void Value_End()
        {
            // Popping ObjectValue lets the next PropertyName see Object again.
            if (_currentState == JsonState.ObjectValue)
            {
                PopState();
            }
            _firstDone = false;
        }

        #endregion
    }
}
