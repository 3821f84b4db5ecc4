using System.Collections.Generic;
using System.Linq;
using TELLAVEL.Databases.Objects;

namespace TELLAVEL.GoodSql.Data.Helpers
{
    public static class IndexHelper
    {
        /// <summary>
        /// Names each unnamed index of the table, as ForeignKeyHelper.EnsureConstraintNames does for foreign keys: PK_{table} for the primary key,
        /// UQ_{table}_{columns} for a unique constraint, IX_{table}_{columns} for the others, with _2, _3… where that name is taken.
        /// </summary>
        public static void EnsureIndexNames(Table table)
        {
            // Constraint names count as taken too, so a generated index name never matches any
            // existing index or constraint name of the table.
            var taken = new HashSet<string>(table.Indexes.Select(i => i.Name).Concat(table.Constraints.Select(c => c.Name)).Where(n => !string.IsNullOrEmpty(n)));
            foreach (var index in table.Indexes.Where(i => string.IsNullOrEmpty(i.Name)))
            {
                // A column reference with no column adds an empty part, e.g. "IX_T_A__C".
                var columns = string.Join("_", index.Columns.Select(c => c.Column?.Name));
                var name = index.Style == IndexStyle.PrimaryKey ? "PK_" + table.Name : (index.Style == IndexStyle.Constraint ? "UQ_" : "IX_") + table.Name + "_" + columns;
                var unique = name;
                // E.g. with IX_Orders_Id taken, the next tries are IX_Orders_Id_2, then
                // IX_Orders_Id_3.
                for (var i = 2; taken.Contains(unique); i++)
                    unique = name + "_" + i;
                // The new name is added at once, so two unnamed indexes on the same columns get
                // different names.
                taken.Add(index.Name = unique);
            }
        }
    }
}
