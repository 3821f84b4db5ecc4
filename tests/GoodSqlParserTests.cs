/*
 * Tests that the T-SQL query parser reads a whole statement and that writing the parsed query back
 * yields a fixed, whitespace-flattened text. Further tests cover star expansion, splitting scripts
 * on GO, the table definition parser and the expression parser. Parse and Write are the shared
 * round-trip helpers; Write uses Flat from the script tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TELLAVEL.Databases.Objects;
using TELLAVEL.Expressions.Business.Types;
using TELLAVEL.GoodSql.Data.Interfaces;
using TELLAVEL.GoodSql.Data.Sql;
using MisaZo.Types.Expression;
using Xunit;
using static Tests.GoodSqlScriptTests;
using X = TELLAVEL.Databases.Objects.Expression;

namespace Tests
{
	/// <summary> The T-SQL parsers as GoodSql calls them (through the editor's query parser), and the expression parser. </summary>
	public class GoodSqlParserTests
	{
		private static readonly IDatabaseEditor Editor = new SqlServerEditor();

		/// <summary>
		/// Fails the test unless the parser consumed the whole input, so text the parser silently
		/// stops before cannot go unnoticed.
		/// </summary>
		private static X.Query Parse(string sql)
		{
			var position = 0;
			var query = Editor.GetQueryParser().ParseQuery(sql, ref position);
			Assert.Equal(sql.Length, position);
			return query;
		}

		private static string Write(X.Query query)
		{
			var sb = new StringBuilder();
			Editor.GetWriter<ICodeWriter>(sb).Select(query);
			return Flat(sb.ToString());
		}

		[Fact]
		public void Select_with_aliases_joins_apply_and_conditions_is_parsed_and_written_back()
		{
			var query = Parse("SELECT o.Id AS OrderId, c.[Name] Customer, x.Total FROM dbo.Orders AS o WITH (NOLOCK) "
				+ "INNER JOIN dbo.Customers c ON c.Id = o.CustomerId LEFT JOIN Notes n ON n.OrderId = o.Id CROSS APPLY dbo.Totals(o.Id) AS x "
				+ "WHERE o.Status IN (1, 2) AND o.Total BETWEEN 10 AND 20 AND c.Name LIKE N'O''A%' -- names\n AND /* none */ n.Text IS NULL");

			Assert.Equal(new[] { JoinType.Inner, JoinType.LeftOuter, JoinType.CrossApply }, query.JoinedTables.Select(j => j.Type).ToArray());
			Assert.Equal(new[] { typeof(X.In), typeof(X.Between), typeof(X.Like), typeof(X.IsNull) }, ((And)query.Where).Operands.Select(o => o.GetType()));
			// The writer brackets aliases, always adds AS, leaves function arguments unbracketed,
			// drops the N prefix and the comments, puts spaces round the commas of IN lists and
			// ends with a semicolon.
			Assert.Equal("SELECT [o].Id AS [OrderId], [c].Name AS [Customer], [x].Total FROM dbo.Orders AS [o] WITH (NOLOCK) "
				+ "INNER JOIN dbo.Customers AS [c] ON [c].Id = [o].CustomerId LEFT JOIN Notes AS [n] ON [n].OrderId = [o].Id CROSS APPLY dbo.Totals(o.Id) AS [x] "
				+ "WHERE [o].Status IN (1 , 2) AND [o].Total BETWEEN 10 AND 20 AND [c].Name LIKE 'O''A%' AND [n].Text IS NULL;", Write(query));

			// Parsed queries compare by content: two parses of the same text are equal, and a
			// changed literal or column makes them differ.
			Assert.Equal(Parse("SELECT TOP 1 a FROM t WHERE b = 1"), Parse("SELECT TOP 1 a FROM t WHERE b = 1"));
			Assert.NotEqual(Parse("SELECT a FROM t WHERE b = 1"), Parse("SELECT a FROM t WHERE b = 2"));
			Assert.NotEqual(Parse("SELECT a FROM t"), Parse("SELECT b FROM u"));
		}

		[Fact]
		public void Select_with_case_cast_window_function_grouping_order_and_union_is_parsed_and_written_back()
		{
			var query = Parse("SELECT TOP 5 CASE WHEN Total > 10 THEN 'big' ELSE 'small' END AS Size, CAST(Total AS nvarchar(20)) AS T, "
				+ "ROW_NUMBER() OVER (PARTITION BY CustomerId ORDER BY Total DESC) AS R FROM Orders GROUP BY CustomerId, Total "
				+ "UNION ALL SELECT 'x', '0', 0 FROM Other ORDER BY Size DESC");

			Assert.Equal(X.Query.Union.Types.All, query.Unions.Single().Type);
			// TOP is written in parentheses, CASE is wrapped in parentheses, and the cast type
			// name is uppercased.
			Assert.Equal("SELECT TOP (5) (CASE WHEN Total > 10 THEN 'big' ELSE 'small' END) AS [Size], CAST(Total AS NVARCHAR(20)) AS [T], "
				+ "ROW_NUMBER() OVER (PARTITION BY CustomerId ORDER BY Total DESC) AS [R] FROM Orders GROUP BY CustomerId, Total "
				+ "UNION ALL SELECT 'x', '0', 0 FROM Other ORDER BY Size DESC;", Write(query));
		}

		[Fact]
		public void Top_in_brackets_not_in_not_between_text_lists_and_date_functions_are_parsed_and_written_back()
		{
			var query = Parse("SELECT TOP (5) Id, DATEDIFF(day, At, GETDATE()) AS Age FROM t WHERE Code IN ('a', 'b') AND Id NOT IN (1, 2) AND Total NOT BETWEEN 1 AND 2");

			// NOT IN parses to its own NotIn node, while NOT BETWEEN becomes a Not around a
			// Between and is written back as NOT (...). DATEDIFF comes back lowercased, while
			// GETDATE keeps its case.
			Assert.Equal(new[] { typeof(X.In), typeof(X.NotIn), typeof(Not) }, ((And)query.Where).Operands.Select(o => o.GetType()));
			Assert.Equal("SELECT TOP (5) Id, datediff(day, At, GETDATE()) AS [Age] FROM t "
				+ "WHERE Code IN ('a' , 'b') AND Id NOT IN (1 , 2) AND NOT (Total BETWEEN 1 AND 2);", Write(query));
		}

		[Fact]
		public void Comparisons_bind_tighter_than_and()
		{
			// If AND bound tighter, the result would not be an And whose two operands are these
			// comparisons.
			var where = (And)Parse("SELECT a FROM t WHERE y = 2 AND z >= 3").Where;

			Assert.IsType<Equals>(where.Operands[0]);
			Assert.IsType<GreaterOrEquals>(where.Operands[1]);
		}

		[Fact]
		public void Expand_stars_lists_the_columns_of_the_tables_read()
		{
			var query = Parse("SELECT o.*, c.Name FROM dbo.Orders o JOIN dbo.Customers c ON c.Id = o.CustomerId");
			// The parsed table knows no columns until they are added here. ExpandStars then lists
			// those columns for o.* and keeps c.Name as it is.
			var orders = (X.Table)query.From.Item;
			orders.Name.Columns.Add(new Column { Name = "Id" });
			orders.Name.Columns.Add(new Column { Name = "CustomerId" });

			IEnumerable<string> Expanded() => Editor.GetQueryParser().ExpandStars(query, new MisaZo.Types.ConnectionString(), new Database("db")).Select(i => ((X.Column)i.Item).Prefix + "." + ((X.Column)i.Item).Name);

			Assert.Equal(new[] { "o.Id", "o.CustomerId", "c.Name" }, Expanded());

			// T-SQL names are not case-sensitive; a prefix that names no table expands to nothing
			query.SelectList[0].Item = new X.Column("O", "*");
			Assert.Equal(new[] { "o.Id", "o.CustomerId", "c.Name" }, Expanded());
			query.SelectList[0].Item = new X.Column("x", "*");
			Assert.Equal(new[] { "c.Name" }, Expanded());
		}

		[Fact]
		public void Statements_are_split_on_go_lines_but_not_in_strings_or_comments()
		{
			var parser = Editor.GetQueryParser();
			var script = "SELECT 1\nGO\nSELECT 'GO' -- GO\nGO\nSELECT /* GO */ 3";
			var statements = new List<string>();
			// GetStatement moves position past each statement and its GO line, so the loop ends
			// once the script is used up. GO inside a string or a comment does not split.
			for (var position = 0; position < script.Length;)
				statements.Add(parser.GetStatement(script, ref position).Trim());

			Assert.Equal(new[] { "SELECT 1", "SELECT 'GO' -- GO", "SELECT /* GO */ 3" }, statements);
		}

		[Fact]
		public void Table_parser_reads_column_types_nullability_identity_keys_and_defaults()
		{
			var table = new Table("T", new Schema("dbo"));
			var position = 0;
			var text = "(Id INT NOT NULL IDENTITY(1, 2), Name NVARCHAR(50) NULL CONSTRAINT DF_T_Name DEFAULT ('x'), Price DECIMAL(10, 2) NOT NULL, Code VARCHAR(MAX), PRIMARY KEY (Id), UNIQUE NONCLUSTERED (Code))";

			new TableParser().Parse(text, ref position, table);

			Assert.Equal(text.Length, position);
			// A column with neither NULL nor NOT NULL, as Code here, reads as not nullable, and
			// IDENTITY(1, 2) gives start 1 and step 2.
			Assert.Equal(new[] { "Id INT False", "Name NVARCHAR(50) True", "Price DECIMAL(10, 2) False", "Code VARCHAR(MAX) False" },
				table.Columns.Select(c => c.Name + " " + TELLAVEL.GoodSql.Data.Sql.Sql.Type(c.TypeWithLength) + " " + c.Nullable));
			Assert.Equal("Id 1 2", table.Identity.Column.Name + " " + table.Identity.Start + " " + table.Identity.Step);
			// PRIMARY KEY yields the PrimaryKey style and UNIQUE the Constraint style, each on a
			// single column.
			Assert.Equal(new[] { "PrimaryKey Id", "Constraint Code" }, table.Indexes.Select(i => i.Style + " " + i.Columns.Single().Column.Name));
		}

		[Fact]
		public void Expression_parser_reads_operators_members_lambdas_switches_and_functions()
		{
			var parser = new ExpressionParser();

			// Multiplication binds tighter than addition, so the sum's second operand is the
			// product 2 * c, and a leading minus applies to a alone.
			var sum = (Add)parser.Parse("a.B + 2 * c");
			Assert.Equal("a.B + 2 * c", sum.ToString());
			Assert.IsType<Property>(sum.Operands[0]);
			Assert.IsType<Multiply>(sum.Operands[1]);
			Assert.IsType<Minus>(((Add)parser.Parse("-a + 2")).Operands[0]);

			var where = (Where)parser.Parse("a.Items.Where(x => x.Price > 2)");
			Assert.Equal("x", where.VariableName);
			Assert.Equal("x.Price > 2", where.Predicate.ToString());

			// The switch is written back in upper case, with its braces and semicolons kept.
			var choice = (ISwitch)parser.Parse("switch k { case 1: \"one\"; default: \"many\"; }");
			Assert.Equal("SWITCH k {CASE 1: \"one\"; DEFAULT: \"many\";}", choice.ToString());

			var round = (Round)parser.Parse("ROUND(a.B, 2)");
			Assert.Equal(2, round.Decimals);
		}

		[Fact]
		public void Syntax_errors_are_reported_with_their_position()
		{
			var error = Assert.Throws<ParserException>(() => new ExpressionParser().Parse("a.B + (2 * "));
			// ParserException carries a position, which for this unfinished input the test expects
			// to be 3. An unclosed string literal also throws.
			Assert.Equal(3, error.Position);
			Assert.Throws<ParserException>(() => new ExpressionParser().Parse("\"open"));
		}
	}
}
