/*
 * Interfaces for parsing CSV lines into content and for writing a header and rows to a TextWriter.
 */
using System.Collections.Generic;
using System.IO;
using MisaZo.Types;

namespace MisaZo.Interfaces
{
	public interface ICsvReader
	{
		CsvContent Enumerate(IEnumerable<string> lines);
	}

	public interface ICsvWriter
	{
		void WriteHeader(TextWriter writer, string[] columnNames);
		void WriteRow(TextWriter writer, string[] values);
	}
}
