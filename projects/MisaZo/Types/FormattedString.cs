/*
 * Holds a format string and one source of arguments: a single object, positional values, a
 * name-to-value dictionary or a resolver function. It renders into a StringBuilder, a TextWriter
 * or a string. Every constructor sets at most one source, AppendTo checks them in that order, and
 * when none is set it emits the raw format text. Positional values use standard composite
 * formatting; the other sources go through the AppendFormatEx and WriteFormatEx helpers.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using MisaZo.Helpers;

namespace MisaZo.Types
{
    public struct FormattedString
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _format;
        private readonly object _object;
        private readonly object[] _values;
        private readonly Dictionary<string, object> _dictionary;
        private readonly System.Func<string, object> _resolveField;

        /// <summary>
        /// A plain string converts with no arguments, so its text is emitted exactly as written,
        /// braces included.
        /// </summary>
        public static implicit operator FormattedString(string format) => new FormattedString(format, (Dictionary<string, object>)null);
        public static implicit operator string(FormattedString formattedString) => formattedString.ToString();

        public FormattedString(string format, params object[] values)
        {
            _format = format;
            // One value, with a format matching _rgxNameField (a brace followed by a non-digit),
            // is kept as a single object. "{Name}" with one value takes this path, while "{0}"
            // with one value stays positional.
            if (values.Length == 1 && _rgxNameField.IsMatch(format)) // Uses object property names as placeholders
            {
                _object = values[0];
                _values = null;
                _dictionary = null;
                _resolveField = null;
            }
            else // Uses ordered placeholders
            {
                _object = null;
                // With zero values the array is empty rather than null, so composite formatting
                // still runs, and a placeholder such as "{0}" throws FormatException.
                _values = values;
                _dictionary = null;
                _resolveField = null;
            }
        }

        public FormattedString(string format, Dictionary<string, object> values = null)
        {
            _format = format;
            _object = null;
            _values = null;
            _dictionary = values;
            _resolveField = null;
        }


        public FormattedString(string format, System.Func<string, object> resolveField)
        {
            _format = format;
            _object = null;
            _values = null;
            _dictionary = null;
            _resolveField = resolveField;
        }

        private FormattedString(string format, FormattedString source)
        {
            _format = format;
            _object = source._object;
            _values = source._values;
            _dictionary = source._dictionary;
            _resolveField = source._resolveField;
        }

        public readonly string Format { get => _format; }

        public FormattedString Clone(string format)
        {
            // Keeps the argument source and replaces only the format text.
            return new FormattedString(format, this);
        }

        public void AppendTo(StringBuilder sb)
        {
            if (_object != null)
            {
                sb.AppendFormatEx(Format, _object);
            }
            else if (_values != null)
            {
                sb.AppendFormat(Format, _values);
            }
            else if (_dictionary != null)
            {
                sb.AppendFormatEx(Format, _dictionary);
            }
            else if (_resolveField != null)
            {
                sb.AppendFormatEx(Format, _resolveField);
            }
            else sb.Append(Format);
        }

        public void AppendTo(System.IO.TextWriter tw)
        {
            if (_object != null)
            {
                tw.WriteFormatEx(Format, _object);
            }
            else if (_values != null)
            {
                tw.Write(Format, _values);
            }
            else if (_dictionary != null)
            {
                tw.WriteFormatEx(Format, _dictionary);
            }
            else if (_resolveField != null)
            {
                tw.WriteFormatEx(Format, _resolveField);
            }
            else tw.Write(Format);
        }

        /// <summary>
        /// default(FormattedString) has every field null, so it renders as an empty string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            AppendTo(sb);
            return sb.ToString();
        }


        private static readonly Regex _rgxNameField = new Regex(RegexHelper.Text("{") + @"\D");

    }
}
