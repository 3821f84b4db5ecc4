/*
 * Splits delimited text, given as a sequence of physical lines, into records of string values, and
 * can take the first line as column names. Enumerate wraps the header and a lazily produced
 * sequence of rows in a CsvContent. EnumerateLines feeds lines from the source enumerator through
 * a put-back stack. EnumerateValues parses one record and pulls more lines from that shared source
 * when a quoted cell or a configured line link carries a value onto the next line. A line read
 * only to look ahead is pushed back, so it starts the next record.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using MisaZo.Interfaces;

namespace MisaZo.Types
{
    public class CsvReader : ICsvReader
    {
        [DefaultValue(true)]
        public bool HeaderRow { get; set; } = true;
        [DefaultValue(true)]
        public bool LazyReadColumns { get; set; } = true;
        [DefaultValue(",")]
        public string Delimiter { get; set; } = ",";
        [DefaultValue('"')]
        public char QuoteCharacter { get; set; } = '"';
        [DefaultValue(false)]
        public bool QuoteRequired { get; set; }
        /// <summary>
        /// Prefix pairs that let a record continue on the next line. If the current line starts
        /// with Item1 and the next line starts with neither Item2 nor a double quote followed by
        /// Item2, the two lines are joined into one value.
        /// </summary>
        public IList<Tuple<String, string>> NewLineLinks { get; set; } = new List<Tuple<string, string>>();

        public virtual CsvContent Enumerate(IEnumerable<string> lines)
        {
            if (HeaderRow)
            {
                // Any failure here becomes the same ArgumentException, with no inner exception:
                // First on an empty sequence, or a CsvException from the header. Errors in data
                // rows surface later, while the rows are enumerated.
                try
                {
                    // lines is enumerated here and again by Skip(1) below, so it must yield the
                    // same lines each time it is enumerated.
                    string hl = lines.First();
                    var columnNames = EnumerateValues(hl, () => null, l => { }).ToArray(); // Don't allow reading the header across multiple lines.

                    var res = new CsvContent(columnNames, EnumerateLines(lines.Skip(1)));
                    return res;
                }
                catch
                {
                    throw new ArgumentException("Header row is missing!");
                }
            }
            else
            {
                var res = new CsvContent(null, EnumerateLines(lines));
                return res;
            }
        }

        protected IEnumerable<IEnumerable<string>> EnumerateLines(IEnumerable<string> lines)
        {
            IEnumerator<string> lineEnumerator = lines.GetEnumerator();
            Stack<string> lineStack = new Stack<string>();

            string line;

            while ((line = Enumerate_GetNextLine(lineEnumerator, lineStack)) != null)
            {
                // Each row's values must be enumerated fully, and only once, before the next row
                // is requested. Parsing a lazy row consumes lines from the shared enumerator and
                // stack and pushes lines back onto the stack.
                IEnumerable<string> ev = EnumerateValues(line, () => Enumerate_GetNextLine(lineEnumerator, lineStack), l => lineStack.Push(l));
                // With LazyReadColumns off, or with any NewLineLinks configured, the row is parsed
                // into a list at once. Its line consumption is then finished before the next row
                // is read.
                if (!LazyReadColumns || NewLineLinks.Count > 0) ev = ev.ToList();
                yield return ev;
            }
        }

        /// <summary>
        /// Put-back lines come first, then the next source line, and null at the end. A null
        /// element in the source therefore also ends reading.
        /// </summary>
        private string Enumerate_GetNextLine(IEnumerator<string> lineEnumerator, Stack<string> lineStack)
        {
            if (lineStack.Count > 0) return lineStack.Pop();
            if (lineEnumerator.MoveNext()) return lineEnumerator.Current;
            return null;
        }

        protected virtual IEnumerable<string> EnumerateValues(string line, Func<string> getNextLine, Action<string> putLineBack)
        {
            char quoteCharacter = QuoteCharacter;
            bool quoteRequired = QuoteRequired;
            string delimiter = Delimiter;

            /*

            Pattern matching:

                Value is unquoted: The value must not contain a quote.

                Value is quoted: The value may contain delimiters or quotes
                  Quote encoded: If the value contains a quote, it must be doubled.

            */


            // Initialize parser

            int pos = 0;

            bool? quoted = null;
            StringBuilder sbValue = new StringBuilder();


            // The loop runs one more round at pos == line.Length, so a trailing delimiter yields a
            // final empty value: "a," gives "a" and "", and an empty line gives one empty value.
            // While a value continues on a new line, quoted stays set and keeps the loop going.
            while (pos <= line.Length || quoted.HasValue)
            {
                // Check quotes
                if (!quoted.HasValue)
                {
                    if (pos < line.Length && line[pos] == quoteCharacter)
                    {
                        quoted = true;
                        pos++;
                    }
                    else
                    {
                        if (quoteRequired) throw new Exceptions.CsvException("Quote required but found '" + (pos < line.Length ? line[pos].ToString() : "<end of string>") + "'.");
                        quoted = false;
                    }
                }

                
                // Parse cell value
                if (quoted.Value)
                {
                    // A doubled quote appends one quote character, and a single quote ends the
                    // value with pos on it. If the line runs out first, pos stops at line.Length
                    // and the increment below makes it line.Length + 1, which marks an unclosed
                    // cell.
                    for (; pos < line.Length; pos++)
                    {
                        if (line[pos] == quoteCharacter)
                        {
                            if (pos + 1 < line.Length && line[pos + 1] == quoteCharacter)
                            {
                                pos++;
                                sbValue.Append(quoteCharacter);
                                continue;
                            }
                            break;
                        }
                        sbValue.Append(line[pos]);
                    }
                    pos++; // Skip quote character
                }
                else
                {
                    for (; pos < line.Length; pos++)
                    {
                        if (line.SubstringEquals(pos, delimiter, StringComparison.CurrentCulture)) break;
                        sbValue.Append(line[pos]);
                    }
                }


                // Prepare the next iteration
                bool newLineInCell = false;
                if (pos >= line.Length)
                {
                    string nextLine = getNextLine();
                    if (nextLine != null)
                    {
                        // Only an unclosed quoted cell makes pos exceed line.Length. AppendLine
                        // keeps a newline in the value, and parsing resumes at the start of the
                        // next line, still in quoted mode.
                        if (quoted.Value && pos > line.Length)
                        {
                            // We are in a quoted cell but not finished, so set up the next row
                            sbValue.AppendLine();
                            newLineInCell = true;
                            line = nextLine;
                            pos = 0;
                        }
                        else
                        {
                            // Otherwise new lines are only allowed if a new line link is configured

                            foreach (var newLineLink in NewLineLinks)
                            {
                                if (line.StartsWith(newLineLink.Item1))
                                {
                                    if (nextLine.StartsWith(newLineLink.Item2) || nextLine.StartsWith("\"" + newLineLink.Item2)) break;
                                    sbValue.AppendLine();
                                    newLineInCell = true;
                                    line = nextLine;
                                    pos = 0;
                                    break;
                                }
                            }
                        }

                        if (!newLineInCell) putLineBack(nextLine);
                    }
                }
                if (!newLineInCell)
                {
                    // Skips the delimiter found by the scan. For "a,b" the first value stops at
                    // pos 1 and moves to 2; the second runs to 3 and moves to 4, which ends the
                    // loop.
                    pos += delimiter.Length;
                    yield return sbValue.ToString();
                    sbValue.Clear();
                    quoted = null;
                }
            }
        }
    }
}
