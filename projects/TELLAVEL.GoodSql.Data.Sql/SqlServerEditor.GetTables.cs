using System;
using System.Collections.Generic;
using System.Linq;

using TELLAVEL.GoodSql.Data.Interfaces;
using TELLAVEL.Databases.Objects;
using TELLAVEL.GoodSql.Objects;
using MisaZo.Types;

namespace TELLAVEL.GoodSql.Data.Sql {
	public partial class SqlServerEditor: Base, IDatabaseEditor, IBase {
		/// <summary>
		/// Reads every table of the database; passing null as the id filter means no table is left
		/// out.
		/// </summary>
		public IEnumerable<Table> GetTables(ConnectionString connectionString, Database database, bool getContents = false) {
			return DoGetTables(connectionString, database, getContents, null);
		}//End of GetTables().
		public Table GetTable(ConnectionString connectionString, Database database, Table table) {
			Table output = new Table(table);

			// The schema name is compared ignoring case. The result then holds only the columns,
			// read as a view's columns are.
			if (string.Equals(table.Schema?.Name, "sys", StringComparison.CurrentCultureIgnoreCase)) {//Handling the special case of a table actually being a view.
				output.Columns.AddRange(GetProgObjectColumns(connectionString, database,
					new View { Name = table.Name, Schema = table.Schema }));
				return output;
			}//End of special case where viewColumns.

			// A stale id is reset to 0 on the table passed in, so the lookup below finds the table
			// again by its name and schema.
			if (table.Id != 0) {//Checking if the table still exists.
				ExecuteReader(connectionString, database,
					"SELECT object_id FROM " + ServerDatabasePrefix(database) + "sys.objects WHERE object_id = " + table.Id,
					(dr) => {
						if (!dr.Read())
							table.Id = 0;
					});
			}

			EnsureObjectIdAndSchema(connectionString, database, table, "U");
			// Null when no table was found; otherwise the full contents of that one id.
			return table.Id == 0 ?
				null :
				DoGetTables(connectionString, database, true, new[] { table.Id }).First();
		}//End of GetTable().
	}//End of SqlServerEditor class.
}//End of namespace TA.GoodSql.Data.Sql.
