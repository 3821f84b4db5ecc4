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
using TA.BusinessLogic.TA.Databases.Service;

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
					if (first) first = false;
					else Write(",");

					Append("{name} = ",
						new Dictionary<string, object>() { { "name", i.Alias.StartsWith("@") ? i.Alias : "@" + i.Alias } });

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

		private static readonly Dictionary<JoinType, string> _joinsByType = new Dictionary<JoinType, string>()
		{
			{ JoinType.Inner, "INNER JOIN" },
			{ JoinType.LeftOuter, "LEFT JOIN" },
			{ JoinType.RightOuter, "RIGHT JOIN" },
			{ JoinType.FullOuter, "FULL OUTER JOIN" },
			{ JoinType.Apply, "CROSS APPLY" }
		};

		public void Drop(TELLAVEL.Databases.Objects.Table table)
		{
			Append(new SqlServerEditor().GetTableDropScript(table));
		}

		public void Drop(ProgObjectBase progObject)
		{
			Append(new SqlServerEditor().GetProgObjectDropScript(progObject));
		}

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
			var table = query.From.Item.As<TELLAVEL.Databases.Objects.Expression.Table>().Name;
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
			Declare(from a in query.AssignList
					select new TELLAVEL.Databases.Objects.Variable(a.Variable.Name,
						(from c in table.Columns where c.Name == a.Item.As<TELLAVEL.Databases.Objects.Expression.Column>().Name select c).First().TypeWithLength));

			Append("OPEN {cursorName};", dict);
			Cursor_Fetch(query, dict);

			While(new Equals(new TELLAVEL.Databases.Objects.Expression.Variable("@@FETCH_STATUS"), new Literal<object>(0)), () =>
			{
				iterationBlock();

				Cursor_Fetch(query, dict);
			});

			Append("CLOSE {cursorName};" + "\r\nDEALLOCATE {cursorName};", dict);
		}

		private void Cursor_Fetch(AssignQuery query, Dictionary<string, object> dict)
		{
			Append("FETCH NEXT FROM {cursorName}" + "\r\n" + "\t" + "INTO ", dict);
			var first = true;
			foreach (var i in query.AssignList)
			{
				if (first) first = false;
				else Write(", ");

				Output(i.Variable);
			}
			Write(";");
		}

		private void OutputInsert(TELLAVEL.Databases.Objects.Table table, IEnumerable<string> columns, OutputClause outputClause, Action source)
		{
			Append("INSERT INTO {table}",
				new Dictionary<string, object>() { { "table", Sql.SchemaQualifiedName(table, true) } });

			Indent(() =>
			{
				if (columns != null && columns.Any())
				{
					Indent(() =>
					{
						Append("(");
						var firstColumn = true;
						foreach (var c in columns)
						{
							if (firstColumn) firstColumn = false;
							else Write(", ");

							Write(c);
						}
						Write(")");
					});
				}

				if (outputClause != null)
				{
					Append("OUTPUT ");
					var first = true;
					foreach (var item in outputClause.SelectList)
					{
						if (first) first = false;
						else Write(", ");

						Output(item);
					}

					Indent(() =>
					{
						Append("INTO ");
						Output(outputClause.Into);

						if (outputClause.ColumnNames != null && outputClause.ColumnNames.Count > 0)
						{
							Write(" (");
							first = true;
							foreach (var c in outputClause.ColumnNames)
							{
								if (first) first = false;
								else Write(", ");

								Write(c);
							}
							Write(")");
						}
					});
				}

				source();
			});

			Write(";");
		}
		
		protected internal void Output<TResult>(IExpression<TResult> expression)
		{
			if (expression is CastImplicit<TResult>) Output(((CastImplicit<TResult>)expression).Operand);
			else if (expression is IsNull) Output((IsNull)expression);
			else if (expression is IsNotNull) Output((IsNotNull)expression);
			else if (expression is Minus) Output((Minus)expression);
			else if (expression is Not) Output((Not)expression);
			else if (expression is TELLAVEL.Databases.Objects.Expression.Equals) Output((TELLAVEL.Databases.Objects.Expression.Equals)expression);
			else if (expression is NotEquals) Output((NotEquals)expression);
			else if (expression is Like) Output((Like)expression);
			else if (expression is NotLike) Output((NotLike)expression);
			else if (expression is Subtract) Output((Subtract)expression);
			else if (expression is In) Output((In)expression);
			else if (expression is NotIn) Output((NotIn)expression);
			else if (expression is Modulo) Output((Modulo)expression);
			else if (expression is Greater) Output((Greater)expression);
			else if (expression is GreaterOrEquals) Output((GreaterOrEquals)expression);
			else if (expression is Less) Output((Less)expression);
			else if (expression is LessOrEquals) Output((LessOrEquals)expression);
			else if (expression is And) Output((And)expression);
			else if (expression is Or) Output((Or)expression);
			else if (expression is FunctionCall) Output((FunctionCall)expression);
			else if (expression is UDFunctionCall) Output((UDFunctionCall)expression);
			else if (expression is Add) Output((Add)expression);
			else if (expression is Concat) Output((Concat)expression);
			else if (expression is AliasedItem) Output((AliasedItem)expression);
			else if (expression is Query) Output((Query)expression);
			else if (expression is TELLAVEL.Databases.Objects.Expression.Column) Output((TELLAVEL.Databases.Objects.Expression.Column)expression);
			else if (expression is TELLAVEL.Databases.Objects.Expression.Table) Output((TELLAVEL.Databases.Objects.Expression.Table)expression);
			else if (expression is TELLAVEL.Databases.Objects.Expression.Variable) Output((TELLAVEL.Databases.Objects.Expression.Variable)expression);
			else if (expression is Literal<TResult>) Output((Literal<TResult>)expression);
			else if (expression is Exists) Output((Exists)expression);
			else if (expression is Cast) Output((Cast)expression);
			else if (expression is TELLAVEL.Databases.Objects.Expression.Convert) Output((TELLAVEL.Databases.Objects.Expression.Convert)expression);
			else if (expression is CaseIf) Output((CaseIf)expression);
			else if (expression is CaseSwitch) Output((CaseSwitch)expression);
			else if (expression is RowCount) Output((RowCount)expression);
			else if (expression is Between) Output((Between)expression);
			else throw new NotImplementedException();
		}

		private void Output(AliasedItem aliasedItem)
		{
			if (aliasedItem.Item != null) Output(aliasedItem.Item);

			if (aliasedItem.Item != null && !String.IsNullOrEmpty(aliasedItem.Alias)) Write(" AS ");
			if (!String.IsNullOrEmpty(aliasedItem.Alias)) Write(aliasedItem.Alias);

			if ((aliasedItem.Item as TELLAVEL.Databases.Objects.Expression.Table).IfNotNullStruct(a => a.Dirty ) == true)
			{
				Write(" WITH (NOLOCK)");
			}
		}

		private void Output(Query query, Boolean parenthesize = true)
		{
			if (parenthesize) Append("(");
			else Append("");

			Write("SELECT ");
			if (query.Top != null)
			{
				Write("TOP (");
				Output(query.Top);
				Write(")");
			}

			Indent(() =>
			{
				Indent(() =>
				{
					Append("");
					var first = true;
					foreach (var i in query.SelectList)
					{
						if (first) first = false;
						else Write(", ");

						Output(i);
					}
				});
				OutputFrom(query.From, query.JoinedTables);

				OutputWhere(query.Where);

				OutputOrder(query.Order);
			});

			if (parenthesize) Write(")");
		}

		private void OutputFrom(AliasedItem from, IEnumerable<JoinedTable> joinedTables)
		{
			if (from != null)
			{
				Append("FROM ");
				Output(from);

				if (joinedTables != null)
				{
					Indent(() =>
					{
						foreach (var joinedTable in joinedTables)
						{
							Append(_joinsByType[joinedTable.Type] + " ");
							Indent(() =>
							{
								Output(joinedTable.Source);
							});

							if (joinedTable.Condition != null)
							{
								Indent(() =>
								{
									Append("ON ");
									Indent(() =>
									{
										Output(joinedTable.Condition);
									});
								});
							}
						}
					});
				}
			}
		}

		private void OutputWhere(IExpression<bool> where)
		{
			if (where != null)
			{
				Append("WHERE ");
				Indent(() =>
				{
					Output(where);
				});
			}
		}

		private void OutputOrder(IEnumerable<Ordering> orderings)
		{
			if ((orderings != null) && orderings.Any())
			{
				Append("");
				WriteOrderBy(orderings);
			}
		}

		private void WriteOrderBy(IEnumerable<Ordering> orderings)
		{
			Write(" ORDER BY ");
			var first = true;
			foreach (var o in orderings)
			{
				if (first) first = false;
				else Write(", ");

				Output(o.By);

				Write(" ");
				Write(o.Direction == Direction.Ascending ? "ASC" : "DESC");
			}
		}

		private void Output(TELLAVEL.Databases.Objects.Expression.Column column)
		{
			if (!String.IsNullOrEmpty(column.Prefix))
			{
				Write(column.Prefix);
				Write(".");
			}
			Write(column.Name);
		}

		private void Output(TELLAVEL.Databases.Objects.Expression.Table table)
		{
			Write(Sql.SchemaQualifiedName(table.Name, true));
		}

		private void Output(TELLAVEL.Databases.Objects.Expression.Variable variable)
		{
			if (!variable.Name.StartsWith("@")) Write("@");
			Write(variable.Name);
		}

		private void Output<TResult>(Literal<TResult> literal)
		{
			var value = literal.Value;
			if (value == null) Write("NULL");
			else if (value is sbyte || value is short || value is int || value is long
				|| value is byte || value is ushort || value is uint || value is ulong
				|| value is decimal || value is float || value is double)
			{
				Write(System.Convert.ToString(value, CultureInfo.InvariantCulture));
			}
			else if (value is string)
			{
				Write("'{value}'", new Dictionary<string, object>() { { "value", ((string)value).Replace("'", "''") } });
			}
			else if (value is Guid)
			{
				Write("'" + value + "'");
			}
			else if (value is Byte[])
			{
				Write("0x" + ((Byte[])value).ToDelimitedString("", (sb, b) => sb.AppendFormat("{0:X2}", b)));
			}
			else if (value is Boolean)
			{
				Write(((Boolean)value) ? "1" : "0");
			}
			else if (value is DateTime)
			{
				Write("'");
				Write(((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss:fff", CultureInfo.InvariantCulture));
				Write("'");
			}
			else if (value is TimeSpan)
			{
				var timeSpan = (TimeSpan)value;
				if (timeSpan.Ticks < 0) throw new ArgumentException("Negative values aren't supported by SQL TIME type.", "timeSpan");
				Write("'");
				Write(String.Format("{0}:{1}:{2}.{3}",
					timeSpan.Hours,
					Math.Abs(timeSpan.Minutes),
					Math.Abs(timeSpan.Seconds),
					(Math.Abs(timeSpan.Ticks) % TimeSpan.TicksPerSecond).ToString("0000000")));
				Write("'");
			}
			else if (value is Enum)
			{
				var number = (int)System.Convert.ChangeType(value, typeof(int));
				Write(number.ToString());
			}
			else throw new NotImplementedException();
		}

		private void Output(Exists exists)
		{
			Write("EXISTS");
			Output(exists.Query);
		}

		private void Output(Cast cast)
		{
			Write("CAST(");
			Output(cast.Item);

			Write(" AS ");
			Write(Sql.Type(cast.TypeWithLength));

			Write(")");
		}

		private void Output(TELLAVEL.Databases.Objects.Expression.Convert convert)
		{
			Write("CONVERT(");
			Write(Sql.Type(convert.TypeWithLength));
			Write(", ");
			Output(convert.Item);
			if (convert.Style != null)
			{
				Write(", ");
				Write(convert.Style.ToString());
			}
			Write(")");
		}

		private void Output(CaseIf caseIf)
		{
			Append("(CASE");

			Indent(() =>
			{
				foreach (var c in caseIf.Whens)
				{
					Append("WHEN ");
					Output(c.Condition);

					Write(" THEN ");
					Output(c.Value);
				}

				if (caseIf.ElseValue != null)
				{
					Append("ELSE ");
					Output(caseIf.ElseValue);
				}
			});

			Append("END)");
		}

		private void Output(CaseSwitch caseSwitch)
		{
			Append("(CASE ");
			Output(caseSwitch.Key);

			Indent(() =>
			{
				foreach (var c in caseSwitch.Whens)
				{
					Append("WHEN ");
					Output(c.Key);

					Write(" THEN ");
					Output(c.Value);
				}

				if (caseSwitch.ElseValue != null)
				{
					Append("ELSE ");
					Output(caseSwitch.ElseValue);
				}
			});

			Append("END)");
		}

		private void Output(RowCount rowCount)
		{
			Write("@@ROWCOUNT");
		}

		private void Output(Between between)
		{
			Output(between.Operand);

			Write(" BETWEEN ");
			Output(between.LowerBound);

			Write(" AND ");
			Output(between.UpperBound);
		}

		private void OutputEnclosed<TResult>(Int32 precedence, IExpression<TResult> expression)
		{
			var grouped = expression as IGrouped;
			if (grouped != null && !(precedence < grouped.Precedence))
			{
				Write("(");
				Output(expression);
				Write(")");
			}
			else
			{
				Output(expression);
			}
		}

		private void Output(And and)
		{
			Output(and, "AND");
		}

		private void Output(Or or)
		{
			Output(or, "OR");
		}

		private void Output(Add add)
		{
			Output(add, "+");
		}

		private void Output(Concat add)
		{
			Output(add, "+");
		}

		private void Output(FunctionCall functionCall)
		{
			Write(Sql.SchemaQualifiedName(functionCall.Name, true));
			Write("(");

			var comma = false;
			foreach (var i in functionCall.Operands)
			{
				if (comma)
					Write(", ");
				else
					comma = true;

				Output(i);
			}

			Write(")");

			if (functionCall is WindowFunctionCall)
			{
				Write(" OVER (");

				WriteOrderBy(((WindowFunctionCall)functionCall).Orderings);

				Write(")");
			}
		}

		private void Output(UDFunctionCall functionCall)
		{
			Write(Sql.SchemaQualifiedName(functionCall.Name, true));
			Write("(");

			var comma = false;
			foreach (var i in functionCall.Operands)
			{
				if (comma)
					Write(", ");
				else
					comma = true;

				Output(i);
			}

			Write(")");
		}

		private void Output<TOperand, TResult>(MultipleBase<TOperand, TResult> multiple, string delimiter)
		{
			if (multiple.Operands.Count < 1) throw new ArgumentException();

			var preOperatorWhiteSpace = " ";
			if (multiple.Operands.OfType<IMultiple<Boolean>>().Any())
				preOperatorWhiteSpace = "\r\n";

			OutputEnclosed(multiple.Precedence, multiple.Operands[0]);
			foreach (var i in multiple.Operands.Skip(1))
			{
				Write(" ");
				Write(delimiter);
				Append(preOperatorWhiteSpace);
				OutputEnclosed(multiple.Precedence, i);
			}
		}

		private void Output(IsNull isNull)
		{
			Output(isNull.Operand);

			Write(" IS NULL");
		}

		private void Output(IsNotNull isNotNull)
		{
			Output(isNotNull.Operand);

			Write(" IS NOT NULL");
		}

		private void Output(Plus plus)
		{
			Write("+");
			OutputEnclosed(plus.Precedence, plus.Operand);
		}

		private void Output(Minus minus)
		{
			Write("-");
			Output(minus.Operand);
		}

		private void Output(Not not)
		{
			Write("NOT ");
			Output(not.Operand);
		}

		private void Output(Equals equals)
		{
			Output(equals.Left);
			Write(" = ");
			Output(equals.Right);
		}

		private void Output(NotEquals notEquals)
		{
			Output(notEquals.Left);
			Write(" != ");
			Output(notEquals.Right);
		}

		private void Output(Like like)
		{
			Output(like.Left);
			Write(" LIKE ");
			Output(like.Right);
		}

		private void Output(NotLike notLike)
		{
			Output(notLike.Left);
			Write(" NOT LIKE ");
			Output(notLike.Right);
		}

		private void Output(Subtract subtract)
		{
			Output(subtract.Left);
			Write(" - ");
			Output(subtract.Right);
		}

		private void Output(In @in)
		{
			Output(@in.Left);
			Write(" IN ");
			Output(@in.Right);
		}

		private void Output(NotIn notIn)
		{
			Output(notIn.Left);
			Write(" NOT IN ");
			Output(notIn.Right);
		}

		private void Output(Modulo modulo)
		{
			Output(modulo.Left);
			Write(" % ");
			Output(modulo.Right);
		}

		private void Output(Less less)
		{
			Output(less.Left);
			Write(" < ");
			Output(less.Right);
		}

		private void Output(LessOrEquals modulo)
		{
			Output(modulo.Left);
			Write(" <= ");
			Output(modulo.Right);
		}

		private void Output(Greater modulo)
		{
			Output(modulo.Left);
			Write(" > ");
			Output(modulo.Right);
		}

		private void Output(GreaterOrEquals modulo)
		{
			Output(modulo.Left);
			Write(" >= ");
			Output(modulo.Right);
		}
	}
}
