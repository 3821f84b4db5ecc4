/*
 * Holds CSV data as column names and rows, both set once by the constructor.
 */
using System.Collections.Generic;

namespace MisaZo.Types
{
    public class CsvContent
    {
        public string[] ColumnNames 
        {
            get;
            private set;
        }
        public IEnumerable<IEnumerable<string>> Rows 
        {
            get;
            private set;
        }

        public CsvContent(string[] columnNames, IEnumerable<IEnumerable<string>> rows)
        {
            ColumnNames = columnNames;
            // Rows keeps the sequence as passed in; nothing here enumerates it.
            Rows = rows;
        }
    }
}
