/*
 * Writes script text for a table's indexes and constraints into the StringBuilder carried by a
 * TCContext, with the context's Options deciding which kinds are written.
 */
using System;
using System.Text;

using TELLAVEL.Databases.Objects;
using TELLAVEL.GoodSql.Objects;
using MisaZo.Types;

namespace TELLAVEL.GoodSql.Data.Sql {
	public partial class SqlServerEditor {
		private void GetTableCreateScript_Indexes(TCContext context) {
			// When Indexes is false, nothing is appended for any index.
			if (context.Options.Indexes) {
				foreach (Index index in context.Table.Indexes)
					GetTableScript_Indexes_New(context.Table, context.StringBuilder, index);
			}
		}//End of GetTableCreateScript_Indexes().
		private void GetTableCreateScript_Constraints(TCContext context) {
			// Constraints are written in the table's own order; any constraint that is not a
			// foreign key, default or check is skipped.
			foreach (ConstraintBase constraint in context.Table.Constraints) {
				if (constraint is ForeignKeyConstraint foreignKeyConstraint) {
					// Every mode other than None writes the constraint the same way here.
					if (context.Options.ForeignKeys != TableObjectMode.None)
						GetTableScript_Constraints_ForeignKey_New(context.Table, context.StringBuilder, foreignKeyConstraint);
				} else if (constraint is DefaultConstraint defaultConstraint) {
					if (context.Options.Defaults != TableObjectMode.None)
						GetTableScript_Constraints_Default_New(context.Table, context.StringBuilder, defaultConstraint);
				} else if (constraint is CheckConstraint checkConstraint) {
					if (context.Options.Checks != TableObjectMode.None)
						GetTableScript_Constraints_Check_New(context.Table, context.StringBuilder, checkConstraint);
				}
			}
		}//End of GetTableCreateScript_Constraints().
	}//End of SqlServerEditor.
}//End of namespace TA.GoodSql.Data.Sql.
