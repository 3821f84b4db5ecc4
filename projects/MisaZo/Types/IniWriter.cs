/*
 * Writes INI text to a TextWriter. Section emits a blank line and then the bracketed name, and
 * Setting emits one name=value line. The delegate overloads let callers write a name or value
 * straight into the writer.
 */
using System;
using System.IO;
using MisaZo.Interfaces;

namespace MisaZo.Types {
    public class IniWriter : IIniWriter {
        readonly TextWriter _writer;

        public IniWriter(TextWriter writer) {
            _writer = writer;
        }

        public void Section(Action<TextWriter> writeName) {
            _writer.WriteLine();
            _writer.Write("[");
            writeName(_writer);
            _writer.Write("]");
            _writer.WriteLine();
        }

        public void Section(string name) {
            Section(writer=>writer.Write(name));
        }

        public void Setting(string name, Action<TextWriter> writeValue) {
            // The name is passed as a format argument, so Setting("Mode", "fast") writes
            // "Mode=fast".
            _writer.Write("{0}=", name);
            writeValue(_writer);
            _writer.WriteLine();
        }

        public void Setting(string name, string value) {
            Setting(name, writer=>writer.Write(value));
        }
    }
}
