/*
 * Splits INI text into tokens one at a time with a state machine. Each Read peeks characters and
 * passes each one to the handler for the current state. It stops when a handler sets done, then
 * publishes the state and text it gathered. Handlers share the buffer and three ref flags: the
 * next state, whether the peeked character is consumed, and whether the token is complete. A
 * handler that clears read makes the next Read start on that same character.
 */
using System.IO;
using System.Text;
using MisaZo.Ini;

namespace MisaZo.Ini
{
    /// <summary>
    /// A basic implementation of the IIniReader interface
    /// </summary>
    public class IniReader : IIniReader
    {
        private readonly TextReader _reader;
        private string _value;
        private IniState _currentState;

        /// <summary>
        /// Create a new instance of IniReader
        /// </summary>
        /// <param name="reader"></param>
        public IniReader(TextReader reader)
        {
            _reader = reader;
            Read();
        }

        /// <summary>
        /// Get the current value.
        /// This depends on the current state. 
        /// See IniState for more information
        /// </summary>
        public string Value
        {
            get { return _value; }
        }

        /// <summary>
        /// Get the current state of the reader
        /// </summary>
        public IniState CurrentState
        {
            get { return _currentState; }
        }

        /// <summary>
        /// Read the next item from the reader
        /// </summary>
        public void Read()
        {
            // Every Read starts in None. The previous token's state reaches callers only through
            // the fields set at the end.
            IniState CurrentState = IniState.None;
            int i;
            StringBuilder sbValue = new StringBuilder();

            while ((i = _reader.Peek()) != -1)
            {
                char c = (char)i;
                bool read = true, done = false;

                switch (c)
                {
                    //ignore carriage returns
                    case '\r': break;

                    default:
                        switch (CurrentState)
                        {
                            case IniState.None: Read_None(ref CurrentState, sbValue, ref read, ref done, c); break;
                            case IniState.Comment: Read_Comment(ref CurrentState, sbValue, ref read, ref done, c); break;
                            case IniState.SectionName: Read_SectionName(ref CurrentState, sbValue, ref read, ref done, c); break;
                            case IniState.SettingName: Read_SettingName(ref CurrentState, sbValue, ref read, ref done, c); break;
                            case IniState.SettingValue: Read_SettingValue(ref CurrentState, sbValue, ref read, ref done, c); break;
                        }
                        break;
                }

                if (read)
                    _reader.Read();

                if (done)
                {
                    break;
                }
            }

            _currentState = CurrentState;
            _value = sbValue.ToString();

            // Only trailing spaces and tabs are trimmed, so "a = b" gives the name "a" and the
            // value " b". Comment text is kept whole, newlines included.
            if (_currentState == IniState.SectionName || _currentState == IniState.SettingName || _currentState == IniState.SettingValue)
            {
                _value = _value.TrimEnd(' ', '\t');
            }
        }

        /// <summary>
        /// Runs when a non-whitespace character ends the None state. Any buffered whitespace or
        /// comment lines are returned first as one Comment token, and the character is left unread
        /// for the next Read. Because of this, blank lines also come back as Comment tokens.
        /// </summary>
        private bool Read_CheckWhitespace(StringBuilder sbValue, ref IniState state, ref bool read, ref bool done)
        {
            if (sbValue.Length > 0)
            {
                read = false;
                state = IniState.Comment;
                done = true;
                return true;
            }
            else
                return false;
        }

        private void Read_None(ref IniState state, StringBuilder sbValue, ref bool read, ref bool done, char c)
        {
            switch (c)
            {
                //Start of a comment
                case ';':
                    // The ';' stays in the text, so a comment token's value is its raw lines,
                    // leading whitespace included.
                    state = IniState.Comment;
                    sbValue.Append(c);
                    break;

                //Buffer whitespace at the front in case we find a comment
                case '\t':
                case '\n':
                case ' ':
                    sbValue.Append(c);
                    break;

                //Start of a section name
                case '[':
                    if (!Read_CheckWhitespace(sbValue, ref state, ref read, ref done))
                    {
                        state = IniState.SectionName;
                    }
                    break;

                //Start of a setting value
                case '=':
                    // Reached when a Read starts on the '=' left unread after a setting name. The
                    // '=' is consumed here and not added to the value.
                    state = IniState.SettingValue;
                    break;

                default:
                    if (!Read_CheckWhitespace(sbValue, ref state, ref read, ref done))
                    {
                        //Start of a setting name
                        state = IniState.SettingName;
                        sbValue.Append(c);
                    }
                    break;
            }
        }

        private void Read_Comment(ref IniState state, StringBuilder sbValue, ref bool read, ref bool done, char c)
        {
            switch (c)
            {
                // A newline returns to None without finishing the token. Following comment lines
                // and blank lines keep adding to the same Comment value until other content
                // appears.
                case '\n':
                    state = IniState.None;
                    sbValue.Append(c);
                    break;
                default:
                    sbValue.Append(c);
                    break;
            }
        }

        private void Read_SectionName(ref IniState state, StringBuilder sbValue, ref bool read, ref bool done, char c)
        {
            switch (c)
            {
                case ']':
                    int r;
                    // Consumes the ']' and the rest of the line through the newline. Read is then
                    // cleared so the outer loop does not consume one more character.
                    while ((r = _reader.Read()) != -1 && r != 10) { }
                    read = false;
                    done = true;
                    break;
                default:
                    sbValue.Append(c);
                    break;
            }
        }

        private void Read_SettingName(ref IniState state, StringBuilder sbValue, ref bool read, ref bool done, char c)
        {
            switch (c)
            {
                case '=':
                    // The '=' is left unread, so the next Read begins in None and switches to
                    // SettingValue there.
                    read = false;
                    done = true;
                    break;
                default:
                    sbValue.Append(c);
                    break;
            }
        }

        private void Read_SettingValue(ref IniState state, StringBuilder sbValue, ref bool read, ref bool done, char c)
        {
            switch (c)
            {
                case '\n':
                    // The newline is consumed because read stays true. A value that runs to the
                    // end of input is returned without one.
                    done = true;
                    break;
                default:
                    sbValue.Append(c);
                    break;
            }
        }
    }
}
