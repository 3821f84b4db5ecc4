/*
 * Reads INI text through a cursor over sections and their settings. NextSection skips forward to
 * the next bracketed header and records its name. NextSetting is then called repeatedly for that
 * section's key=value lines until it returns false. When NextSetting meets the next header, it
 * parks that line in _readedLine. ReadLine hands a parked line back first, so the following
 * NextSection finds the header without reading past it.
 */
using System.Collections.Generic;
using System.IO;
using MisaZo.Interfaces;

namespace MisaZo.Types {
    public class IniReader : IIniReader {
        readonly TextReader _reader;

        string _currentSection;
        KeyValuePair<string, string>? _currentSetting;
        string _readedLine;

        public IniReader(TextReader reader) {
            _reader = reader;
        }

        public string CurrentSection {
            get { return _currentSection; }
        }

        public KeyValuePair<string, string>? CurrentSetting {
            get { return _currentSetting; }
        }

        public bool NextSection() {
            string line;
            do {
                line = ReadLine();
            } while (line != null && !line.TrimStart().StartsWith("["));

            if (line != null) {
                // For "[General]" the brackets sit at 0 and 8, so Substring(1, 7) gives "General".
                _currentSection = line.Substring(line.IndexOf("[") + 1, line.IndexOf("]")-line.IndexOf("[")-1);
                return true;
            }

            _currentSection = null;
            return false;
        }

        public bool NextSetting() {
            string line;
            do {
                line = ReadLine();
            } while (line != null && (string.IsNullOrEmpty(line) || line.StartsWith(";") || line.StartsWith("'")));

            if (line == null || line.StartsWith("[")) {
                _currentSetting = null;
                if (line != null) {
                    _readedLine = line;
                }
                return false;
            }

            // The line is split at the first '=' only, so "Path=a=b" gives the key "Path" and the
            // value "a=b".
            var idx = line.IndexOf("=");
            _currentSetting = new KeyValuePair<string, string>(line.Substring(0, idx), line.Substring(idx + 1));
            return true;
        }

        string ReadLine() {
            string line;
            if (_readedLine != null) {
                line = _readedLine;
                _readedLine = null;
            }
            else {
                line = _reader.ReadLine().IfNotNull(a => a.Trim());
            }
            return line;
        }
    }
}
