/*
 * Reads the user-defined programmable objects of one sys.objects type code from a SQL Server
 * database and appends one populated object per row to the caller's list. The query joins schemas,
 * SQL module definitions and CLR assembly bindings. Each row supplies the id, name, create and
 * modify times and, only when secureObject is set, the schema. When getText is set, the text comes
 * from the stored definition, or is rebuilt from the assembly columns when there is none.
 */
using System;
using System.Collections.Generic;
using TELLAVEL.Databases.Objects;
using TELLAVEL.Entities;
using TELLAVEL.GoodSql.Data.Interfaces;
using MisaZo.Types;

namespace TELLAVEL.GoodSql.Data.Sql
{
	public partial class SqlServerEditor : Base, IDatabaseEditor
	{
		/// <summary>
		/// typeCode is matched against o.type, and objects with is_ms_shipped set are skipped; rows
		/// are added to res after anything it already holds.
		/// </summary>
		protected void DescribeCallableObjects<T>(ConnectionString connectionString, Database database, string typeCode, bool secureObject, bool getText, List<T> res)
			where T : ProgObjectBase, new()
		{
			ExecuteReader(connectionString, database, $@"select o.name, s.name as schema_name, o.object_id, s.schema_id, m.definition, o.create_date, o.modify_date, ac.assembly_class, ac.assembly_method, a.name as assembly_name
from sys.objects as o
inner join sys.schemas as s on o.schema_id = s.schema_id
left join sys.sql_modules as m on m.object_id = o.object_id
left join sys.assembly_modules as ac on ac.object_id = o.object_id
left join sys.assemblies as a on a.assembly_id = ac.assembly_id
where o.type = '{typeCode}' and o.is_ms_shipped = 0",
			dr =>
			{
				while (dr.Read())
				{
					string name = (string)dr["name"],
						schemaName = (string)dr["schema_name"];
					// System is true only for names starting with "sp_".
					var t = new T()
						{
							Id = dr.G<int>("object_id").Value,
							Name = name,
							System = name.StartsWith("sp_"),
							Schema = !secureObject ? null : new Schema()
								{
									Id = dr.G<int>("schema_id").Value,
									Name = schemaName
								},
							Create = new AuditInfoPartUsername()
								{
									DT = dr.G<DateTime>("create_date").Value
								},
							Alter = new AuditInfoPartUsername()
								{
									DT = dr.G<DateTime>("modify_date").Value
								}
						};
					if (getText)
					{
						if (dr.GC<string>("definition") != null)
						{
							t.Text = Databases.Service.Sql.FixProgObjectName(dr.GC<string>("definition"), schemaName, name);
						}
						else
						{
							// No module definition means a CLR-bound object; "PC" gives PROCEDURE,
							// "TA" gives TRIGGER and any other code FUNCTION, e.g. "PC" yields
							// CREATE PROCEDURE name AS EXTERNAL NAME [assembly].[class].[method].
							t.Text =
"CREATE " + (typeCode == "PC" ? "PROCEDURE " : typeCode == "TA" ? "TRIGGER " : "FUNCTION ") + Sql.SchemaQualifiedName(t, true) + "\r\nAS\r\nEXTERNAL NAME [" + dr.GC<string>("assembly_name") + "].[" + dr.GC<string>("assembly_class") + "].[" + dr.GC<string>("assembly_method") + "]";
						}
					}
					res.Add(t);
				}
			});
		}
	}
}
