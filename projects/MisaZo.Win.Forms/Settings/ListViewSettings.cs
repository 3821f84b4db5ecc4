/*
 * Per-column list view layout keyed by string. Width and Ordering are nullable, and Columns itself
 * starts null.
 */
using System.Collections.Generic;

namespace MisaZo.Win.Forms.Settings
{
    public class ListViewSettings
    {
        public Dictionary<string, Column> Columns { get; set; }

        public class Column
        {
            public int? Width { get; set; }
            public int? Ordering { get; set; }
        }
    }
}
