using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using MisaZo.Types;
using TELLAVEL.Databases.Objects;
using TELLAVEL.GoodSql.Win.Forms.Controls;

namespace TELLAVEL.GoodSql.Win.Forms.Sql.Controls
{
	/// <summary>
	/// The T-SQL editor: keywords not case-sensitive, -- line comments, and auto-completion of the objects the editor reads:
	/// tables, views, synonyms and table functions after FROM, JOIN, INTO, UPDATE; procedures after EXEC;
	/// elsewhere keywords, scalar and aggregate functions, and after "alias." the columns of the table the alias names.
	/// </summary>
	public class SqlTextBox : DBTextBoxBase
	{
		/// <summary>
		/// Offered as choices and treated as keywords; also used to filter aliases and table names.
		/// </summary>
		private static readonly string[] _keywords =
		{
			"ADD", "ALL", "ALTER", "AND", "ANY", "AS", "ASC", "BEGIN", "BETWEEN", "BREAK", "BY", "CASCADE", "CASE", "CAST", "CATCH", "CHECK",
			"CLOSE", "COLUMN", "COMMIT", "CONSTRAINT", "CONTINUE", "CONVERT", "CREATE", "CROSS", "CURSOR", "DATABASE", "DEALLOCATE",
			"DECLARE", "DEFAULT", "DELETE", "DESC", "DISTINCT", "DROP", "ELSE", "END", "EXCEPT", "EXEC", "EXECUTE", "EXISTS", "FETCH",
			"FOREIGN", "FROM", "FULL", "FUNCTION", "GO", "GROUP", "HAVING", "IDENTITY", "IF", "IN", "INDEX", "INNER", "INSERT", "INTERSECT",
			"INTO", "IS", "JOIN", "KEY", "LEFT", "LIKE", "NOCOUNT", "NOLOCK", "NOT", "NULL", "OFF", "ON", "OPEN", "OR", "ORDER", "OUTER",
			"OUTPUT", "OVER", "PARTITION", "PRIMARY", "PRINT", "PROCEDURE", "RAISERROR", "REFERENCES", "RETURN", "RETURNS", "RIGHT",
			"ROLLBACK", "SCHEMA", "SELECT", "SET", "TABLE", "THEN", "THROW", "TO", "TOP", "TRAN", "TRANSACTION", "TRIGGER", "TRUNCATE", "TRY",
			"UNION", "UNIQUE", "UPDATE", "USE", "VALUES", "VIEW", "WHEN", "WHERE", "WHILE", "WITH",
		};

		/// <summary>
		/// Words after which a table-like object is named. APPLY is recognised here, though it is
		/// not among the offered keywords.
		/// </summary>
		private static readonly HashSet<string> _tableKeywords = new HashSet<string> { "FROM", "JOIN", "INTO", "UPDATE", "TABLE", "APPLY" };

		private static readonly HashSet<string> _procedureKeywords = new HashSet<string> { "EXEC", "EXECUTE" };

		/// <summary> The last word before a dotted name that ends at the match's start (searched right to left). </summary>
		private static readonly Regex _keywordBeforeRegex = new Regex(@"\b(?<Keyword>[A-Za-z]+)\s+(?:[\w@#$\[\]]+\s*\.\s*)*\G", RegexOptions.RightToLeft);

		public SqlTextBox()
		{
			// Offered everywhere keywords are, alongside the keywords.
			GlobalKeywords.AddRange(new[] { "GETDATE", "ISNULL", "COALESCE", "COUNT", "SUM", "MIN", "MAX", "AVG", "LEN", "SUBSTRING", "DATEADD", "DATEDIFF" });
			// the built-in types: a typed INT stays INT (the first choice that holds what is typed is the one taken)
			GlobalKeywords.AddRange(new[] { "BIGINT", "BIT", "CHAR", "DATE", "DATETIME", "DATETIME2", "DECIMAL", "FLOAT", "INT", "MONEY", "NCHAR", "NUMERIC", "NVARCHAR",
				"REAL", "SMALLINT", "TIME", "TINYINT", "UNIQUEIDENTIFIER", "VARBINARY", "VARCHAR", "XML" });
		}

		/// <summary>
		/// The name before a dot, with brackets or without; Identifier excludes the brackets, so
		/// "[My Table]." gives "My Table".
		/// </summary>
		protected override Regex PrecedingIdentifierRegex { get; } = new Regex(@"(?:\[(?<Identifier>[^\]]+)\]|(?<Identifier>[\w@#$]+))\s*\.\s*", RegexOptions.RightToLeft);

		/// <summary> A string, a line comment or a block comment; End is the closing quote or */ (a string or block comment still being typed has none). </summary>
		protected override Regex TextTokenRegex { get; } = new Regex(@"'(?:[^']|'')*(?<End>')?|--[^\n]*|/\*(?:(?!\*/).)*(?<End>\*/)?", RegexOptions.Singleline);

		protected override Regex SymbolTokenRegex { get; } = new Regex(@"[(),;.=<>!+\-*/%&|^~]");

		protected override IEnumerable<string> Keywords => _keywords;

		protected override bool CaseSensitive => false;

		/// <summary>
		/// A plain dot asks for the members of the name before it.
		/// </summary>
		protected override bool IsForceAutoCompleteKey(Keys keyCode, Keys modifiers) => keyCode == Keys.OemPeriod && modifiers == Keys.None;

		protected override bool TryForceAutoCompleteSelf(Range<int> position) => false;

		/// <summary> A dot typed after a name offers what that name holds. </summary>
		protected override bool NeedForceAutoComplete(Range<int> position)
			=> position.End > 0 && position.End <= Text.Length && IsIdentifierChar(Text[position.End - 1]);

		/// <summary> Also the dot, once typed: the choices are read from the text that holds it (the dot's KeyDown comes before it is in the text). </summary>
		protected override bool IsAutoCompleteKey_SpecialChars(char keyChar) => keyChar == '@' || keyChar == '#' || keyChar == '_' || keyChar == '[' || keyChar == '.';

		protected override AutoCompleteResult CheckAutoComplete(string text, Keys keyCode, Keys modifiers, char keyChar, Range<int> range)
		{
			// Clamped, since the range may lie past the end of the text.
			var start = System.Math.Min(range.End, text.Length);
			var before = text.Substring(0, start);
			// A line comment has no End group, so it counts as open whenever it reaches the caret.
			if (TextTokenRegex.Matches(before).Cast<Match>().Any(m => m.Index + m.Length == start && !m.Groups["End"].Success))
				return null; // within a string or a comment: nothing there is a keyword or a name
			// Steps back over the word being typed, so the keyword search starts before it.
			while (start > 0 && IsIdentifierChar(text[start - 1]))
				start--;
			var word = new Range<int>(start);
			// Example: in "SELECT * FROM dbo.Ta", searching back from "Ta" skips "dbo." and finds
			// FROM. With no match the value is empty, so the general choices apply.
			var keyword = _keywordBeforeRegex.Match(text, start).Groups["Keyword"].Value.ToUpperInvariant();
			if (_tableKeywords.Contains(keyword))
				return CheckAutoComplete_DBObjects(text, word, null, (database, schema, _) =>
					AutoCompleteGetTables(database).Cast<SecureObjectBase>().Concat(AutoCompleteGetViews(database)).Concat(AutoCompleteGetSynonyms(database)).Concat(AutoCompleteGetFunctionsTable(database)));
			if (_procedureKeywords.Contains(keyword))
				return CheckAutoComplete_DBObjects(text, word, null, (database, schema, _) => AutoCompleteGetStoredProcs(database));
			// After "x." only the last name of the prefix is used to find a table's columns, so
			// "dbo.t." looks up "t".
			return CheckAutoComplete_DBObjects(text, word, Keywords,
				(database, schema, _) => AutoCompleteGetFunctionsScalar(database).Cast<SecureObjectBase>().Concat(AutoCompleteGetFunctionsAggregate(database)),
				getOtherChoicesNoPrefix: () => GetAliases(text).Select(alias => new AutoCompleteChoice(alias, "Alias")),
				getOtherObjectsAfterPrefix: prefix => GetAliasColumns(text, prefix.Last()));
		}

		/// <summary> The aliases the text gives its tables ("FROM|JOIN [schema.]table [AS] alias"): typed again, an alias is a choice of its own and stays as typed. </summary>
		private static IEnumerable<string> GetAliases(string text)
			=> Regex.Matches(text, @"\b(?:FROM|JOIN)\s+(?:(?:\[[^\]]+\]|\w+)\s*\.\s*)*(?:\[[^\]]+\]|\w+)\s+(?:AS\s+)?(?<Alias>\w+)", RegexOptions.IgnoreCase)
				.Cast<Match>().Select(m => m.Groups["Alias"].Value).Where(alias => !_keywords.Contains(alias.ToUpperInvariant())).Distinct();

		/// <summary> The columns of the table that the alias (or table name) stands for in the text: "FROM [schema.]table [AS] alias". </summary>
		private IEnumerable<ObjectBase> GetAliasColumns(string text, string alias)
		{
			// Example: "FROM dbo.Orders AS o" with alias "o" gives Schema dbo, Table Orders, Alias
			// o. Every bare word matches as well, so the loop filters.
			var match = Regex.Match(text, @"(?:(?:\[(?<Schema>[^\]]+)\]|(?<Schema>\w+))\s*\.\s*)?(?:\[(?<Table>[^\]]+)\]|(?<Table>\w+))(?:\s+(?:AS\s+)?(?<Alias>" + Regex.Escape(alias) + @"))?\b",
				RegexOptions.IgnoreCase);
			for (; match.Success; match = match.NextMatch())
			{
				var name = match.Groups["Table"].Value;
				// "SELECT o" also matches with Alias o, so keyword table names are skipped. A word
				// not followed by the alias counts only if it is the alias itself.
				if (!(match.Groups["Alias"].Success || name.Equals(alias, System.StringComparison.OrdinalIgnoreCase)) || _keywords.Contains(name.ToUpperInvariant()))
					continue;
				// A schema found in the text is taken from the editor's current database.
				var schema = match.Groups["Schema"].Success ? new Schema(match.Groups["Schema"].Value, Database) : null;
				// The first match naming a table the editor knows wins; unknown names are passed
				// over.
				var table = AutoCompleteGetTable(new Table(name, schema));
				if (table != null)
					return table.Columns;
			}
			return Enumerable.Empty<ObjectBase>();
		}

		protected override bool ProcessCommand_Comment()
		{
			// Each line of the selection gets a leading "--", the same prefix Uncomment removes.
			InsertBeforeEachLine("--", this.GetSelectionDirected());
			return true;
		}

		protected override bool ProcessCommand_Uncomment()
		{
			RemoveBeforeEachLine("--", this.GetSelectionDirected());
			return true;
		}

		/// <summary>
		/// @, # and $ count as part of names, so variables and temporary tables are whole words.
		/// </summary>
		private static bool IsIdentifierChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$';
	}
}
