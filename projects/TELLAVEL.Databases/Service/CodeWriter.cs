/*
 * Renders an abstract SQL expression and statement model as T-SQL text through the writer
 * inherited from WriterBase. The public statement methods (TryCatch, TransactedTryCatch, Select,
 * Set, Insert, Update, Delete, Declare, If) write keywords and lay out clauses inside nested
 * Indent blocks. Every subexpression is handed to a private Output overload for its node kind.
 * Binary and multi-operand nodes share helpers that use OutputEnclosed to decide on parentheses by
 * comparing precedence. Some methods change the objects passed in: Insert and the IN overload
 * restore what they change, while Declare(string, Table), Delete and the ToDelimitedString
 * overload leave a new name or alias on the caller's object.
 */
namespace TELLAVEL.Databases.Service
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Net;
	using System.Reflection;
	using System.Text;
	using System.Text.RegularExpressions;
	using TELLAVEL.Databases.DTOs;
	using TELLAVEL.Databases.Interfaces;
	using TELLAVEL.Databases.Objects;
	using Expression = MisaZo.Types.Expression;
	using Expressions = TELLAVEL.Databases.Objects.Expression;
	using Common = TELLAVEL.GoodSql.Data.Sql.Sql;

	public partial class CodeWriter : WriterBase, ICodeWriter
	{
		/// <summary>
		/// Names of the three locals that TransactedTryCatch declares in its CATCH block. The
		/// RAISERROR string there spells them out literally with an @ prefix, so renaming a
		/// constant also means editing that string.
		/// </summary>
		private const string _errorMessageVariableName = "__errorMessage";
		private const string _errorSeverityVariableName = "__errorSeverity";
		private const string _errorStateVariableName = "__errorState";
		/// <summary>
		/// Built around this writer, so Declare(string, Table) can have it write the column body
		/// right after the TABLE keyword.
		/// </summary>
		protected readonly TableWriter _tableWriter;
		private Dictionary<System.Type, IDictionary> _delegatesByResultTypeAndExpressionType = new Dictionary<System.Type, IDictionary>();

		/// <summary>
		/// Both constructors create the TableWriter the same way; they differ only in the target
		/// passed to WriterBase.
		/// </summary>
		public CodeWriter(StringBuilder sb) : base(sb)
		{
			_tableWriter = new TableWriter(this);
		}

		public CodeWriter(IWriter nestedWriter) : base(nestedWriter)
		{
			_tableWriter = new TableWriter(this);
		}

		#region Helper Class

		/// <summary>
		/// Maps each JoinType to its T-SQL keyword for OutputFrom. A JoinType with no entry here
		/// makes the indexer lookup throw KeyNotFoundException.
		/// </summary>
		private static readonly Dictionary<JoinType, string> _joinsByType = new Dictionary<JoinType, string>
		{
			{JoinType.Inner, "INNER JOIN"},
			{JoinType.LeftOuter, "LEFT JOIN"},
			{JoinType.RightOuter, "RIGHT JOIN"},
			{JoinType.FullOuter, "FULL OUTER JOIN"},
			{JoinType.CrossApply, "CROSS APPLY"},
			{JoinType.OuterApply, "OUTER APPLY"},
			{JoinType.CrossJoin, "CROSS JOIN"},
		};

		private class ResultTypeCache
		{
			public MethodInfo[] AllGenericMethods;
			public Dictionary<System.Type, MethodInfo> MethodsByExpressionType = new Dictionary<System.Type, MethodInfo>();
		}

		private static Dictionary<System.Type, ResultTypeCache> _cacheByTresult = new Dictionary<System.Type, ResultTypeCache>();

		#endregion

		/// <summary>
		/// Writes a BEGIN TRY / END TRY / BEGIN CATCH / END CATCH frame. Each callback is invoked
		/// once, while generating, to write its statements into its indented block.
		/// </summary>
		public void TryCatch(Action tryBlock, Action catchBlock)
		{
			Append("BEGIN TRY");
			Indent(tryBlock);
			Append("END TRY" + Environment.NewLine + "BEGIN CATCH");
			Indent(catchBlock);
			Append("END CATCH");
		}

		/// <summary>
		/// Wraps tryBlock in BEGIN/COMMIT TRANSACTION inside TryCatch. The CATCH part declares
		/// three locals, fills them from the ERROR_ functions, rolls back and re-raises with
		/// RAISERROR. When ensureThrow is true, the severity is fixed at 18 instead of the caught
		/// one. Severity 18 lies in the 11–18 range that T-SQL raises as a real error without
		/// needing WITH LOG.
		/// </summary>
		public void TransactedTryCatch(Action tryBlock, bool ensureThrow = false)
		{
			TryCatch(
				() =>
				{
					// The transaction opens inside the TRY, so any error after BEGIN TRANSACTION
					// reaches the CATCH that rolls it back.
					Append("BEGIN TRANSACTION;");
					tryBlock();
					Append("COMMIT TRANSACTION;");
				},
				() =>
				{
					Declare(
						new[]
						{
							new Variable(_errorMessageVariableName, new TypeDefinition(new SystemType("NVARCHAR"), 4000, default(int?))),
							new Variable(_errorSeverityVariableName, new TypeDefinition(new SystemType("INT"))),
							new Variable(_errorStateVariableName, new TypeDefinition(new SystemType("INT"))),
						});

					// Builds ERROR_MESSAGE() + '\r\nLine: ' + CAST(ERROR_LINE() AS
					// NVARCHAR(4000)). The cast is required because T-SQL's + between an INT and
					// text converts the text to a number instead of concatenating.
					var errorMessage = new Expression.Add();
					errorMessage.Add(new Expressions.FunctionCall("ERROR_MESSAGE"));
					errorMessage.Add(new Expression.Literal<object>("\r\nLine: "));
					errorMessage.Add(
						new Expressions.Cast(
							new Expressions.FunctionCall("ERROR_LINE"),
							new TypeDefinition(new SystemType("NVARCHAR"), 4000, default(int?))));

					// Assigns all three locals in one statement. With ensureThrow it is SELECT
					// @__errorMessage = …, @__errorSeverity = 18, @__errorState = ERROR_STATE();
					// without it, the severity comes from ERROR_SEVERITY().
					Select(
						new Expressions.AssignQuery
						{
							AssignList = new List<Expressions.AssignQuery.Column>
							{
								new Expressions.AssignQuery.Column(
									new Expressions.Variable(_errorMessageVariableName),
									errorMessage),

								ensureThrow
									? new Expressions.AssignQuery.Column(
										new Expressions.Variable(_errorSeverityVariableName),
										new Expression.Literal<object>(18))
									: new Expressions.AssignQuery.Column(
										new Expressions.Variable(_errorSeverityVariableName),
										new Expressions.FunctionCall("ERROR_SEVERITY")),

								new Expressions.AssignQuery.Column(
									new Expressions.Variable(_errorStateVariableName),
									new Expressions.FunctionCall("ERROR_STATE")),
							}
						});

					// The rollback follows the capture of the error values and precedes RAISERROR,
					// so the re-raised error leaves no open transaction.
					Append(
						"\r\nROLLBACK TRANSACTION;\r\n\r\n"
						+ "RAISERROR (@__errorMessage, @__errorSeverity, @__errorState);");
				});
		}

		/// <summary>
		/// Writes the query as a top-level statement: no surrounding parentheses and CTEs allowed.
		/// It then terminates the statement with a semicolon.
		/// </summary>
		public void Select(Expressions.Query query)
		{
			Output(query, false);
			Write(";");
		}

		public void Select(Expressions.AssignQuery query)
		{
			Append("SELECT ");
			Indent(
				() =>
				{
					Indent(
						() =>
						{
							Append("");

							bool first = true;
							foreach (var column in query.AssignList)
							{
								if (first)
									first = false;
								else
									Write(", ");
								
								Output(column.Variable);
								Write(" = ");
								Output(column.Item);
							}
						});
					OutputFrom(query.From, query.JoinedTables);
					OutputWhere(query.Where);
				});
			Write(";");
		}

		public void Set(string variable, Expression.IExpression<object> expression)
		{
			Append("SET ");
			if (!variable.StartsWith("@"))
				variable = "@" + variable;
			Write(variable);
			Write(" = ");
			Output(expression);
			Write(";");
		}

		/// <summary>
		/// Checks the column count against the select list before writing. Fewer columns than
		/// select items always throws. More columns throws unless some select item is a Column
		/// named *, whose width cannot be known here. With no columns, no check runs and INSERT
		/// INTO gets no column list. For example, (a, b, c) against SELECT * passes, but against
		/// SELECT x, y it throws.
		/// </summary>
		public void Insert(
			Table table,
			IEnumerable<string> columns,
			OutputClause outputClause,
			Expressions.Query source)
		{
			string[] columnsArray = (columns ?? new string[0]).ToArray();
			if (columnsArray.Length == 0)
			{
				// insert with no columns
			}
			else
			{
				if (columnsArray.Length < source.SelectList.Count)
				{
					throw new ArgumentException("There are fewer columns than items in the select list.");
				}
				if (columnsArray.Length > source.SelectList.Count)
				{
					if (source.SelectList.Any(i => (i.Item as Expressions.Column)?.Name == "*"))
					{
						// select *, so we'll assume it accounted for all columns.
					}
					else
					{
						throw new ArgumentException("There are more columns than items in the select list.");
					}
				}
			}

			// Deferred so both branches below render the same INSERT. The source query is written
			// unparenthesized because it follows the INSERT directly.
			Action outputInsert = () => OutputInsert(table, columnsArray, outputClause, () => Output(source, false));

			IList<Expressions.QueryBase.CTE> ctes = null;
			// T-SQL needs the WITH list before INSERT, not inside the source SELECT, so CTEs are
			// hoisted and written first. Each CTE body goes through Output with parenthesize true,
			// so a CTE whose own query has CTEs throws ArgumentException.
			if ((source.CTEs?.Count ?? 0) > 0)
			{
				Append("WITH");
				Indent(
					() =>
					{
						bool first = true;
						foreach (var cte in source.CTEs)
						{
							if (first)
								first = false;
							else
								Write(",");
							
							Append(cte.Name);
							Write(" AS ");
							Output(cte.Query, parenthesize: true);
						}
					});
				ctes = source.CTEs;

				// temporarily remove them so they're not rendered a second time.
				source.CTEs = null;
				// With CTEs nulled, Output(source, false) writes only the SELECT; the original
				// list is put back right after.
				Indent(outputInsert);
				source.CTEs = ctes;
			}
			else
			{
				// no CTEs, just render.
				outputInsert();
			}
		}

		/// <summary>
		/// Null values become no rows, and each null row becomes an empty row. Only the first row's
		/// width is compared with the column list. For example, columns (a, b) with rows (1, 2) and
		/// (3, 4) give INSERT INTO t (a, b) VALUES (1, 2), (3, 4);.
		/// </summary>
		public void Insert(
			Table table,
			IEnumerable<string> columns,
			OutputClause outputClause,
			IEnumerable<IEnumerable<Expression.IExpression<object>>> values)
		{
			string[] columnsArray = (columns ?? new string[0]).ToArray();
			IEnumerable<Expression.IExpression<object>>[] valuesArray =
				(values ?? new IEnumerable<Expression.IExpression<object>>[0])
					.Select(v => v ?? new Expression.IExpression<object>[0])
					.ToArray();
			if (columnsArray.Length == 0)
			{
				// insert with no columns
			}
			else
			{
				// Three columns with a first row of two expressions throws here; with zero
				// columns, any row width passes.
				if (columnsArray.Length != (valuesArray.FirstOrDefault()?.Count() ?? 0))
				{
					throw new ArgumentException("The number of columns and values is not the same.");
				}
			}

			OutputInsert(
				table,
				columnsArray,
				outputClause,
				() =>
				{
					// No rows, or an empty first row, produce INSERT INTO t DEFAULT VALUES;.
					if (valuesArray.Length > 0 && valuesArray[0].Any())
					{
						Append("VALUES");
						Indent(
							() =>
							{
								bool firstRow = true;
								foreach (var row in values)
								{
									if (firstRow)
										firstRow = false;
									else
										Write(",");
									
									Append("(");
									bool firstColumn = true;
									foreach (Expression.IExpression<object> item in row)
									{
										if (firstColumn)
											firstColumn = false;
										else
											Write(", ");
										Output(item);
									}
									Write(")");
								}
							});
					}
					else
					{
						Append("DEFAULT VALUES");
					}
				});
		}

		/// <summary>
		/// Requires a table and at least one column. With joins, the UPDATE targets the alias and
		/// the table reappears in FROM with its joins, as in UPDATE o SET Total = … FROM Orders AS
		/// o INNER JOIN … WHERE …;. Without joins, the table item is written after UPDATE and no
		/// FROM is emitted.
		/// </summary>
		public void Update(
			Expressions.AliasedItem table,
			IEnumerable<UpdateColumn> columns,
			IEnumerable<JoinedTable> joinedTables,
			Expression.IExpression<bool> where,
			IEnumerable<Expressions.QueryBase.CTE> ctes = null)
		{
			if (table is null)
				throw new ArgumentNullException(nameof(table));
			if (columns == null)
				throw new ArgumentNullException(nameof(columns));
			if (!columns.Any())
				throw new ArgumentException(nameof(columns) + " is empty.");

			// CTEs go ahead of UPDATE, each body written as a parenthesized subquery.
			if (ctes?.Any() ?? false)
			{
				Write("WITH");
				Indent(
					() =>
					{
						bool first = true;
						foreach (var cte in ctes)
						{
							if (first)
								first = false;
							else
								Write(",");
							
							Append(cte.Name);
							Write(" AS ");
							Output(cte.Query, parenthesize: true);
						}
					});
				Append("");
			}

			Append("UPDATE ");
			// The joined form writes table.Alias unescaped and relies on it being set, since the
			// table itself is named again in the FROM below.
			if (joinedTables != null && joinedTables.Any())
				Write(table.Alias);
			else
				Output(table.Item);
			
			Indent(() =>
			{
				Append("SET");
				Indent(() =>
				{
					bool first = true;
					foreach (UpdateColumn column in columns)
					{
						if (first)
							first = false;
						else
							Write(", ");
						
						Append(column.ColumnName);
						Write(" = ");
						Output(column.Expression);
					}
				});
				if (joinedTables != null && joinedTables.Any())
				{
					OutputFrom(table, joinedTables);
				}
				OutputWhere(where);
			});
			Write(";");
		}

		/// <summary>
		/// Has two forms. An aliased or joined delete writes DELETE alias FROM table AS alias plus
		/// joins. A plain one writes DELETE FROM table. When joins exist but no alias is set, "_d_"
		/// is assigned to the caller's AliasedItem and stays there. For example, deleting from an
		/// unaliased Orders with one join gives DELETE _d_ FROM Orders AS _d_ INNER JOIN … WHERE
		/// …;.
		/// </summary>
		public void Delete(
			Expressions.AliasedItem table,
			Expression.IExpression<bool> where,
			params JoinedTable[] joinedTables)
		{
			Append("DELETE ");
			if (!string.IsNullOrEmpty(table.Alias) || joinedTables.Length != 0)
			{
				if (string.IsNullOrEmpty(table.Alias))
					table.Alias = "_d_";
				
				Append(table.Alias);
				OutputFrom(table, joinedTables);
			}
			else
			{
				Append("FROM ");
				Output(table.Item);
			}
			Indent(() => 
			{
				OutputWhere(where);
			});
			Write(";");
		}

		public void Declare(IEnumerable<Variable> variables)
		{
			Append("DECLARE");
			Indent(() =>
			{
				bool first = true;
				foreach (var v in variables)
				{
					if (first)
						first = false;
					else
						Write(",");
					
					Append("");
					Output(new Expressions.Variable(v.Name));
					Write(" ");
					Write(Common.Type(v.TypeWithLength));
				}
				Write(";");
			});
		}

		/// <summary>
		/// Declares a table variable whose columns come from the TableWriter.
		/// </summary>
		public void Declare(
			string variable,
			Table table)
		{
			Append("DECLARE ");
			Output(new Expressions.Variable(variable));
			Write(" TABLE");
			_tableWriter.Body(table, new TableWriteOptions());
			Write(";");
			// Afterwards the same Table object carries the @-prefixed variable name instead of its
			// previous name.
			table.Name = variable.StartsWith("@") ? variable : "@" + variable;
		}

		/// <summary>
		/// The THEN part is always wrapped in BEGIN/END so it can hold several statements. A null
		/// elseBlock omits the ELSE part entirely.
		/// </summary>
		public void If(
			Expression.IExpression<bool> condition,
			Action thenBlock,
			Action elseBlock)
		{
			Append("IF ");
			Output(condition);
			Append("BEGIN");
			Indent(thenBlock);
			Append("END");

			if (elseBlock != null)
			{
				Append("ELSE" + Environment.NewLine + "BEGIN");
				Indent(elseBlock);
				Append("END");
			}
		}

		#region Private Methods

		/// <summary>
		/// These one-line overloads only pick the operator text and delegate to the BinaryBase
		/// helper, which handles spacing and parentheses.
		/// </summary>
		private void Output(Expression.Equals equals)
		{
			Output(equals, "=");
		}

		private void Output(Expressions.NotEquals notEquals)
		{
			Output(notEquals, "!=");
		}

		private void Output(Expressions.Like like)
		{
			Output(like, "LIKE");
		}

		private void Output(Expressions.NotLike notLike)
		{
			Output(notLike, "NOT LIKE");
		}

		private void Output(Expression.Subtract subtract)
		{
			Output(subtract, "-");
		}

		private void Output(Expression.Divide divide)
		{
			Output(divide, "/");
		}

		private void Output(Expressions.In @in)
		{
			// fix the in (null) issue with SQL Server
			Action after = null;
			// Only a literal right side is inspected; subqueries and other expressions pass
			// through unchanged. An empty list is replaced by one holding a single null, so the
			// output is x IN (NULL), which matches no row, where T-SQL would reject IN (). The
			// original value is restored once writing is done.
			Expression.Literal<object> literal = @in.Right as Expression.Literal<object>;
			if (IsEmptyList(literal))
			{
				object saveRightLiteralValue = literal.Value;
				literal.Value = new List<object> {null};
				after = () => literal.Value = saveRightLiteralValue;
			}
			Output(@in, "IN");
			after?.Invoke();
		}

		/// <summary>
		/// Strings and byte arrays are enumerable but stand for single values, so they are never
		/// treated as lists. A null literal or null value gives false.
		/// </summary>
		private static bool IsEmptyList(Expression.Literal<object> literal)
			=> literal?.Value is IEnumerable values && !(values is string) && !(values is byte[]) && !values.Cast<object>().Any();

		/// <summary>
		/// An empty NOT IN list is written as NOT IN (SELECT NULL WHERE 1 = 0), an empty subquery
		/// that is true for every row. A literal NOT IN (NULL) would never be true.
		/// </summary>
		private void Output(Expressions.NotIn notIn)
		{
			if (IsEmptyList(notIn.Right as Expression.Literal<object>))
			{
				OutputEnclosed(notIn.Precedence, notIn.Left);
				Write(" NOT IN (SELECT NULL WHERE 1 = 0)");
				return;
			}
			Output(notIn, "NOT IN");
		}

		private void Output(Expression.Modulo modulo)
		{
			Output(modulo, "%");
		}

		private void Output(Expression.Less less)
		{
			Output(less, "<");
		}

		private void Output(Expression.LessOrEquals lessOrEquals)
		{
			Output(lessOrEquals, "<=");
		}

		private void Output(Expression.Greater greater)
		{
			Output(greater, ">");
		}

		private void Output(Expression.GreaterOrEquals greaterOrEquals)
		{
			Output(greaterOrEquals, ">=");
		}

		/// <summary>
		/// Writes the left operand, a space, the operator and a separator, then the right operand.
		/// The separator is Environment.NewLine when either side is itself a boolean binary node,
		/// such as comparisons joined by AND, and a single space otherwise. Both operands go
		/// through OutputEnclosed with this node's precedence.
		/// </summary>
		private void Output<TOperand, TResult>(Expression.BinaryBase<TOperand, TResult> binary, string delimiter)
		{
			string newLine = " ";
			if (binary.Left is Expression.IBinary<bool> || binary.Right is Expression.IBinary<bool>)
				newLine = Environment.NewLine;

			OutputEnclosed(binary.Precedence, binary.Left);
			Write(" ");
			Write(delimiter);
			Append(newLine);
			OutputEnclosed(binary.Precedence, binary.Right);
		}

		/// <summary>
		/// Keeps T-SQL's required order: INSERT INTO target, optional column list, optional OUTPUT
		/// [INTO …], then the source written by the callback, then the semicolon. Column names are
		/// written exactly as given, so they must already be valid identifiers.
		/// </summary>
		private void OutputInsert(
			Table table,
			IEnumerable<string> columns,
			OutputClause outputClause,
			Action source)
		{
			// {table} is filled from the dictionary with the table's schema-qualified name.
			Append("INSERT INTO {table}", new Dictionary<string, object> {{"table", Common.SchemaQualifiedName(table, true)}});
			Indent(() =>
			{
				if (columns != null && columns.Any())
				{
					Indent(() =>
					{
						Append("(");

						bool first = true;
						foreach (string column in columns)
						{
							if (first)
								first = false;
							else
								Write(", ");
							Write(column);
						}

						Write(")");
					});
				}

				if (outputClause != null)
				{
					Append("OUTPUT ");

					bool first = true;
					foreach (var selectListItem in outputClause.SelectList)
					{
						if (first)
						{
							first = false;
						}
						else
						{
							Write(", ");
						}
						Output(selectListItem);
					}

					if (outputClause.Into != null)
					{
						Indent(() =>
						{
							Append("INTO ");
							Output(outputClause.Into);

							if (outputClause.ColumnNames != null && outputClause.ColumnNames.Count > 0)
							{
								Write(" (");

								// The OUTPUT loop left first set to false, so it is reset before
								// the INTO column list reuses it.
								first = true;
								foreach (string columnName in outputClause.ColumnNames)
								{
									if (first)
									{
										first = false;
									}
									else
									{
										Write(", ");
									}
									Write(columnName);
								}

								Write(")");
							}
						});
					}
				}

				source();
			});
			Write(";");
		}

		/// <summary>
		/// Writes nothing at all when from is null, including its joins. Each join writes its
		/// keyword and source, plus an ON clause only when a condition exists; CROSS JOIN and APPLY
		/// normally have none. For example: FROM Orders AS o, then LEFT JOIN Customers AS c, then
		/// ON o.CustomerId = c.Id.
		/// </summary>
		private void OutputFrom(Expressions.AliasedItem from, IEnumerable<JoinedTable> joinedTables)
		{
			if (from is not null)
			{
				Append("FROM ");
				Output(from);
				if (joinedTables != null)
				{
					Indent(() =>
					{
						foreach (JoinedTable joinedTable in joinedTables)
						{
							Append(_joinsByType[joinedTable.Type] + " ");
							Indent(() => Output(joinedTable.Source));
							if (joinedTable.Condition != null)
							{
								Indent(() =>
								{
									Append("ON ");
									Indent(() => Output(joinedTable.Condition));
								});
							}
						}
					});
				}
			}
		}

		/// <summary>
		/// A null condition omits the WHERE clause.
		/// </summary>
		private void OutputWhere(Expression.IExpression<bool> where)
		{
			if (where != null)
			{
				Append("WHERE ");
				Indent(() => Output(where));
			}
		}

		/// <summary>
		/// Writes GROUP BY a, b from the grouping expressions; a null or empty list writes nothing.
		/// </summary>
		private void OutputGroup(IEnumerable<Grouping> groupings)
		{
			if (groupings != null && groupings.Any())
			{
				Append("");
				Write(" GROUP BY ");
				bool first = true;
				foreach (var grouping in groupings)
				{
					if (first)
						first = false;
					else
						Write(", ");
					Output(grouping.By);
				}
			}
		}

		/// <summary>
		/// An empty partition list writes nothing, so OVER () or OVER (ORDER BY …) stays well
		/// formed.
		/// </summary>
		private void OutputPartitionBy(IEnumerable<Expression.IExpression<object>> partitions)
		{
			if (partitions != null && partitions.Any())
			{
				WritePartitionBy(partitions);
			}
		}

		/// <summary>
		/// The trailing space separates the list from an ORDER BY that may follow inside OVER (…).
		/// </summary>
		private void WritePartitionBy(IEnumerable<Expression.IExpression<object>> partitions)
		{
			Write("PARTITION BY ");
			bool firstPartition = true;
			foreach (var partition in partitions)
			{
				if (firstPartition)
					firstPartition = false;
				else
					Write(", ");
				Output(partition);
			}
			Write(" ");
		}

		private void OutputOrder(IEnumerable<Ordering> orderings)
		{
			if (orderings != null && orderings.Any())
			{
				Append("");
				WriteOrderBy(orderings);
			}
		}

		/// <summary>
		/// Any direction other than Ascending is written as DESC, giving for example ORDER BY a
		/// ASC, b DESC.
		/// </summary>
		private void WriteOrderBy(IEnumerable<Ordering> orderings)
		{
			Write(" ORDER BY ");
			bool first = true;
			foreach (var ordering in orderings)
			{
				if (first)
					first = false;
				else
					Write(", ");
				Output(ordering.By);
				Write(" ");
				Write(ordering.Direction == MisaZo.Enums.Direction.Ascending ? "ASC" : "DESC");
			}
		}

		protected void Cursor_Fetch(
			Expressions.AssignQuery query,
			Dictionary<string, object> dict)
		{
			Append("FETCH NEXT FROM {cursorName}" + Environment.NewLine + "\tINTO ", dict);
			bool first = true;
			foreach (var column in query.AssignList)
			{
				if (first)
					first = false;
				else
					Write(", ");
				
				Output(column.Variable);
			}
			Write(";");
		}

		/// <summary>
		/// Writes the item, then AS and the escaped alias when both exist. It adds WITH (NOLOCK)
		/// when the item is a Table marked Dirty, as in Orders AS o WITH (NOLOCK). With no item,
		/// only the alias is written.
		/// </summary>
		private void Output(Expressions.AliasedItem aliasedItem)
		{
			if (aliasedItem.Item != null)
			{
				Output(aliasedItem.Item);
			}
			if (aliasedItem.Item != null && !string.IsNullOrEmpty(aliasedItem.Alias))
			{
				Write(" AS ");
			}
			if (!string.IsNullOrEmpty(aliasedItem.Alias))
			{
				Write(Sql.EscapeName(aliasedItem.Alias));
			}
			if ((aliasedItem.Item as Expressions.Table)?.Dirty == true)
			{
				Write(" WITH (NOLOCK)");
			}
		}

		/// <summary>
		/// Only the prefix is escaped; the name is written unchanged, so t.* stays a bare star.
		/// </summary>
		private void Output(Expressions.Column column)
		{
			if (string.IsNullOrEmpty(column.Prefix) == false)
			{
				Write(Sql.EscapeName(column.Prefix));
				Write(".");
			}
			Write(column.Name);
		}

		private void Output(Expressions.Table table)
		{
			Write(Common.SchemaQualifiedName(table.Name, true));
		}

		/// <summary>
		/// Adds @ only when it is missing.
		/// </summary>
		private void Output(Expressions.Variable variable)
		{
			if (!variable.Name.StartsWith("@"))
				Write("@");
			Write(variable.Name);
		}

		/// <summary>
		/// Types are tested in order, so string and byte[] are handled before the general
		/// IEnumerable branch, and any type not listed throws NotImplementedException.
		/// </summary>
		private void Output<TResult>(Expression.Literal<TResult> literal)
		{
			object value = literal.Value;
			if (value == null)
				Write("NULL");
			else if (value is sbyte || value is short || value is int || value is long || value is byte
				|| value is ushort || value is uint || value is ulong
				|| value is decimal || value is float || value is double)
				Write(value.ToString());
			else if (value is string)
				Write("'{value}'",  new Dictionary<string, object>(){{"value", ((string)value).Replace("'", "''")}});
			else if (value is Guid)
				Write("'" + value.ToString() + "'");
			else if (value is byte[])
				Write("0x" + ((byte[])value).ToDelimitedString("", (sb, b) => sb.AppendFormat("{0:X2}", b)));
			else if (value is bool)
			{
				bool asBoolean = (bool)value;
				Write(asBoolean ? "1" : "0");
			}
			else if (value is DateTime)
			{
				Write("'");
				// Uses a colon before the milliseconds, e.g. '2000-01-02 03:04:05:006'.
				Write(((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss:fff"));
				Write("'");
			}
			else if (value is MisaZo.Types.Date)
			{
				Write("'");
				Write(((MisaZo.Types.Date)value).ToString("yyyy-MM-dd"));
				Write("'");
			}
			else if (value is TimeSpan)
			{
				var asTimeSpan = (TimeSpan)value;
				// A negative span throws ArgumentException. Otherwise the output is
				// hours:minutes:seconds.fraction with seven fraction digits, so 1 h 2 min 3.5 s
				// becomes '1:2:3.5000000' (3.5 s leaves 5,000,000 ticks past the whole second).
				if (asTimeSpan.Ticks < 0)
					throw new ArgumentException("Negative values aren't supported by SQL TIME type.", "timeSpan");
				Write("'");
				Write($"{asTimeSpan.Hours}:{Math.Abs(asTimeSpan.Minutes)}:{Math.Abs(asTimeSpan.Seconds)}.{(Math.Abs(asTimeSpan.Ticks) % TimeSpan.TicksPerSecond).ToString("0000000")}");
				Write("'");
			}
			else if (value is Enum)
			{
				// Enums are written as their integer value; a value outside the int range makes
				// Convert.ChangeType throw OverflowException.
				int cast = (int)Convert.ChangeType(value, typeof(int));
				Write(cast.ToString());
			}
			else if (value is IPAddress)
			{
				Write("0x" + ((IPAddress)value).GetAddressBytes().ToDelimitedString("", (sb, b) => sb.AppendFormat("{0:X2}", b)));
			}
			else if (value is IEnumerable)
			{
				// Each element is rendered as its own literal inside parentheses, so {1, 2} gives
				// (1, 2) and an empty sequence gives ().
				Write("(");
				bool first = true;
				foreach (object item in (value as IEnumerable))
				{
					if (first)
						first = false;
					else
						Write(", ");
					Output(new Expression.Literal<object>(item));
				}
				Write(")");
			}
			else
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Output(Query) parenthesizes the subquery, giving EXISTS(SELECT …); a subquery with CTEs
		/// throws there.
		/// </summary>
		private void Output(Expressions.Exists exists)
		{
			Write("EXISTS");
			Output(exists.Query);
		}

		private void Output(Expressions.Cast cast)
		{
			Write("CAST(");
			Output(cast.Item);
			Write(" AS ");
			Write(Common.Type(cast.TypeWithLength));
			Write(")");
		}

		/// <summary>
		/// The implicit cast adds no SQL; the operand is rendered as is.
		/// </summary>
		private void Output(Expression.CastImplicit<string> castImplicit)
		{
			Output(castImplicit.Operand);
		}

		/// <summary>
		/// Writes CONVERT(type, expr), adding the style argument only when one is set.
		/// </summary>
		private void Output(Expressions.Convert convert)
		{
			Write("CONVERT(");
			Write(Common.Type(convert.TypeWithLength));
			Write(", ");
			Output(convert.Item);

			if (convert.Style.HasValue)
			{
				Write(", ");
				Write(convert.Style.ToString());
			}

			Write(")");
		}

		/// <summary>
		/// Renders as a searched CASE with one WHEN and an ELSE. The surrounding parentheses let it
		/// sit inside larger expressions without precedence checks.
		/// </summary>
		private void Output(Expression.Iif<object> iif)
		{
			Append("(CASE");
			Indent(() =>
			{
				Append("WHEN ");
				Output(iif.Condition);
				Write(" THEN ");
				Output(iif.Then);
				Append("ELSE ");
				Output(iif.Else);
			});
			Append("END)");
		}

		private void Output(Expressions.CaseIf caseIf)
		{
			Append("(CASE");
			Indent(() =>
			{
				foreach (var when in caseIf.Whens)
				{
					Append("WHEN ");
					Output(when.Condition);
					Write(" THEN ");
					Output(when.Value);
				}

				// Without ELSE, T-SQL's CASE yields NULL when no WHEN matches.
				if (caseIf.ElseValue != null)
				{
					Append("ELSE ");
					Output(caseIf.ElseValue);
				}
			});
			Append("END)");
		}

		/// <summary>
		/// Renders a simple CASE: the key is compared with each WHEN value in order.
		/// </summary>
		private void Output(Expressions.CaseSwitch caseSwitch)
		{
			Append("(CASE ");
			Output(caseSwitch.Key);
			Indent(() =>
			{
				foreach (var when in caseSwitch.Whens)
				{
					Append("WHEN ");
					Output(when.Key);
					Write(" THEN ");
					Output(when.Value);
				}
				if (caseSwitch.ElseValue != null)
				{
					Append("ELSE ");
					Output(caseSwitch.ElseValue);
				}
			});
			Append("END)");
		}

		private void Output(Expressions.RowCount rowCount)
		{
			Write("@@ROWCOUNT");
		}

		/// <summary>
		/// Operands and bounds are written without precedence parentheses.
		/// </summary>
		private void Output(Expressions.Between between)
		{
			Output(between.Operand);
			Write(" BETWEEN ");
			Output(between.LowerBound);
			Write(" AND ");
			Output(between.UpperBound);
		}

		/// <summary>
		/// DayOfWeek is mapped to T-SQL's WEEKDAY. Any other part is the enum member name
		/// uppercased, so names must match T-SQL datepart keywords, e.g. Month becomes MONTH.
		/// DateDiff and DatePart follow the same mapping.
		/// </summary>
		private void Output(Expression.DateAdd dateAdd)
		{
			Write("DATEADD(");
			switch (dateAdd.Part)
			{
				case MisaZo.Enums.DatePartType.DayOfWeek:
					Write("WEEKDAY");
					break;
				default:
					Write(dateAdd.Part.ToString().ToUpper());
					break;
			}
			Write(", ");
			Output(dateAdd.Number);
			Write(", ");
			Output(dateAdd.Date);
			Write(")");
		}

		private void Output(Expression.DateDiff dateDiff)
		{
			Write("DATEDIFF(");
			switch (dateDiff.Part)
			{
				case MisaZo.Enums.DatePartType.DayOfWeek:
					Write("WEEKDAY");
					break;
				default:
					Write(dateDiff.Part.ToString().ToUpper());
					break;
			}
			Write(", ");
			Output(dateDiff.Start);
			Write(", ");
			Output(dateDiff.End);
			Write(")");
		}

		private void Output(Expression.DatePart datePart)
		{
			Write("DATEPART(");
			switch (datePart.Part)
			{
				case MisaZo.Enums.DatePartType.DayOfWeek:
					Write("WEEKDAY");
					break;
				default:
					Write(datePart.Part.ToString().ToUpper());
					break;
			}
			Write(", ");
			Output(datePart.Operand);
			Write(")");
		}

		/// <summary>
		/// The DateTime variants repeat the mapping above, using DateTimePartType.
		/// </summary>
		private void Output(Expression.DateTimeAdd dateTimeAdd)
		{
			Write("DATEADD(");
			switch (dateTimeAdd.Part)
			{
				case MisaZo.Enums.DateTimePartType.DayOfWeek:
					Write("WEEKDAY");
					break;
				default:
					Write(dateTimeAdd.Part.ToString().ToUpper());
					break;
			}
			Write(", ");
			Output(dateTimeAdd.Number);
			Write(", ");
			Output(dateTimeAdd.DateTime);
			Write(")");
		}

		private void Output(Expression.DateTimeDiff dateTimeDiff)
		{
			Write("DATEDIFF(");
			switch (dateTimeDiff.Part)
			{
				case MisaZo.Enums.DateTimePartType.DayOfWeek:
					Write("WEEKDAY");
					break;
				default:
					Write(dateTimeDiff.Part.ToString().ToUpper());
					break;
			}
			Write(", ");
			Output(dateTimeDiff.Start);
			Write(", ");
			Output(dateTimeDiff.End);
			Write(")");
		}

		private void Output(Expression.DateTimePart dateTimePart)
		{
			Write("DATEPART(");
			switch (dateTimePart.Part)
			{
				case MisaZo.Enums.DateTimePartType.DayOfWeek:
					Write("WEEKDAY");
					break;
				default:
					Write(dateTimePart.Part.ToString().ToUpper());
					break;
			}
			Write(", ");
			Output(dateTimePart.Operand);
			Write(")");
		}

		private void Output(Expression.ToDelimitedString toDelimitedString)
		{
			// Source must be a CastImplicit<IEnumerable> wrapping a Query; anything else throws
			// InvalidCastException here.
			Expressions.Query query = (Expressions.Query)((Expression.CastImplicit<IEnumerable>)toDelimitedString.Source).Operand;
			
			// Ensure there's a name for the column.
			if (query.SelectList[0].Alias == null)
				query.SelectList[0].Alias = "value";

			// Builds STUFF((SELECT delim + t.col FROM (query) AS t FOR XML PATH(''),
			// TYPE).value('.', 'varchar(max)'), 1, len, ''). FOR XML PATH('') joins the rows with
			// each one prefixed by the delimiter, and STUFF then removes the leading delimiter.
			// For example, delimiter ", " over rows a and b yields ", a, b", and deleting 2
			// characters from position 1 leaves "a, b".
			Write("STUFF(");
			Write("\t(SELECT '");
			Write(toDelimitedString.Delimiter);
			Write("' + t.");
			// A null alias was already replaced with "value" above, so the column's own name is
			// used only when the alias is an empty string.
			Write(query.SelectList[0].Alias.NullIf("") ?? ((Expressions.Column)query.SelectList[0].Item).Name);
			Write(" FROM (");
			Output(toDelimitedString.Source);
			Write(") AS t FOR XML PATH(''), TYPE ).value('.', 'varchar(max)'), 1, " + (toDelimitedString.Delimiter?.Length ?? 0) + ", '')");
		}

		/// <summary>
		/// Only IGrouped expressions can be wrapped, and they are wrapped when the parent's
		/// precedence is greater than or equal to theirs. An equal precedence therefore also gets
		/// parentheses. Columns, literals and other non-grouped nodes are never wrapped.
		/// </summary>
		private void OutputEnclosed<TResult>(int precedence, Expression.IExpression<TResult> expression)
		{
			var grouped = expression as Expression.IGrouped;
			if (grouped != null && precedence >= grouped.Precedence)
			{
				Write("(");
				Output(expression);
				Write(")");
				return;
			}
			Output(expression);
		}

		/// <summary>
		/// Adapts an Action&lt;TExpression&gt; into an Action over the base expression interface by
		/// downcasting. An expression of another type throws InvalidCastException.
		/// </summary>
		private Action<Expression.IExpression<TResult>> Output_Generic<TResult, TExpression>(Action<TExpression> delegat)
			where TExpression : Expression.IExpression<TResult>
		{
			return delegate(Expression.IExpression<TResult> expression)
			{
				delegat((TExpression)expression);
			};
		}

		private void Output(Expression.And and)
		{
			Output(and, "AND");
		}

		private void Output(Expression.Or or)
		{
			Output(or, "OR");
		}

		private void Output(Expression.Add add)
		{
			Output(add, "+");
		}

		private void Output(Expression.Multiply multiply)
		{
			Output(multiply, "*");
		}

		/// <summary>
		/// Concatenation uses +, the same operator as Add, because T-SQL concatenates strings with
		/// +.
		/// </summary>
		private void Output(Expression.Concat concat)
		{
			Output(concat, "+");
		}

		/// <summary>
		/// Operands are separated by commas and need no precedence parentheses inside the function
		/// call.
		/// </summary>
		private void Output(Expression.Coalesce coalesce)
		{
			Write("COALESCE");
			Write("(");
			bool first = true;
			foreach (Expression.IExpression<object> operand in coalesce.Operands)
			{
				if (first)
					first = false;
				else
					Write(", ");
				Output(operand);
			}
			Write(")");
		}

		private void Output(Expressions.FunctionCall functionCall)
		{
			// Window calls reach this overload through their base type, so they are detected at
			// run time, giving for example ROW_NUMBER() OVER (PARTITION BY a ORDER BY b ASC).
			var windowFunctionCall = functionCall as Expressions.WindowFunctionCall;
			if (windowFunctionCall is not null)
			{
				Output(windowFunctionCall);
			}
			else
			{
				OutputFunctionCommon(functionCall);
			}
		}

		private void Output(Expressions.WindowFunctionCall functionCall)
		{
			OutputFunctionCommon(functionCall);
			Write(" OVER (");
			OutputPartitionBy(functionCall.PartitionBy);
			OutputOrder(functionCall.Orderings);
			Write(")");
		}

		/// <summary>
		/// The function name is schema-qualified by Common.SchemaQualifiedName, and the arguments
		/// are written as a comma list.
		/// </summary>
		private void OutputFunctionCommon(Expressions.FunctionCall functionCall)
		{
			Write(Common.SchemaQualifiedName(functionCall.Name, true));
			Write("(");
			bool first = true;
			foreach (Expression.IExpression<object> arg in functionCall.Operands)
			{
				if (first)
					first = false;
				else
					Write(", ");
				Output(arg);
			}
			Write(")");
		}

		private void Output(Expressions.UDFunctionCall functionCall)
		{
			Write(Common.SchemaQualifiedName(functionCall.Name, true));
			Write("(");
			bool first = true;
			foreach (Expression.IExpression<object> arg in functionCall.Operands)
			{
				if (first)
					first = false;
				else
					Write(", ");
				Output(arg);
			}
			Write(")");
		}

		private void Output(Expression.NewArray newArray)
		{
			Output(newArray, ", ", "(", ")");
		}

		private void Output<T>(Expression.NewArray<T> newArray)
		{
			Output(newArray, ", ", "(", ")");
		}

		/// <summary>
		/// Throws ArgumentException when there are no operands. The separator after each delimiter
		/// is a newline when any operand is itself a boolean multiple node, and a space otherwise.
		/// For a NewArray of 1, 2 and 3, the prefix and suffix give (1, 2, 3).
		/// </summary>
		private void Output<TOperand, TResult>(Expression.MultipleBase<TOperand, TResult> multiple, string delimiter, string prefix = "", string suffix = "")
		{
			if (multiple.Operands.Count < 1)
				throw new ArgumentException();

			string newLine = " ";
			if (multiple.Operands.OfType<Expression.IMultiple<bool>>().Any())
				newLine = Environment.NewLine;

			Write(prefix);
			OutputEnclosed(multiple.Precedence, multiple.Operands[0]);

			foreach (var operand in multiple.Operands.Skip(1))
			{
				Write(" ");
				Write(delimiter);
				Append(newLine);
				OutputEnclosed(multiple.Precedence, operand);
			}

			Write(suffix);
		}

		private void Output(Expressions.Query query)
		{
			Output(query, true);
		}

		protected void Output(Expressions.Query query, bool parenthesize)
		{
			// CTEs are allowed only at top level; a parenthesized subquery with CTEs throws. With
			// CTEs, the WITH list and then the SELECT are written in one indented block, without
			// parentheses, and the method returns early.
			if ((query.CTEs?.Count ?? 0) > 0)
			{
				if (parenthesize)
					throw new ArgumentException($"sub-query cannot have CTEs (WITH clause)");

				Append("WITH");
				Indent(() =>
				{
					bool first = true;
					foreach (var cte in query.CTEs)
					{
						if (first)
							first = false;
						else
							Write(",");
						
						Append(cte.Name);
						Write(" AS ");
						Output(cte.Query, parenthesize: true);
					}
					Append("");
					OutputSelect();
				});
				return;
			}

			if (parenthesize)
				Append("(");
			else
				Append("");
			OutputSelect();
			if (parenthesize)
				Write(")");

			void OutputSelect()
			{
				// Clause order is SELECT [DISTINCT] [TOP (n)] list, then FROM with joins, WHERE,
				// GROUP BY, the UNION parts, and ORDER BY. ORDER BY comes last, so T-SQL applies
				// it to the whole union result.
				Write("SELECT ");
				if (query.Distinct)
				{
					Write("DISTINCT ");
				}
				if (query.Top != null)
				{
					// The parentheses let TOP take any expression, such as TOP (@n).
					Write("TOP (");
					Output(query.Top);
					Write(")");
				}

				Indent(() =>
				{
					Indent(() =>
					{
						Append("");
						bool first = true;
						foreach (Expressions.AliasedItem selectListItem in query.SelectList)
						{
							if (first)
								first = false;
							else
								Write(", ");

							Output(selectListItem);
						}
					});
					OutputFrom(query.From, query.JoinedTables);
					OutputWhere(query.Where);
					OutputGroup(query.Group);

					if (query.Unions != null)
					{
						foreach (Expressions.Query.Union union in query.Unions)
						{
							// A union type other than All or Distinct throws
							// NotImplementedException.
							switch (union.Type)
							{
								case Expressions.Query.Union.Types.All:
									Append("UNION ALL");
									break;
								case Expressions.Query.Union.Types.Distinct:
									Append("UNION");
									break;
								default:
									throw new NotImplementedException();
							}
							// CTE is parsed only for the first element, so we don't want to parenthesize. 
							// Otherwise the resulted generated sql will be invalid.
							Output(union.Query, false);
						}
					}
					OutputOrder(query.Order);
				});

			}
		}

		/// <summary>
		/// The operand is enclosed by precedence, so (a + b) IS NULL keeps its parentheses.
		/// </summary>
		private void Output(Expressions.IsNull isNull)
		{
			OutputEnclosed(isNull.Precedence, isNull.Operand);
			Write(" IS NULL");
		}

		private void Output(Expressions.IsNotNull isNotNull)
		{
			OutputEnclosed(isNotNull.Precedence, isNotNull.Operand);
			Write(" IS NOT NULL");
		}

		/// <summary>
		/// Unary operators write their sign and then the operand, parenthesized when its precedence
		/// requires it.
		/// </summary>
		private void Output(Expression.Plus plus)
		{
			Write("+");
			OutputEnclosed(plus.Precedence, plus.Operand);
		}

		private void Output(Expression.Minus minus)
		{
			Write("-");
			OutputEnclosed(minus.Precedence, minus.Operand);
		}

		private void Output(Expression.Not not)
		{
			Write("NOT ");
			OutputEnclosed(not.Precedence, not.Operand);
		}

		/// <summary>
		/// A non-zero Decimals scales by 10^Decimals around FLOOR. With Decimals 2, FLOOR(x * 100)
		/// / 100 turns 3.149 into 3.14. With Decimals -1, FLOOR(x * 0.1) / 0.1 rounds down to tens,
		/// so 47 becomes 40. Zero gives a plain FLOOR(x).
		/// </summary>
		private void Output(Expression.Floor floor)
		{
			if (floor.Decimals != 0)
			{
				Write("FLOOR(");
				Output(floor.Operand);
				Write(" * " + Math.Pow(10, (double)floor.Decimals) + ") / " + Math.Pow(10, (double)floor.Decimals));
			}
			else
			{
				Write("FLOOR(");
				Output(floor.Operand);
				Write(")");
			}
		}

		#endregion Private Methods
	}
}
