// Stand-in for SQL Server: writes T-SQL expressions, queries and types as PostgreSQL.
using System.Globalization;
using System.Text;

namespace SqlServerStandIn;

/// <summary> What a translation reads from the running batch: variables, the current database, the error being handled. </summary>
interface ITranslationContext
{
    string Database { get; }
    int Spid { get; }
    /// <summary> The name as the database stores it: names compare without case, as under SQL Server's default collation. </summary>
    string Identifier(string name);
    object Variable(string name);
    SqlError CaughtError { get; }
    long RowCount { get; }
    int TranCount { get; }
    object Identity { get; }
}

/// <summary> A T-SQL type as PostgreSQL stores it, and as sys.columns gives it back. </summary>
record SqlType(string Pg, string Name, int MaxLength, int Precision, int Scale);

class Translator(ITranslationContext context)
{
    private static readonly HashSet<string> Keywords = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "NULL", "IS", "IN", "LIKE", "BETWEEN", "EXISTS", "AS", "ON", "JOIN", "INNER", "LEFT", "RIGHT",
        "FULL", "OUTER", "CROSS", "UNION", "ALL", "DISTINCT", "ORDER", "BY", "GROUP", "HAVING", "ASC", "DESC", "CASE", "WHEN", "THEN", "ELSE", "END",
        "INSERT", "INTO", "VALUES", "UPDATE", "SET", "DELETE", "DEFAULT", "OVER", "PARTITION", "WITH", "ESCAPE", "TABLE", "TRUNCATE", "ANY", "SOME",
        "EXCEPT", "INTERSECT", "OFFSET", "ROWS", "ROW", "FETCH", "NEXT", "ONLY", "FIRST", "USING", "RANGE", "UNBOUNDED", "PRECEDING", "FOLLOWING", "CURRENT",
    };

    private static readonly HashSet<string> TableHints = new(StringComparer.OrdinalIgnoreCase)
    {
        "NOLOCK", "READUNCOMMITTED", "READCOMMITTED", "ROWLOCK", "PAGLOCK", "TABLOCK", "TABLOCKX", "UPDLOCK", "HOLDLOCK", "XLOCK", "READPAST", "NOWAIT", "SERIALIZABLE",
    };

    private static readonly HashSet<string> PlainFunctions = new(StringComparer.OrdinalIgnoreCase)
    {
        "COUNT", "SUM", "MIN", "MAX", "AVG", "COALESCE", "NULLIF", "UPPER", "LOWER", "LTRIM", "RTRIM", "REPLACE", "SUBSTRING", "ABS", "ROUND", "FLOOR",
        "CEILING", "ROW_NUMBER", "RANK", "DENSE_RANK", "NTILE", "LAG", "LEAD", "CONCAT", "STRING_AGG", "LEFT", "RIGHT", "REVERSE", "POWER", "SQRT", "SIGN",
    };

    private static readonly HashSet<string> JoinWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "JOIN", "INNER", "LEFT", "RIGHT", "FULL", "CROSS", "OUTER", "WHERE", "GROUP", "ORDER", "HAVING", "UNION", "EXCEPT", "INTERSECT",
    };

    public static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

    public static string Literal(object value) => value switch
    {
        null or DBNull => "NULL",
        string s => "'" + s.Replace("'", "''") + "'",
        bool b => b ? "1" : "0",
        DateTime d => "'" + d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'::timestamp",
        byte[] bytes => "'\\x" + Convert.ToHexString(bytes) + "'::bytea",
        Guid g => "'" + g + "'::uuid",
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => "'" + value.ToString().Replace("'", "''") + "'",
    };

    /// <summary> The T-SQL type at the position (name, then a length or precision and scale in brackets); the position left after it. </summary>
    public static SqlType Type(List<Token> t, ref int i)
    {
        var name = t[i].Name.ToLowerInvariant();
        if (i + 2 < t.Count && t[i + 1].IsSymbol(".") && name is "sys" or "dbo")
        {
            i += 2;
            name = t[i].Name.ToLowerInvariant();
        }
        i++;
        var args = new List<string>();
        if (i < t.Count && t[i].IsSymbol("("))
        {
            for (i++; i < t.Count && !t[i].IsSymbol(")"); i++)
                if (!t[i].IsSymbol(","))
                    args.Add(t[i].Text.ToUpperInvariant());
            i++;
        }
        int Arg(int index, int otherwise) => index < args.Count && int.TryParse(args[index], out var n) ? n : otherwise;
        var max = args.Count > 0 && args[0] == "MAX";
        switch (name)
        {
            case "bit": return new SqlType("smallint", "bit", 1, 1, 0);
            case "tinyint": return new SqlType("smallint", "tinyint", 1, 3, 0);
            case "smallint": return new SqlType("smallint", "smallint", 2, 5, 0);
            case "int" or "integer": return new SqlType("integer", "int", 4, 10, 0);
            case "bigint": return new SqlType("bigint", "bigint", 8, 19, 0);
            case "decimal" or "numeric":
                var p = Arg(0, 18);
                var s = Arg(1, 0);
                return new SqlType($"numeric({p},{s})", name, p <= 9 ? 5 : p <= 19 ? 9 : p <= 28 ? 13 : 17, p, s);
            case "money": return new SqlType("numeric(19,4)", "money", 8, 19, 4);
            case "smallmoney": return new SqlType("numeric(10,4)", "smallmoney", 4, 10, 4);
            // Any precision argument is ignored, so float(24) and smaller stay double precision
            // here, while SQL Server stores them as real.
            case "float": return new SqlType("double precision", "float", 8, 53, 0);
            case "real": return new SqlType("real", "real", 4, 24, 0);
            case "date": return new SqlType("date", "date", 3, 10, 0);
            // The fractional-seconds argument of time, datetime2 and datetimeoffset is ignored, so
            // they always report scale 7, whereas SQL Server stores and reports the scale given.
            case "time": return new SqlType("time", "time", 5, 16, 7);
            case "datetime": return new SqlType("timestamp(3)", "datetime", 8, 23, 3);
            case "datetime2": return new SqlType("timestamp", "datetime2", 8, 27, 7);
            case "smalldatetime": return new SqlType("timestamp(0)", "smalldatetime", 4, 16, 0);
            case "datetimeoffset": return new SqlType("timestamptz", "datetimeoffset", 10, 34, 7);
            case "char" or "nchar":
                var length = Arg(0, 1);
                return new SqlType($"char({length})", name, name == "nchar" ? length * 2 : length, 0, 0);
            case "varchar" or "nvarchar":
                if (max)
                    return new SqlType("text", name, -1, 0, 0);
                length = Arg(0, 1);
                return new SqlType($"varchar({length})", name, name == "nvarchar" ? length * 2 : length, 0, 0);
            case "sysname": return new SqlType("varchar(128)", "nvarchar", 256, 0, 0);
            case "text" or "ntext": return new SqlType("text", name, 16, 0, 0);
            case "binary" or "varbinary": return new SqlType("bytea", name, max ? -1 : Arg(0, 1), 0, 0);
            case "image": return new SqlType("bytea", "image", 16, 0, 0);
            case "uniqueidentifier": return new SqlType("uuid", "uniqueidentifier", 16, 0, 0);
            case "xml": return new SqlType("xml", "xml", -1, 0, 0);
            default: throw new SqlError(2715, $"Column, parameter, or variable: Cannot find data type {name}.");
        }
    }

    /// <summary> A whole statement (a query, INSERT, UPDATE, DELETE) as PostgreSQL. </summary>
    public string Statement(List<Token> t)
    {
        if (t[0].Is("UPDATE"))
            return Update(t);
        if (t[0].Is("DELETE"))
            return Delete(t);
        if (t[0].Is("INSERT") && t.Count > 1 && !t[1].Is("INTO"))
            return "INSERT INTO " + Range(t, 1, t.Count, false);
        return Range(t, 0, t.Count, true);
    }

    public string Expression(List<Token> t, int a, int b) => Range(t, a, b, true);

    /// <summary> UPDATE alias SET … FROM table AS alias JOIN other ON c: PostgreSQL names the target, and takes the other tables and conditions in FROM and WHERE. </summary>
    private string Update(List<Token> t)
    {
        var from = IndexOf(t, 0, "FROM");
        var setAt = IndexOf(t, 0, "SET");
        if (from < 0 || setAt < 0)
            return Range(t, 0, t.Count, true);
        var where = IndexOf(t, from, "WHERE");
        var (target, others, conditions) = Joins(t, from + 1, where < 0 ? t.Count : where, t[1]);
        var sql = new StringBuilder("UPDATE " + target + " SET ");
        // SET columns take no table prefix in PostgreSQL
        var set = new List<Token>();
        for (var i = setAt + 1; i < from; i++)
        {
            if (i + 2 < from && t[i].IsName && t[i + 1].IsSymbol(".") && t[i + 2].IsName && (i == setAt + 1 || t[i - 1].IsSymbol(",")))
                i += 2;
            set.Add(t[i]);
        }
        sql.Append(Range(set, 0, set.Count, false));
        if (others.Count > 0)
            sql.Append(" FROM " + string.Join(", ", others));
        conditions.AddRange(where < 0 ? Array.Empty<string>() : new[] { "(" + Range(t, where + 1, t.Count, false) + ")" });
        if (conditions.Count > 0)
            sql.Append(" WHERE " + string.Join(" AND ", conditions));
        return sql.ToString();
    }

    /// <summary> DELETE [alias] FROM table [AS alias] JOIN other ON c WHERE w, as DELETE FROM table AS alias USING other WHERE c AND w. </summary>
    private string Delete(List<Token> t)
    {
        var from = IndexOf(t, 0, "FROM");
        if (from < 0)
            return "DELETE FROM " + Range(t, 1, t.Count, false);
        if (from == 1)
            return Range(t, 0, t.Count, false);
        var where = IndexOf(t, from, "WHERE");
        var (target, others, conditions) = Joins(t, from + 1, where < 0 ? t.Count : where, t[1]);
        if (where >= 0)
            conditions.Add("(" + Range(t, where + 1, t.Count, false) + ")");
        return "DELETE FROM " + target + (others.Count > 0 ? " USING " + string.Join(", ", others) : "")
            + (conditions.Count > 0 ? " WHERE " + string.Join(" AND ", conditions) : "");
    }

    /// <summary> The table of the alias, the other tables, and the join conditions of a FROM list of inner joins. </summary>
    private (string Target, List<string> Others, List<string> Conditions) Joins(List<Token> t, int a, int b, Token alias)
    {
        var items = new List<(string Table, string Alias)>();
        var conditions = new List<string>();
        var i = a;
        // Only comma lists and INNER JOIN are read here, whereas SQL Server also accepts outer
        // joins in the FROM of UPDATE and DELETE.
        while (i < b)
        {
            if (t[i].Is("INNER") || t[i].IsSymbol(","))
                i++;
            if (t[i].Is("JOIN"))
                i++;
            var start = i;
            if (t[i].IsSymbol("("))
                i = Close(t, i) + 1;
            else
                for (i++; i + 1 < b && t[i].IsSymbol("."); i += 2) { }
            var table = Range(t, start, i, false);
            if (i < b && t[i].Is("AS"))
                i++;
            var name = i < b && t[i].IsName && !t[i].Is("ON", "INNER", "JOIN") ? t[i++].Value : null;
            while (i < b && (t[i].Is("WITH") || t[i].IsSymbol("(")))
                while (i < b && !t[i++].IsSymbol(")")) { }
            items.Add((table, name));
            if (i < b && t[i].Is("ON"))
            {
                var on = ++i;
                var depth = 0;
                while (i < b && (depth > 0 || !t[i].Is("INNER", "JOIN") && !t[i].IsSymbol(",")))
                {
                    depth += t[i].IsSymbol("(") ? 1 : t[i].IsSymbol(")") ? -1 : 0;
                    i++;
                }
                conditions.Add("(" + Range(t, on, i, false) + ")");
            }
        }
        var aliasName = alias.Name;
        var target = items.FirstOrDefault(x => string.Equals(x.Alias, aliasName, StringComparison.OrdinalIgnoreCase));
        if (target.Table == null)
            target = items[0];
        var others = items.Where(x => x != target).Select(x => x.Table + (x.Alias != null ? " AS " + Quote(x.Alias) : "")).ToList();
        return (target.Table + (target.Alias != null ? " AS " + Quote(target.Alias) : ""), others, conditions);
    }

    /// <summary> Where the keyword first stands outside brackets, from the position on; -1 for nowhere. </summary>
    public static int IndexOf(List<Token> t, int from, string word)
    {
        var depth = 0;
        for (var i = from; i < t.Count; i++)
        {
            depth += t[i].IsSymbol("(") ? 1 : t[i].IsSymbol(")") ? -1 : 0;
            if (depth == 0 && t[i].Is(word))
                return i;
        }
        return -1;
    }

    public static int Close(List<Token> t, int open)
    {
        var depth = 0;
        for (var i = open; i < t.Count; i++)
        {
            depth += t[i].IsSymbol("(") ? 1 : t[i].IsSymbol(")") ? -1 : 0;
            if (depth == 0)
                return i;
        }
        throw new SqlError(102, "Incorrect syntax near '('.", 15);
    }

    /// <summary> Splits tokens a to b at their top-level commas. </summary>
    public static List<(int A, int B)> Split(List<Token> t, int a, int b)
    {
        var parts = new List<(int, int)>();
        var depth = 0;
        var start = a;
        for (var i = a; i < b; i++)
        {
            depth += t[i].IsSymbol("(") ? 1 : t[i].IsSymbol(")") ? -1 : 0;
            if (depth == 0 && t[i].IsSymbol(","))
            {
                parts.Add((start, i));
                start = i + 1;
            }
        }
        if (b > start)
            parts.Add((start, b));
        return parts;
    }

    /// <summary> Tokens a to b as PostgreSQL; a query (scope) has its TOP made a LIMIT at its end. </summary>
    private string Range(List<Token> t, int a, int b, bool scope)
    {
        var sql = new StringBuilder();
        string limit = null;
        var pendingOn = false;
        void Emit(string text)
        {
            if (sql.Length > 0 && !text.StartsWith(",") && !text.StartsWith(")") && !text.StartsWith(".") && sql[^1] != '(' && sql[^1] != '.')
                sql.Append(' ');
            sql.Append(text);
        }

        for (var i = a; i < b; i++)
        {
            var token = t[i];
            if (pendingOn && token.Kind == TokenKind.Word && JoinWords.Contains(token.Text))
            {
                Emit("ON TRUE");
                pendingOn = false;
            }
            switch (token.Kind)
            {
                case TokenKind.String:
                    Emit(Literal(token.Value));
                    continue;
                case TokenKind.Number:
                    Emit(token.Text);
                    continue;
                case TokenKind.Binary:
                    Emit("'\\x" + token.Value + "'::bytea");
                    continue;
                case TokenKind.Variable:
                    Emit(VariableValue(token.Text));
                    continue;
                case TokenKind.Symbol:
                    // Table hints such as NOLOCK are dropped with their brackets. SQL Server uses
                    // them to choose locking, but here PostgreSQL's own locking applies.
                    if (token.IsSymbol("(") && i + 1 < b && t[i + 1].Kind == TokenKind.Word && TableHints.Contains(t[i + 1].Text))
                    {
                        i = Close(t, i);
                        continue;
                    }
                    if (token.IsSymbol("("))
                    {
                        var close = Close(t, i);
                        Emit("(" + Range(t, i + 1, close, t[i + 1].Is("SELECT")) + ")");
                        i = close;
                        continue;
                    }
                    // A + becomes || only when a neighbouring token shows text (see IsText). SQL
                    // Server picks concatenation from the operands' types, so two text columns
                    // joined by + stay + here.
                    Emit(token.Text switch
                    {
                        "+" when IsText(t, i - 1, false) || IsText(t, i + 1, true) => "||",
                        "!<" => ">=",
                        "!>" => "<=",
                        "^" => "#",
                        _ => token.Text,
                    });
                    continue;
            }

            if (token.Is("SELECT") && scope && i + 1 < b)
            {
                Emit("SELECT");
                if (t[i + 1].Is("DISTINCT", "ALL"))
                    Emit(t[++i].Text.ToUpperInvariant());
                if (i + 1 < b && t[i + 1].Is("TOP"))
                {
                    i += 2;
                    if (t[i].IsSymbol("("))
                    {
                        var close = Close(t, i);
                        limit = Range(t, i + 1, close, false);
                        i = close;
                    }
                    else
                        limit = t[i].Kind == TokenKind.Variable ? VariableValue(t[i].Text) : t[i].Text;
                    if (i + 1 < b && t[i + 1].Is("PERCENT"))
                        throw new SqlError(50000, "TOP … PERCENT is not supported by the stand-in.");
                }
                continue;
            }
            if (token.Is("WITH") && i + 2 < b && t[i + 1].IsSymbol("(") && t[i + 2].Kind == TokenKind.Word && TableHints.Contains(t[i + 2].Text))
            {
                i = Close(t, i + 1);
                continue;
            }
            // The collation name is skipped, so COLLATE changes nothing here, whereas SQL Server
            // compares and sorts by the named collation.
            if (token.Is("COLLATE"))
            {
                i++;
                continue;
            }
            if (token.Is("CROSS", "OUTER") && i + 1 < b && t[i + 1].Is("APPLY"))
            {
                Emit(token.Is("CROSS") ? "CROSS JOIN LATERAL" : "LEFT JOIN LATERAL");
                pendingOn = token.Is("OUTER");
                i++;
                continue;
            }
            if (token.Is("CURRENT_TIMESTAMP"))
            {
                Emit("localtimestamp");
                continue;
            }
            if (token.Kind == TokenKind.Word && i + 1 < b && t[i + 1].IsSymbol("(") && (!token.IsName || !t[Math.Max(a, i - 1)].IsSymbol(".")) && Function(t, i, out var call, out var end))
            {
                Emit(call);
                i = end;
                continue;
            }
            if (token.Kind == TokenKind.Word && Keywords.Contains(token.Text))
            {
                Emit(token.Text.ToUpperInvariant());
                continue;
            }
            i = Name(t, i, b, Emit) - 1;
        }
        if (pendingOn)
            Emit("ON TRUE");
        if (limit != null)
            Emit("LIMIT " + limit);
        return sql.ToString();
    }

    /// <summary> Writes a (multi-part) name starting at i, quoted; a user function call with its arguments. Returns the index after it. </summary>
    private int Name(List<Token> t, int i, int b, Action<string> emit)
    {
        var parts = new List<string>();
        while (true)
        {
            if (i < b && t[i].IsSymbol("."))
                parts.Add("");
            else
            {
                parts.Add(t[i].IsSymbol("*") ? "*" : t[i].Name);
                i++;
            }
            if (i + 1 < b && t[i].IsSymbol(".") && (t[i + 1].IsName || t[i + 1].IsSymbol("*") || t[i + 1].IsSymbol(".")))
                i++;
            else
                break;
        }
        if (parts.Count >= 4)
            throw new SqlError(7202, $"Could not find server '{parts[0]}' in sys.servers. The stand-in reaches no linked server.");
        if (parts.Count == 3)
        {
            if (parts[0] != "" && !string.Equals(parts[0], context.Database, StringComparison.OrdinalIgnoreCase))
                throw new SqlError(50000, $"The stand-in reaches only the current database: '{parts[0]}' is not '{context.Database}'.");
            parts.RemoveAt(0);
            if (parts[0] == "")
                parts[0] = "dbo";
        }
        if (parts.Count == 2 && string.Equals(parts[0], "sys", StringComparison.OrdinalIgnoreCase))
            parts = parts.Select(p => p.ToLowerInvariant()).ToList();
        var name = string.Join(".", parts.Select(p => p == "*" || p == "" ? p : Quote(context.Identifier(p))));
        if (i < b && t[i].IsSymbol("("))
        {
            var close = Close(t, i);
            name += "(" + string.Join(", ", Split(t, i + 1, close).Select(x => Range(t, x.A, x.B, false))) + ")";
            i = close + 1;
        }
        emit(name);
        return i;
    }

    /// <summary> Whether the operand before or after a + is text (a string, a text variable, a cast to a character type, an error message). </summary>
    private bool IsText(List<Token> t, int i, bool after)
    {
        if (i < 0 || i >= t.Count)
            return false;
        var token = t[i];
        if (token.Kind == TokenKind.String)
            return true;
        if (token.Kind == TokenKind.Variable && !token.Text.StartsWith("@@"))
            return context.Variable(token.Text) is string;
        if (after && token.Is("CAST", "CONVERT", "ERROR_MESSAGE", "LTRIM", "RTRIM", "UPPER", "LOWER", "REPLACE", "SUBSTRING", "LEFT", "RIGHT"))
            return token.Is("CAST", "CONVERT") ? t.Skip(i).TakeWhile(x => !x.IsSymbol(")")).Any(x => x.Is("CHAR", "VARCHAR", "NCHAR", "NVARCHAR", "SYSNAME")) : true;
        if (!after && token.IsSymbol(")"))
        {
            var depth = 0;
            for (var j = i; j >= 0; j--)
            {
                depth += t[j].IsSymbol(")") ? 1 : t[j].IsSymbol("(") ? -1 : 0;
                if (depth == 0)
                    return j > 0 && IsText(t, j - 1, true);
            }
        }
        return false;
    }

    private string VariableValue(string name) => name.ToUpperInvariant() switch
    {
        "@@SPID" => context.Spid.ToString(),
        "@@VERSION" => Literal("Microsoft SQL Server 2019 (stand-in on PostgreSQL)"),
        "@@SERVERNAME" => Literal(Session.ServerName),
        "@@ROWCOUNT" => context.RowCount.ToString(),
        "@@TRANCOUNT" => context.TranCount.ToString(),
        "@@ERROR" => (context.CaughtError?.Number ?? 0).ToString(),
        "@@IDENTITY" => Literal(context.Identity),
        "@@FETCH_STATUS" => "-1",
        _ when name.StartsWith("@@") => throw new SqlError(137, $"Must declare the scalar variable \"{name}\"."),
        _ => Literal(context.Variable(name)),
    };

    /// <summary> A call of a T-SQL function at i, as PostgreSQL; false for a name that is no function the stand-in knows. </summary>
    private bool Function(List<Token> t, int i, out string call, out int end)
    {
        var open = i + 1;
        end = Close(t, open);
        var args = Split(t, open + 1, end);
        string Arg(int n) => Range(t, args[n].A, args[n].B, true);
        string All() => string.Join(", ", args.Select(x => Range(t, x.A, x.B, true)));
        var error = context.CaughtError;
        // Some calls do less than SQL Server: IDENT_CURRENT ignores its table, CHARINDEX ignores a
        // start position and CONVERT ignores a style, TRY_CAST and TRY_CONVERT fail as CAST does
        // instead of giving NULL, and ERROR_PROCEDURE is always NULL. DATEDIFF by any part but day
        // counts whole elapsed units, not boundaries crossed: from 10:59 to 11:01 by hour, SQL
        // Server gives 1 and this gives floor(2 / 60) = 0.
        call = t[i].Upper switch
        {
            "GETDATE" or "SYSDATETIME" => "localtimestamp",
            "GETUTCDATE" or "SYSUTCDATETIME" => "(now() AT TIME ZONE 'utc')",
            "ISNULL" => $"coalesce({All()})",
            "LEN" => $"length(rtrim({Arg(0)}))",
            "DATALENGTH" => $"octet_length({Arg(0)})",
            "NEWID" => "gen_random_uuid()",
            "SCOPE_IDENTITY" or "IDENT_CURRENT" => Literal(context.Identity),
            "OBJECT_ID" => $"sys.object_id({All()})",
            "SCHEMA_NAME" => $"sys.schema_name({All()})",
            "SCHEMA_ID" => $"sys.schema_id({All()})",
            "DB_NAME" => "current_database()",
            "DB_ID" when args.Count == 1 => $"(SELECT oid::int FROM pg_database WHERE lower(datname) = lower({Arg(0)}))",
            "DB_ID" => "(SELECT oid::int FROM pg_database WHERE datname = current_database())",
            "SUSER_SNAME" when args.Count == 1 => $"(SELECT rolname::text FROM pg_roles WHERE oid = ({Arg(0)})::oid)",
            "SUSER_SNAME" or "SUSER_NAME" or "USER_NAME" => "current_user",
            "SERVERPROPERTY" => ServerProperty(t[args[0].A].Value),
            "CHARINDEX" => $"strpos({Arg(1)}, {Arg(0)})",
            "IIF" => $"(CASE WHEN {Arg(0)} THEN {Arg(1)} ELSE {Arg(2)} END)",
            "YEAR" or "MONTH" or "DAY" => $"extract({t[i].Text} FROM {Arg(0)})::int",
            "DATEPART" => $"extract({DatePart(t[args[0].A].Text)} FROM {Arg(1)})::int",
            "DATEADD" => $"({Arg(2)} + ({Arg(1)}) * interval '1 {DatePart(t[args[0].A].Text)}')",
            "DATEDIFF" => DatePart(t[args[0].A].Text) == "day"
                ? $"(({Arg(2)})::date - ({Arg(1)})::date)"
                : $"floor(extract(epoch FROM ({Arg(2)}) - ({Arg(1)})) / extract(epoch FROM interval '1 {DatePart(t[args[0].A].Text)}'))::int",
            "CAST" or "TRY_CAST" => Cast(t, args[0]),
            "CONVERT" or "TRY_CONVERT" => ConvertCall(t, args),
            "ERROR_MESSAGE" => Literal(error?.Message),
            "ERROR_NUMBER" => error?.Number.ToString() ?? "NULL",
            "ERROR_SEVERITY" => error?.Severity.ToString() ?? "NULL",
            "ERROR_STATE" => error?.State.ToString() ?? "NULL",
            "ERROR_LINE" => error?.Line.ToString() ?? "NULL",
            "ERROR_PROCEDURE" => "NULL",
            "COUNT_BIG" => $"count({All()})",
            _ when PlainFunctions.Contains(t[i].Text) => t[i].Text.ToLowerInvariant() + "(" + All() + ")",
            _ => null,
        };
        return call != null;
    }

    /// <summary>
    /// A part not listed passes through unchanged for PostgreSQL to judge, whereas SQL Server
    /// rejects any datepart it does not know.
    /// </summary>
    private static string DatePart(string part) => part.ToLowerInvariant() switch
    {
        "yy" or "yyyy" or "year" => "year",
        "mm" or "m" or "month" => "month",
        "dd" or "d" or "day" => "day",
        "hh" or "hour" => "hour",
        "mi" or "n" or "minute" => "minute",
        "ss" or "s" or "second" => "second",
        "ms" or "millisecond" => "milliseconds",
        "wk" or "ww" or "week" => "week",
        "dw" or "weekday" => "dow",
        "dy" or "y" or "dayofyear" => "doy",
        "qq" or "q" or "quarter" => "quarter",
        var other => other,
    };

    /// <summary>
    /// Properties come from fixed values, and any name not listed gives NULL, whereas SQL Server
    /// reports its real version and edition and knows many more properties.
    /// </summary>
    private static string ServerProperty(string name) => name.ToLowerInvariant() switch
    {
        "servername" or "machinename" => Literal(Session.ServerName),
        "productversion" => Literal("15.0.2000.5"),
        "edition" => Literal("Developer Edition (stand-in)"),
        "instancename" => "NULL",
        _ => "NULL",
    };

    private string Cast(List<Token> t, (int A, int B) arg)
    {
        var asAt = -1;
        var depth = 0;
        for (var i = arg.A; i < arg.B; i++)
        {
            depth += t[i].IsSymbol("(") ? 1 : t[i].IsSymbol(")") ? -1 : 0;
            if (depth == 0 && t[i].Is("AS"))
                asAt = i;
        }
        var typeAt = asAt + 1;
        return $"CAST({Range(t, arg.A, asAt, true)} AS {Type(t, ref typeAt).Pg})";
    }

    private string ConvertCall(List<Token> t, List<(int A, int B)> args)
    {
        var typeAt = args[0].A;
        return $"CAST({Range(t, args[1].A, args[1].B, true)} AS {Type(t, ref typeAt).Pg})";
    }
}
