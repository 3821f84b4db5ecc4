/*
 * Writes rows of string values as delimited text, one line per row, and writes the header the same
 * way as any other row.
 */
using System;
using System.ComponentModel;
using System.IO;
using MisaZo.Interfaces;


namespace MisaZo.Types
{
    public class CsvWriter : ICsvWriter
    {
        public CsvWriter()
        {
            Delimiter = ",";
        }

        [DefaultValue(",")]
        public string Delimiter { get; set; }

        public void WriteHeader(TextWriter writer, string[] columnNames)
        {
            WriteRow(writer, columnNames);
        }

        public void WriteRow(TextWriter writer, string[] values)
        {
            writer.WriteDelimited(values, Delimiter, c =>
            {
                // A value containing the delimiter, "\n" or a double quote is wrapped in double
                // quotes with inner quotes doubled, so a"b becomes "a""b". A null value writes
                // nothing.
                if (c != null && (c.Contains(Delimiter) || c.Contains("\n") || c.Contains("\"")))
                {
                    writer.Write("\"");
                    writer.Write(c.Replace("\"", "\"\""));
                    writer.Write("\"");
                }
                else writer.Write(c);
            });
            writer.WriteLine();
        }
    }
}
