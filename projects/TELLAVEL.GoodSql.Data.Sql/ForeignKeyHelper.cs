using System.Collections.Generic;
using System.Linq;
using TELLAVEL.Databases.Objects;

namespace TELLAVEL.GoodSql.Data.Sql
{
    public static class ForeignKeyHelper
    {
        /// <summary>
        /// Names each unnamed foreign key of the table (and, with <paramref name="includeIncoming"/>, each unnamed one that references it)
        /// FK_{table}_{referenced table}, with _2, _3… where that name is taken, so that scripts can refer to them.
        /// </summary>
        public static void EnsureConstraintNames(Table table, bool includeIncoming = true)
        {
            var foreignKeys = table.Constraints.OfType<ForeignKeyConstraint>().Concat(includeIncoming ? table.IncomingForeignKeys : Enumerable.Empty<ForeignKeyConstraint>()).ToList();
            // Names already in use on the table or on the collected keys are reserved first. If
            // FK_Order_Customer is taken, the next unnamed key becomes FK_Order_Customer_2, then
            // FK_Order_Customer_3.
            var taken = new HashSet<string>(table.Constraints.Select(c => c.Name).Concat(foreignKeys.Select(f => f.Name)).Where(n => !string.IsNullOrEmpty(n)));
            foreach (var foreignKey in foreignKeys.Where(f => string.IsNullOrEmpty(f.Name)))
            {
                // An outgoing key may have no Table set, so the table being processed is used. A
                // missing referenced table leaves a trailing "_", e.g. "FK_Order_".
                var name = "FK_" + (foreignKey.Table ?? table).Name + "_" + foreignKey.ReferencedTable?.Name;
                var unique = name;
                for (var i = 2; taken.Contains(unique); i++)
                    unique = name + "_" + i;
                // Adding each new name to the set keeps two unnamed keys to the same table in one
                // call from getting the same name.
                taken.Add(foreignKey.Name = unique);
            }
        }
    }
}
