/*
 * Reads SQL Server type and server-login metadata from the catalog views and builds T-SQL scripts
 * that create, rename, drop and alter logins and their server-role memberships. System types are
 * fetched through a dictionary keyed by connection string and database, and the DbType-based
 * lookups resolve their names against that list. Save scripts pass one UserSaveContext through the
 * rename, alter and role steps in that order, all appending to its StringBuilder. Names are
 * doubled-bracket escaped for [identifiers] and doubled-quote escaped for N'...' literals. The
 * class also declares regexes for parsing CREATE/ALTER headers and object references, DbType
 * groups, and context holders for table scripting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TELLAVEL.Databases.Objects;
using TELLAVEL.Databases.Service;
using TELLAVEL.GoodSql.Data.Interfaces;
using TELLAVEL.GoodSql.Objects;
using MisaZo;
using MisaZo.Enums;
using MisaZo.Helpers;
using MisaZo.Types;

namespace TELLAVEL.GoodSql.Data.Sql
{
	public partial class SqlServerEditor : Base, IDatabaseEditor
	{
		public IEnumerable<SystemType> GetSystemTypes(ConnectionString connectionString, Database databaseInfo)
		{
			// The catalog query runs inside the factory passed to GetByKeyOrAdd on _systemTypes,
			// keyed by a Tuple of both arguments. Tuple equality compares components with Equals,
			// so reuse of an entry depends on how ConnectionString and Database compare.
			return _systemTypes.GetByKeyOrAdd(new Tuple<ConnectionString, Database>(connectionString, databaseInfo), () =>
			{
				var res = new List<SystemType>();

				// is_user_defined = 0 keeps only built-in types, and the schema join supplies the
				// schema name that sys.types lacks.
				ExecuteReader(connectionString, databaseInfo, @"
		SELECT t.*, s.name AS schema_name
			FROM sys.types AS t
				JOIN sys.schemas AS s ON s.schema_id = t.schema_id
			WHERE is_user_defined = 0", dr =>
				{
					while (dr.Read())
						res.Add(new SystemType
						{
							Id = dr.G<int>("user_type_id").Value,
							Name = dr.GC<string>("name"),
							System = true,
							Schema = new Schema
							{
								Id = dr.G<int>("schema_id").Value,
								Name = dr.GC<string>("schema_name")
							}
						});
				});

				return res;
			});
		}

		public string GetTypeString(TypeDefinition typeWithLength) => Sql.Type(typeWithLength);

		/// <summary>
		/// Maps a DbType to a SQL Server type name only: the SystemType carries just Name, with no
		/// Id or Schema. Byte and SByte both give tinyint, and Double and Single both give float.
		/// Any DbType not listed, such as Currency or UInt32, throws NotImplementedException.
		/// </summary>
		public TypeDefinition GetSystemType(DbType builtinType)
		{
			string type;
			switch (builtinType)
			{
				case DbType.Boolean:
					type = "bit";
					break;
				case DbType.Byte:
				case DbType.SByte:
					type = "tinyint";
					break;
				case DbType.Int16:
					type = "smallint";
					break;
				case DbType.Int32:
					type = "int";
					break;
				case DbType.Int64:
					type = "bigint";
					break;
				case DbType.Decimal:
					type = "decimal";
					break;
				case DbType.Double:
				case DbType.Single:
					type = "float";
					break;
				case DbType.Guid:
					type = "uniqueidentifier";
					break;
				case DbType.AnsiString:
					type = "varchar";
					break;
				case DbType.String:
					type = "nvarchar";
					break;
				case DbType.DateTime:
					type = "datetime";
					break;
				case DbType.DateTime2:
					type = "datetime2";
					break;
				case DbType.DateTimeOffset:
					type = "datetimeoffset";
					break;
				case DbType.Date:
					type = "date";
					break;
				case DbType.Time:
					type = "time";
					break;
				case DbType.Binary:
					type = "varbinary";
					break;
				case DbType.Xml:
					type = "xml";
					break;
				case DbType.StringFixedLength:
					type = "nchar";
					break;
				case DbType.AnsiStringFixedLength:
					type = "char";
					break;
				default:
					throw new NotImplementedException();
			}

			return new TypeDefinition
			{
				Type = new SystemType
				{
					Name = type
				}
			};
		}

		/// <summary>
		/// Turns the bare name into the catalog entry, e.g. Int32 gives "int", which is replaced by
		/// the cached SystemType named "int" with its Id and Schema. The name match is exact and
		/// case-sensitive, and First throws InvalidOperationException when no type has that name.
		/// </summary>
		public TypeDefinition GetSystemType(ConnectionString connectionString, Database database, DbType builtinType)
		{
			var res = GetSystemType(builtinType);

			res.Type = GetSystemTypes(connectionString, database).First(t => t.Name == res.Type.Name);

			return res;
		}

		public IEnumerable<UserType> GetUserTypes(ConnectionString connectionString, Database databaseInfo)
		{
			// Unlike system types, user types go through no cache, so each call queries the server
			// again.
			var res = new List<UserType>();

			ExecuteReader(connectionString, databaseInfo, @"
		SELECT t.*, s.name AS schema_name
			FROM sys.types AS t
				JOIN sys.schemas AS s ON s.schema_id = t.schema_id
			WHERE is_user_defined = 1",
				dr =>
				{
					while (dr.Read())
						res.Add(new UserType
						{
							Id = dr.G<int>("user_type_id").Value,
							Name = dr.GC<string>("name"),
							System = false,
							TableType = dr.G<bool>("is_table_type").Value,
							Schema = new Schema
							{
								Id = dr.G<int>("schema_id").Value,
								Name = dr.GC<string>("schema_name")
							}
						});
				});
			return res;
		}

		public IEnumerable<Role> GetServerRoles(ConnectionString connectionString)
		{
			var res = new List<Role>();
			// type 'R' selects server roles. This ExecuteReader call takes no database, so the
			// query is not tied to one.
			ExecuteReader(connectionString, @"
SELECT *
	FROM sys.server_principals
	WHERE type = 'R';",
				dr =>
				{
					while (dr.Read())
						res.Add(new Role
						{
							Id = dr.G<int>("principal_id").Value,
							Name = dr.GC<string>("name"),
						});
				});

			return res;
		}

		public User GetUser(ConnectionString connectionString, User user)
		{
			User res = null;
			// Two result sets are read from one batch: the login row, then the server roles it is
			// a member of. If no principal matches, res stays null and null is returned.
			ExecuteReader(connectionString, $@"
SELECT *
	FROM sys.server_principals
	WHERE principal_id = {user.Id}; 

SELECT r.principal_id, r.name
	FROM sys.server_role_members AS ur
		INNER JOIN sys.server_principals AS r 
			ON r.principal_id = ur.role_principal_id
	WHERE member_principal_id = {user.Id};",
				dr =>
				{
					while (dr.Read())
					{
						res = new User
						{
							Id = dr.G<int>("principal_id").Value,
							Name = dr.GC<string>("name"),
							AuthType = dr.GC<string>("type") == "S" ? DatabaseAuthType.DBLogin : DatabaseAuthType.OS,
							DefaultDatabase = new Database(dr.GC<string>("default_database_name")),
						};
					}

					// Moves the reader from the login row to the role rows. Without it, the second
					// loop would read nothing more from the first set.
					dr.NextResult();

					while (dr.Read())
					{
						res.Roles.Add(new Role
						{
							Id = dr.G<int>("principal_id").Value,
							Name = dr.GC<string>("name"),
						});
					}
				});

			return res;
		}

		public IEnumerable<User> GetUsers(ConnectionString connectionString)
		{
			var res = new List<User>();
			ExecuteReader(connectionString, @"
SELECT *
	FROM sys.server_principals
	WHERE type IN ('U', 'G', 'S');",
				dr =>
				{
					while (dr.Read())
					{
						res.Add(new User
						{
							Id = dr.G<int>("principal_id").Value,
							Name = dr.GC<string>("name"),
							AuthType = dr.GC<string>("type") == "S" ? DatabaseAuthType.DBLogin : DatabaseAuthType.OS
						});
					}
				});

			return res;
		}


		/// <summary>
		/// Example: a DBLogin named app with password it's, default database db and
		/// enforcePasswordPolicy false gives CREATE LOGIN [app] WITH PASSWORD=N'it''s',
		/// DEFAULT_DATABASE=[db], CHECK_POLICY=OFF; followed by one sp_addsrvrolemember call per
		/// role.
		/// </summary>
		public string GetUserCreateScript(User user, bool enforcePasswordPolicy)
		{
			var sb = new StringBuilder();

			sb.AppendFormatEx(@"
CREATE LOGIN [{name}]", new Dictionary<string, object>
			{
				{ "name", EscapeIdentifier(user.Name) }
			});

			if (user.AuthType == DatabaseAuthType.OS)
				sb.Append(@"
	FROM WINDOWS");

			var first = true;

			// PASSWORD is appended before any other option because CREATE LOGIN expects it first
			// in the WITH list.
			if (user.AuthType == DatabaseAuthType.DBLogin)
				GetUserCreateScript_AppendWith(user, sb, ref first, "PASSWORD=N'{0}'", EscapeLiteral(user.Password));

			// user.DefaultDatabase is dereferenced unconditionally, so it must be non-null for
			// every login.
			GetUserCreateScript_AppendWith(user, sb, ref first, "DEFAULT_DATABASE=[{0}]", EscapeIdentifier(user.DefaultDatabase.Name));

			// CHECK_POLICY applies only to SQL logins. When the policy is enforced, the option is
			// left out and the server default applies.
			if (!enforcePasswordPolicy && user.AuthType == DatabaseAuthType.DBLogin)
				GetUserCreateScript_AppendWith(user, sb, ref first, $"CHECK_POLICY=OFF");

			// Closes CREATE LOGIN so the role EXEC statements that follow run as separate
			// statements.
			sb.Append(@";
");

			foreach (var role in user.Roles)
				GetUserScript_Roles_New(sb, user, role);

			return sb.ToString();
		}

		public string GetRenameScript(User user, string newName)
		{
			var sb = new StringBuilder();

			// Example: renaming a]b to c gives ALTER LOGIN [a]]b] WITH NAME=[c];
			sb.AppendFormat(@"ALTER LOGIN [{0}] WITH NAME=[{1}];", EscapeIdentifier(user.Name), EscapeIdentifier(newName));

			return sb.ToString();
		}

		public string GetUserDropScript(User user) => $"DROP LOGIN [{EscapeIdentifier(user.Name)}];";

		public string GetUserSaveScript(User original, User edited)
		{
			// PasswordDifferent is true when a password is newly set, or when an existing one
			// differs ordinally, which includes the edited one being cleared. Empty to empty gives
			// false. DefaultDatabaseDifferent requires an edited database, so clearing it never
			// produces an ALTER.
			var context = new UserSaveContext
			{
				Original = original,
				Edited = edited,
				PasswordDifferent = string.IsNullOrEmpty(original.Password) && !string.IsNullOrEmpty(edited.Password) || !string.IsNullOrEmpty(original.Password) && !string.Equals(original.Password, edited.Password, StringComparison.Ordinal),
				DefaultDatabaseDifferent = edited.DefaultDatabase != null && !string.Equals(original.DefaultDatabase?.Name, edited.DefaultDatabase.Name, StringComparison.InvariantCultureIgnoreCase)
			};

			// The rename is emitted first, so the later ALTER and role statements can refer to
			// Edited.Name, which exists only once the rename has run.
			GetUserSaveScript_Name(context);

			if (context.PasswordDifferent || context.DefaultDatabaseDifferent)
				GetUserSaveScript_Alter(context);


			GetUserSaveScript_Roles(context);

			return context.StringBuilder.ToString();
		}

		void GetUserSaveScript_Name(UserSaveContext context)
		{
			// The comparison ignores case, so changing only the letter case of a name emits no
			// rename.
			if (!string.Equals(context.Original.Name, context.Edited.Name, StringComparison.InvariantCultureIgnoreCase))
				context.StringBuilder.Append(GetRenameScript(context.Original, context.Edited.Name));
		}

		void GetUserSaveScript_Alter(UserSaveContext context)
		{
			// One ALTER LOGIN carries both options. With both changed, the output is ALTER LOGIN
			// [n] WITH PASSWORD=N'x', DEFAULT_DATABASE=[d]. With only the database changed, the
			// WITH keyword comes from the DEFAULT_DATABASE format.
			context.StringBuilder
							.AppendFormatEx(@"
ALTER LOGIN [{name}]", new Dictionary<string, object>
							{
								{ "name", EscapeIdentifier(context.Edited.Name) }
							});

			if (context.PasswordDifferent)
				context.StringBuilder
							.AppendFormatEx(@"
	WITH PASSWORD=N'{password}'", new Dictionary<string, object>
							{
								{ "password", EscapeLiteral(context.Edited.Password) }
							});

			if (context.DefaultDatabaseDifferent)
				context.StringBuilder.AppendFormat(context.PasswordDifferent ? ", DEFAULT_DATABASE=[{0}]" : @"
	WITH DEFAULT_DATABASE=[{0}]", EscapeIdentifier(context.Edited.DefaultDatabase.Name));
		}

		void GetUserSaveScript_Roles(UserSaveContext context)
		{
			// Finds the role differences with a working copy of the edited roles. Each original
			// role missing from the copy is dropped, and each one present is removed from the
			// copy, so what is left is the set to add. Example: original {A,B} and edited {B,C}
			// drop A and add C. Matching uses Role's Equals through Contains and Remove.
			var editedRoles = new List<Role>(context.Edited.Roles);

			foreach (var originalRole in context.Original.Roles)
			{
				if (!editedRoles.Contains(originalRole))
					GetUserSaveScript_Roles_Drop(context, originalRole);
				else
					editedRoles.Remove(originalRole);
			}

			foreach (var editedRoleToAdd in editedRoles)
				GetUserScript_Roles_New(context.StringBuilder, context.Edited, editedRoleToAdd);
		}

		/// <summary>
		/// Both names go inside N'...' string literals, so they are literal-escaped rather than
		/// bracket-escaped.
		/// </summary>
		void GetUserScript_Roles_New(StringBuilder sb, User user, Role role) => sb
			.AppendFormatEx(@"
EXEC master..sp_addsrvrolemember 
	@loginame = N'{user}', 
	@rolename = N'{role}'", new Dictionary<string, object>
			{
				{"user", EscapeLiteral(user.Name)},
				{"role", EscapeLiteral(role.Name)}
			});

		/// <summary>
		/// Uses Edited.Name because any rename has already been emitted earlier in the same script.
		/// </summary>
		void GetUserSaveScript_Roles_Drop(UserSaveContext context, Role role) => context.StringBuilder
			.AppendFormatEx(@"
EXEC master..sp_dropsrvrolemember 
	@loginame = N'{user}', 
	@rolename = N'{role}'", new Dictionary<string, object>
			{
				{"user", EscapeLiteral(context.Edited.Name)},
				{"role", EscapeLiteral(role.Name)}
			});
		
		/// <summary>
		/// The ref flag is shared across calls, so only the first option is prefixed with WITH and
		/// later ones with a comma. format follows String.Format rules, so a literal option such as
		/// CHECK_POLICY=OFF must contain no braces.
		/// </summary>
		private void GetUserCreateScript_AppendWith(User user, StringBuilder sb, ref bool first, string format, params object[] arguments)
		{
			if (first)
			{
				sb.Append(@"
	WITH
		");

				first = false;
			}
			else
				sb.Append(@",
		");

			sb.AppendFormat(format, arguments);
		}

		/// <summary>
		/// Doubling single quotes keeps a value inside an N'...' literal, e.g. it's becomes it''s.
		/// A null value is returned as null.
		/// </summary>
		private static string EscapeLiteral(string value) => value?.Replace("'", "''");

		/// <summary>
		/// Doubling ] keeps a name inside [ ] delimiters, e.g. a]b becomes a]]b. A null value is
		/// returned as null.
		/// </summary>
		private static string EscapeIdentifier(string value) => value?.Replace("]", "]]");

		private readonly Dictionary<Tuple<ConnectionString, Database>, IEnumerable<SystemType>> _systemTypes =
			new Dictionary<Tuple<ConnectionString, Database>, IEnumerable<SystemType>>();

		private static readonly HashSet<string> _systemDBNames = new HashSet<string> { "master", "model", "tempdb", "msdb" };

		private static readonly HashSet<string> _systemSchemaNames = new HashSet<string> { "INFORMATION_SCHEMA", "sys" };

		private static readonly Regex _rgxIdentifierPrecise = new Regex(Rgx.IdentifierPrecise, RegexOptions.IgnoreCase);

		/// <summary>
		/// The lookahead means the match covers only the word CREATE, and only when whitespace and
		/// one of the Rgx.ProgObjectTypeKeywords follow.
		/// </summary>
		private static readonly Regex _rgxCreateAlter = new Regex(
			"CREATE" + RegexHelper.PositiveLookAhead(RegexHelper.OneOrMore(@"\s") + Rgx.ProgObjectTypeKeywords),
			RegexOptions.IgnoreCase);

		/// <summary>
		/// Matches a CREATE or ALTER PROCEDURE header: the name, an optional parenthesised or bare
		/// list of comma-separated parameters, then AS.
		/// </summary>
		private static readonly Regex _rgxStoredProcParams = new Regex(
			RegexHelper.Group(RegexHelper.OR("CREATE", "ALTER"))
			+ Rgx.WhiteSpacesOrComments + "PROCEDURE" + Rgx.WhiteSpacesOrComments
			+ Rgx.IdentifierMaybeSchemaQualified
			+ RegexHelper.Group(RegexHelper.OR(
				Rgx.WhiteSpacesOrComments,
				Rgx.WhiteSpacesOrCommentsMaybe + RegexHelper.Text("(") + Rgx.WhiteSpacesOrCommentsMaybe))
			+ RegexHelper.ZeroOrOne(RegexHelper.Group(
				Rgx.StoredProcParameter
				+ RegexHelper.ZeroOrMore(RegexHelper.Group(
					Rgx.WhiteSpacesOrCommentsMaybe + RegexHelper.Text(",") + Rgx.WhiteSpacesOrCommentsMaybe + Rgx.StoredProcParameter))))
			+ Rgx.WhiteSpacesOrCommentsMaybe
			+ RegexHelper.ZeroOrOne(RegexHelper.Group(RegexHelper.Text(")") + Rgx.WhiteSpacesOrCommentsMaybe))
			+ RegexHelper.Text("AS"),
			RegexOptions.IgnoreCase);

		/// <summary>
		/// Same shape as the procedure pattern, but for FUNCTION headers, ending at RETURNS instead
		/// of AS.
		/// </summary>
		private static readonly Regex _rgxFunctionParams = new Regex(
			RegexHelper.Group(RegexHelper.OR("CREATE", "ALTER"))
			+ Rgx.WhiteSpacesOrComments + "FUNCTION" + Rgx.WhiteSpacesOrComments
			+ Rgx.IdentifierMaybeSchemaQualified
			+ Rgx.WhiteSpacesOrCommentsMaybe
			+ RegexHelper.ZeroOrOne(RegexHelper.Group(RegexHelper.Text("(") + Rgx.WhiteSpacesOrComments))
			+ RegexHelper.ZeroOrOne(RegexHelper.Group(
				Rgx.StoredProcParameter
				+ RegexHelper.ZeroOrMore(RegexHelper.Group(
					Rgx.WhiteSpacesOrCommentsMaybe + RegexHelper.Text(",") + Rgx.WhiteSpacesOrCommentsMaybe + Rgx.StoredProcParameter))))
			+ Rgx.WhiteSpacesOrCommentsMaybe
			+ RegexHelper.ZeroOrOne(RegexHelper.Group(RegexHelper.Text(")") + Rgx.WhiteSpacesOrCommentsMaybe))
			+ RegexHelper.Text("RETURNS"),
			RegexOptions.IgnoreCase);

		/// <summary>
		/// Matches CREATE or ALTER TRIGGER name ON target, capturing both the trigger name and the
		/// object it is attached to.
		/// </summary>
		private static readonly Regex _rgxTriggerHeader = new Regex(
			RegexHelper.Group(RegexHelper.OR("CREATE", "ALTER"))
			+ Rgx.WhiteSpacesOrComments + "TRIGGER" + Rgx.WhiteSpacesOrComments
			+ Rgx.IdentifierMaybeSchemaQualified
			+ Rgx.WhiteSpacesOrComments + "ON" + Rgx.WhiteSpacesOrComments
			+ Rgx.IdentifierMaybeSchemaQualified,
			RegexOptions.IgnoreCase);

		/// <summary>
		/// Finds table or view names after FROM, JOIN, INTO, INSERT, UPDATE or DELETE, excluding
		/// names followed by "(" (function calls). The lookbehind skips trigger event lists such as
		/// AFTER INSERT or INSERT, UPDATE. INSERT INTO t and DELETE FROM t each match once, through
		/// INTO and FROM.
		/// </summary>
		private static readonly Regex _rgxProgObjectTablesAndViews = new Regex(
			RegexHelper.NegativeLookBehind(RegexHelper.OR(
				"AFTER" + Rgx.WhiteSpacesOrComments,
				"OF" + Rgx.WhiteSpacesOrComments,
				"INSERT" + Rgx.WhiteSpacesOrCommentsMaybe + "," + Rgx.WhiteSpacesOrCommentsMaybe,
				"UPDATE" + Rgx.WhiteSpacesOrCommentsMaybe + "," + Rgx.WhiteSpacesOrCommentsMaybe))
			+ RegexHelper.Group(RegexHelper.OR(
				"FROM",
				"JOIN",
				"INTO",
				"INSERT" + RegexHelper.NegativeLookAhead(Rgx.WhiteSpacesOrComments + "INTO"),
				"UPDATE",
				"DELETE" + RegexHelper.NegativeLookAhead(Rgx.WhiteSpacesOrComments + "FROM")))
			+ Rgx.WhiteSpacesOrComments
			+ Rgx.IdentifierMaybeSchemaQualified
			+ RegexHelper.NegativeLookAhead(Rgx.WhiteSpacesOrCommentsMaybe + RegexHelper.Text("(")),
			RegexOptions.IgnoreCase);

		/// <summary>
		/// Matches a name after FROM or JOIN that is followed by "(", which is the case
		/// _rgxProgObjectTablesAndViews excludes.
		/// </summary>
		private static readonly Regex _rgxProgObjectTableFunctions = new Regex(
			RegexHelper.Group(RegexHelper.OR("FROM", "JOIN"))
			+ Rgx.WhiteSpacesOrComments
			+ Rgx.IdentifierMaybeSchemaQualified
			+ Rgx.WhiteSpacesOrCommentsMaybe
			+ RegexHelper.Text("("),
			RegexOptions.IgnoreCase);

		private static readonly Regex _rgxProgObjectExecProc = new Regex(
			"EXEC" + RegexHelper.OneOrMore(@"\s") + Rgx.IdentifierMaybeSchemaQualified,
			RegexOptions.IgnoreCase);

		/// <summary>
		/// Three groups of DbType values: integer types, date/time types and string types. Byte is
		/// not in the integer group, though SByte is.
		/// </summary>
		private static readonly DbType[][] _convertibelTypeGroups =
		{
			new[] { DbType.SByte, DbType.Int16, DbType.Int32, DbType.Int64 },
			new[] { DbType.Date, DbType.DateTime, DbType.DateTime2, DbType.Time, DbType.DateTimeOffset },
			new[] { DbType.String, DbType.StringFixedLength, DbType.AnsiString, DbType.AnsiStringFixedLength }
		};

		private class TCContext
		{
			public Table Table;
			public TableCreateOptions Options;
			public readonly StringBuilder StringBuilder = new StringBuilder();
		}

		private class TSContext
		{
			public Table Original;
			public Table Edited;
			public TableCompareOptions Options;
			public StringBuilder StringBuilder;
			public ICodeWriter CodeWriter;
			/// <summary>
			/// Collects indexes and constraints dropped from the original table during a compare.
			/// </summary>
			public readonly List<Index> DroppedOriginalIndexes = new List<Index>();
			public readonly List<ConstraintBase> DroppedOriginalConstrains = new List<ConstraintBase>();
		}

		private class UserSaveContext
		{
			public User Original;
			public User Edited;
			public bool PasswordDifferent;
			public bool DefaultDatabaseDifferent;
			/// <summary>
			/// Created with each context, so every save script starts from an empty builder.
			/// </summary>
			public readonly StringBuilder StringBuilder = new StringBuilder();
		}
	}
}
