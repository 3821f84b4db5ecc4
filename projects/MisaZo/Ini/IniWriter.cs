using System;
using System.IO;
using MisaZo.Ini;

namespace MisaZo.Ini
{
    /// <summary>
    /// Basic implementation of IIniWriter
    /// </summary>
    public class IniWriter : IIniWriter
    {
        readonly TextWriter _writer;

        /// <summary>
        /// Create a new IIniWriter given a TextWriter
        /// </summary>
        /// <param name="writer"></param>
        public IniWriter(TextWriter writer)
        {
            _writer = writer;
        }

        #region Sections
        /// <summary>
        /// Start a new section, with inline writing of the name
        /// </summary>
        /// <param name="writeName"></param>
        public void Section(Action<TextWriter> writeName)
        {
            // The result is "[name]" plus a line break. IniReader discards anything after ']' on
            // that line.
            _writer.Write("[");
            writeName(_writer);
            _writer.Write("]");

            _writer.WriteLine();
        }

        /// <summary>
        /// Start a new section, with the name already given
        /// </summary>
        /// <param name="name"></param>
        public void Section(string name)
        {
            Section(writer => writer.Write(name));
        }
        #endregion

        #region Settings
        /// <summary>
        /// Write a new setting, with inline writing of the value
        /// </summary>
        /// <param name="name"></param>
        /// <param name="writeValue"></param>
        public void Setting(string name, Action<TextWriter> writeValue)
        {
            // Writes "name=value" and a line break. For IniReader to read the pair back intact,
            // the name must not contain '=' and the value must not contain '\n'.
            _writer.Write("{0}=", name);
            writeValue(_writer);
            _writer.WriteLine();
        }

        /// <summary>
        /// Write a new setting, with the value already given
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void Setting(string name, string value)
        {
            Setting(name, writer => writer.Write(value));
        }
        #endregion

        /// <summary>
        /// Write a new comment
        /// </summary>
        /// <param name="comment"></param>
        public void Comment(string comment)
        {
            // The text is written exactly as given, with no ';' and no line break added. IniReader
            // only treats text starting with ';' as a comment.
            _writer.Write(comment);
        }
    }
}
