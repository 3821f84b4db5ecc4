namespace TELLAVEL.Databases.Service
{
	using System.Text.RegularExpressions;
	using TELLAVEL.GoodSql.Data.Sql;

	/// <summary> T-SQL name helpers. </summary>
	public static class Sql
	{
		/// <summary>
		/// Matches a CREATE keyword and the module name after it, with or without schema; the
		/// Schema and Name groups mark the span that gets replaced.
		/// </summary>
		private static readonly Regex _rgxProgObjectName = new Regex(Rgx.CreateProgObjectKeyword + @"\s+" + Rgx.IdentifierMaybeSchemaQualified, RegexOptions.IgnoreCase);

		/// <summary> The name in brackets: "a]b" gives "[a]]b]". </summary>
		public static string EscapeName(string name) => "[" + name?.Replace("]", "]]") + "]";

		/// <summary> The module text with the name after its CREATE replaced by <paramref name="schemaName"/>.<paramref name="name"/> (a module keeps the name it was created with). </summary>
		public static string FixProgObjectName(string definition, string schemaName, string name)
		{
			Match m = _rgxProgObjectName.Match(definition);
			if (!m.Success)
				return definition;

			// Replacement starts at the schema when the text has one, so the old schema is dropped
			// together with the old name.
			Group start = m.Groups["Schema"].Success ? m.Groups["Schema"] : m.Groups["Name"];
			Group end = m.Groups["Name"];
			return definition.Substring(0, start.Index)
				+ (schemaName != null ? EscapeName(schemaName) + "." : "") + EscapeName(name)
				+ definition.Substring(end.Index + end.Length);
		}
	}
}
