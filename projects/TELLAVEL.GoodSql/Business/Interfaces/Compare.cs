using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TELLAVEL.Databases.Objects;
using TELLAVEL.GoodSql.Business.Interfaces;
using TELLAVEL.GoodSql.Data.Interfaces;
using TELLAVEL.GoodSql.Objects;
using TELLAVEL.GoodSql.Business.Types;

namespace TELLAVEL.GoodSql.Business.Interfaces
{
	/// <summary> Writes the script that makes the right side of a comparison like the left. </summary>
	public interface ICompareScripter
	{
		/// <summary> The script for the checked objects; <paramref name="all"/> are every object found different. </summary>
		string Script(ComparedObject[] all, ComparedObject[] checkedObjects);
	}
}

namespace TELLAVEL.GoodSql.Business.Types
{
	/// <summary> An object of a comparison: its left and right versions (one may be missing), their CREATE scripts, and the script that makes the right like the left. </summary>
	public class ComparedObject
	{
		public ObjectBase Left { get; set; }

		public ObjectBase Right { get; set; }

		public string LeftCreateScript { get; set; }

		public string RightCreateScript { get; set; }

		public string SaveScript { get; set; }
	}

	/// <summary> Reads one side of a comparison: its schemas, tables, views, procedures, functions and triggers, with their definitions. </summary>
	public class CompareLoader
	{
		public IEnumerable<ObjectBase> GetObjects(IDatabaseEditor editor, Objects.Compare compare, Objects.Compare.Side side)
		{
			// The side must be a DatabaseSide; any other side fails the cast.
			var connectionString = ((Objects.Compare.DatabaseSide)side).ConnectionString;
			var database = new Database(connectionString.Database);
			var schemas = editor.GetSchemas(connectionString, database).Where(s => !IsSystemSchema(s.Name)).ToList();
			// Each listed table is fetched again with GetTable, and its Columns, Indexes and
			// Constraints are used below.
			var tables = editor.GetTables(connectionString, database).Where(t => !IsSystemSchema(t.Schema?.Name)).Select(t => editor.GetTable(connectionString, database, t)).ToList();
			var progObjects = editor.GetViews(connectionString, database, true).Cast<ProgObjectBase>()
				.Concat(editor.GetStoredProcs(connectionString, database, true))
				.Concat(editor.GetFunctionsScalar(connectionString, database, true))
				.Concat(editor.GetFunctionsTable(connectionString, database, true))
				.Concat(editor.GetTriggers(connectionString, database, null, true))
				.Where(p => !IsSystemSchema(p.Schema?.Name)).ToList();
			// the two sides are matched by name: ids are the server's own
			foreach (var table in tables)
				foreach (var part in table.Columns.Cast<ObjectBase>().Concat(table.Indexes).Concat(table.Constraints))
					part.Id = 0;
			var all = schemas.Cast<ObjectBase>().Concat(tables).Concat(progObjects).ToList();
			foreach (var o in all)
			{
				o.Id = 0;
				if (o is SecureObjectBase secured && secured.Schema != null)
					secured.Schema.Id = 0;
			}
			return all;
		}

		/// <summary>
		/// A null name is not a system schema.
		/// </summary>
		private static bool IsSystemSchema(string name) => name == "sys" || name == "INFORMATION_SCHEMA" || name == "guest" || (name != null && name.StartsWith("db_"));
	}

	/// <summary> One script for the checked objects, in an order that runs: drops (programmable objects, then tables, then schemas), new schemas, tables created or changed, then programmable objects. </summary>
	public class CompareScripter : ICompareScripter
	{
		private readonly IDatabaseEditor _editor;

		public CompareScripter(IDatabaseEditor editor)
		{
			_editor = editor;
		}

		public string Script(ComparedObject[] all, ComparedObject[] checkedObjects)
		{
			// Objects only on the right are dropped. Programmable objects rank 0, tables 1 and
			// schemas 2. Created or changed objects rank schemas 3, tables 4 and programmable
			// objects 5. OrderBy is stable, so equal ranks keep the checked order.
			int Order(ComparedObject o)
			{
				var obj = o.Left ?? o.Right;
				var kind = obj is Schema ? 0 : obj is Table ? 1 : 2;
				return o.Left == null ? 2 - kind : 3 + kind;
			}
			var sb = new StringBuilder();
			// Objects with no SaveScript are left out. Each script ends with GO so that it runs as
			// its own batch.
			foreach (var o in checkedObjects.Where(o => !string.IsNullOrEmpty(o.SaveScript)).OrderBy(Order))
				sb.AppendLine(o.SaveScript.Trim()).AppendLine("GO");
			return sb.ToString();
		}
	}
}
