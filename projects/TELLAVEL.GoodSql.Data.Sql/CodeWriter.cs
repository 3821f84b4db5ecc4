/*
 * Produces T-SQL text through the inherited Append, Write, Output and Indent helpers: CREATE
 * TABLE, procedure calls, dynamic EXEC, PRINT, drops, WHILE loops and cursor loops. Cursor builds
 * on Declare and While, so its output follows the order DECLARE, OPEN, FETCH, loop body with
 * FETCH, then CLOSE and DEALLOCATE.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TELLAVEL.Databases.Objects;
using System.Data.OleDb;
using System.Data;
using MisaZo.Enums;
using MisaZo.Types.Expression;
using TELLAVEL.Databases.Objects.Expression;

namespace TELLAVEL.GoodSql.Data.Sql
{
	public class CodeWriter: TELLAVEL.Databases.Service.CodeWriter, TELLAVEL.GoodSql.Data.Interfaces.ICodeWriter
	{
		public CodeWriter(StringBuilder sb): base(sb)
		{
		}

		public CodeWriter(TELLAVEL.Databases.Service.IWriter nestedWriter)
			: base(nestedWriter)
		{
		}

		public void CreateTable(string name, TELLAVEL.Databases.Objects.Table table)
		{
			Append("CREATE TABLE {name}",
				new Dictionary<string, object>() { { "name", name } });

			// The column body comes from the shared table writer between the header and the
			// closing semicolon.
			_tableWriter.Body(table, new TableWriteOptions());

			Write(";");
		}

		public void Execute(StoredProc storedProc, IEnumerable<AliasedItem> parameters)
		{
			Append("EXEC {name}",
				new Dictionary<string, object>() { { "name", Sql.SchemaQualifiedName(storedProc, true) } });

			Indent(() =>
			{
				var first = true;
				foreach (var i in parameters)
				{
					// Puts a comma before every parameter except the first; with no parameters the
					// result is just "EXEC name;".
					if (first) first = false;
					else Write(",");

					// Adds "@" only when it is missing, so the alias "Id" becomes "@Id" and "@Id"
					// stays as it is.
					Append("{name} = ",
						new Dictionary<string, object>() { { "name", i.Alias.StartsWith("@") ? i.Alias : "@" + i.Alias } });

					// A parameter with no value is passed as DEFAULT, which lets the procedure use
					// its own default.
					if (i.Item == null) Write("DEFAULT");
					else Output(i.Item);
				}
			});

			Write(";");
		}

		/// <param name="sql">Parameters not supported</param>
		public void ExecuteDynamic(IExpression<string> sql)
		{
			Append("EXEC(");
			Output(sql);
			Write(");");

		}

		public void Print(IExpression<string> text)
		{
			Append("PRINT ");
			Output(text);
			Write(";");
		}

		public void Drop(TELLAVEL.Databases.Objects.Table table)
		{
			Append(new SqlServerEditor().GetTableDropScript(table));
		}

		public void Drop(ProgObjectBase progObject)
		{
			Append(new SqlServerEditor().GetProgObjectDropScript(progObject));
		}

		/// <summary>
		/// Explicit interface member that forwards to the inherited Set.
		/// </summary>
		void TELLAVEL.GoodSql.Data.Interfaces.ICodeWriter.Set(string variable, MisaZo.Types.Expression.IExpression<object> expression)
		{
			Set(variable, expression);
		}

		public void While(IExpression<bool> condition, Action iterationBlock)
		{
			Append("WHILE ");
			Output(condition);
			Append("BEGIN");
			Indent(iterationBlock);
			Append("END");
		}

		public void Cursor(AssignQuery query, Action iterationBlock)
		{
			// The FROM item must be a table expression; its name gives the cursor name, so table
			// Orders gives OrdersCursor.
			var table = query.From.Item.CastTo<TELLAVEL.Databases.Objects.Expression.Table>().Name;
			var cursorName = table.Name + "Cursor";
			var dict = new Dictionary<string, object>() { { "cursorName", cursorName } };

			Append("DECLARE {cursorName} CURSOR FOR", dict);
			Indent(() =>
			{
				Output(new Query
				{
					From = query.From,
					JoinedTables = query.JoinedTables,
					Distinct = query.Distinct,
					SelectList = query.AssignList.Select(c => new AliasedItem(c.Item)).ToList(),
					Top = query.Top,
					Where = query.Where
				}, false);
			});
			// Declares one variable per assignment, typed from the table column with the same
			// name; the item must be a column, and First throws if no column matches.
			Declare(from a in query.AssignList
					select new TELLAVEL.Databases.Objects.Variable(a.Variable.Name,
						(from c in table.Columns where c.Name == a.Item.CastTo<TELLAVEL.Databases.Objects.Expression.Column>().Name select c).First().TypeWithLength));

			Append("OPEN {cursorName};", dict);
			// Fetches once before the loop so that @@FETCH_STATUS is set when WHILE first tests
			// it.
			Cursor_Fetch(query, dict);

			// SQL Server sets @@FETCH_STATUS to 0 after a successful fetch, so the loop ends after
			// the last row.
			While(new Equals(new TELLAVEL.Databases.Objects.Expression.Variable("@@FETCH_STATUS"), new Literal<object>(0)), () =>
			{
				iterationBlock();

				// Fetches the next row at the end of each iteration so that the condition is
				// tested again.
				Cursor_Fetch(query, dict);
			});

			// Closes and frees the cursor after the loop.
			Append("CLOSE {cursorName};" + "\r\nDEALLOCATE {cursorName};", dict);
		}

		/// <summary> Writes any expression (the base class renders them). </summary>
		protected internal new void Output<TResult>(IExpression<TResult> expression) => base.Output(expression);
	}
}
