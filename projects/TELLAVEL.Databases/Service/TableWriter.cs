/*
 * Writes the parenthesized body of CREATE TABLE: one line per column, then inline primary and
 * unique keys, foreign keys and checks as the options choose, indented one level and
 * comma-separated. Each key or constraint written inline is removed from the table as it is
 * written, by Key and Take. Body therefore changes the table it is given, and must run before the
 * caller writes the remaining indexes and constraints separately.
 */
namespace TELLAVEL.Databases.Service
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using TELLAVEL.Databases.Objects;
	using TELLAVEL.GoodSql.Objects;
	using MisaZo.Enums;
	using Common = TELLAVEL.GoodSql.Data.Sql.Sql;

	/// <summary>
	/// Writes the body of a table definition: columns, then the keys and constraints that the options put inline.
	/// What it writes inline it takes out of the table, so that the caller writes the rest as separate statements.
	/// </summary>
	public class TableWriter : WriterBase
	{
		public TableWriter(StringBuilder sb) : base(sb)
		{
		}

		public TableWriter(IWriter nestedWriter) : base(nestedWriter)
		{
		}

		/// <summary>
		/// Indexes and Constraints are copied with ToList because Key and Take remove items from
		/// them during the loops. Columns come first, so inline defaults are already taken out
		/// before the constraint loop.
		/// </summary>
		public void Body(Table table, TableWriteOptions options)
		{
			var items = new List<string>();
			foreach (Column column in table.Columns)
				items.Add(Column(table, column, options));

			foreach (Index index in table.Indexes.ToList())
			{
				if (index.Style == IndexStyle.PrimaryKey && options.InlinePrimaryKey)
					items.Add(Key(table, index, "PRIMARY KEY"));
				else if (index.Style == IndexStyle.Constraint && options.InlineUniqueKeys)
					items.Add(Key(table, index, "UNIQUE"));
			}

			foreach (ConstraintBase constraint in table.Constraints.ToList())
			{
				// Inactive constraints and those not checked on creation stay in the table, to be
				// written separately.
				if (!constraint.Active || !constraint.CheckedWhenCreated)
					continue;
				if (constraint is ForeignKeyConstraint foreignKey && options.ForeignKeys == TableObjectMode.Inline)
					items.Add(Take(table, foreignKey, ForeignKey(foreignKey)));
				else if (constraint is CheckConstraint check && options.Checks == TableObjectMode.Inline)
					items.Add(Take(table, check, "CHECK (" + check.Definition + ")"));
			}

			Append("(");
			Indent(() =>
			{
				// Every item but the last gets a trailing comma, e.g. three items give two commas.
				for (int i = 0; i < items.Count; i++)
					Append(items[i] + (i < items.Count - 1 ? "," : ""));
			});
			Append(")");
		}

		private static string Column(Table table, Column column, TableWriteOptions options)
		{
			// A computed column is written as name AS formula, with no type, identity, nullability
			// or default; its default constraint therefore stays in the table.
			if (!string.IsNullOrEmpty(column.Formula))
				return Sql.EscapeName(column.Name) + " AS " + column.Formula;

			var result = new StringBuilder(Sql.EscapeName(column.Name) + " " + Common.Type(column.TypeWithLength));
			// Identity goes on the column whose name matches the identity column, e.g. start 1 and
			// step 1 give IDENTITY(1, 1).
			if (table.Identity != null && table.Identity.Column?.Name == column.Name)
				result.Append(" IDENTITY(" + table.Identity.Start + ", " + table.Identity.Step + ")");
			result.Append(" " + Common.Nullable(column.Nullable));

			var defaultConstraint = table.Constraints.OfType<DefaultConstraint>().FirstOrDefault(d => d.Column?.Name == column.Name);
			if (defaultConstraint != null && options.Defaults == TableObjectMode.Inline)
				result.Append(" " + Take(table, defaultConstraint, "DEFAULT " + defaultConstraint.Definition));
			return result.ToString();
		}

		private static string Key(Table table, Index index, string kind)
		{
			table.Indexes.Remove(index);
			var clustered = index.Type == IndexType.ClusteredUnique || index.Type == IndexType.ClusteredNonUnique;
			// Columns keep their order, and a descending one gets DESC, e.g. ([A], [B] DESC).
			return Named(index.Name) + kind + (clustered ? " CLUSTERED (" : " NONCLUSTERED (")
				+ string.Join(", ", index.Columns.Select(c => Sql.EscapeName(c.Column.Name) + (c.Direction == Direction.Descending ? " DESC" : ""))) + ")";
		}

		private static string ForeignKey(ForeignKeyConstraint foreignKey)
		{
			var result = "FOREIGN KEY (" + string.Join(", ", foreignKey.ColumnPairs.Select(p => Sql.EscapeName(p.Local.Name))) + ") REFERENCES "
				+ Common.SchemaQualifiedName(foreignKey.ReferencedTable, false)
				+ " (" + string.Join(", ", foreignKey.ColumnPairs.Select(p => Sql.EscapeName(p.Referenced.Name))) + ")";
			// NoAction writes nothing. Any other action writes its enum name passed through
			// SplitByCaps, joined with spaces and upper-cased.
			string On(string change, ForeignKeyConstraint.ActionType action) =>
				action == ForeignKeyConstraint.ActionType.NoAction ? "" : " ON " + change + " " + string.Join(" ", action.ToString().SplitByCaps()).ToUpper();
			return result + On("UPDATE", foreignKey.UpdateAction) + On("DELETE", foreignKey.DeleteAction);
		}

		/// <summary>
		/// Removing the constraint from the table keeps it from being written again as a separate
		/// statement.
		/// </summary>
		private static string Take(Table table, ConstraintBase constraint, string definition)
		{
			table.Constraints.Remove(constraint);
			return Named(constraint.Name) + definition;
		}

		/// <summary>
		/// An unnamed item gets no CONSTRAINT clause, so SQL Server names it.
		/// </summary>
		private static string Named(string name) => string.IsNullOrEmpty(name) ? "" : "CONSTRAINT " + Sql.EscapeName(name) + " ";
	}
}
