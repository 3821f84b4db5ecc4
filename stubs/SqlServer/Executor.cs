// Stand-in for SQL Server: runs a T-SQL batch statement by statement on the session's PostgreSQL connection:
// control flow, variables, transactions and system procedures here; queries and DDL translated (Translator, Ddl).
using System.Text;
using Npgsql;

namespace SqlServerStandIn;

partial class Executor(Session session) : ITranslationContext
{
    private readonly Dictionary<string, object> _variables = new(StringComparer.OrdinalIgnoreCase);
    private TokenWriter _reply;
    private CancellationToken _cancel;
    private string _text;
    private bool _doomed;

    /// <summary> The connection of another database while a statement that names its objects runs (database.schema.name). </summary>
    private NpgsqlConnection _elsewhere;

    private NpgsqlConnection Connection => _elsewhere ?? session.Connection;

    public string Database => Connection.Database;
    public int Spid => session.Spid;
    public SqlError CaughtError { get; private set; }
    /// <summary> The error that ended the last batch; null when it ran to its end. </summary>
    public SqlError Failure { get; private set; }
    public long RowCount { get; private set; }
    public int TranCount { get; private set; }
    public object Identity { get; private set; }

    private Translator Translator => new(this);

    private HashSet<string> _names;
    private Dictionary<string, List<(string Stored, string Relation)>> _namesWithoutCase;

    public string Identifier(string name)
    {
        if (_names == null)
        {
            (_names, _namesWithoutCase) = (new HashSet<string>(), new Dictionary<string, List<(string, string)>>(StringComparer.OrdinalIgnoreCase));
            // the names of the database's own schemas and objects and of the sys views (a column with its table), not PostgreSQL's catalogs
            using var command = new NpgsqlCommand(@"WITH n AS (SELECT oid, nspname FROM pg_namespace WHERE nspname NOT IN ('pg_catalog', 'information_schema', 'pg_toast'))
                SELECT nspname::text, NULL FROM n UNION SELECT relname::text, NULL FROM pg_class JOIN n ON n.oid = relnamespace
                UNION SELECT attname::text, relname::text FROM pg_attribute JOIN pg_class c ON c.oid = attrelid JOIN n ON n.oid = c.relnamespace WHERE attnum > 0 AND NOT attisdropped
                UNION SELECT proname::text, NULL FROM pg_proc JOIN n ON n.oid = pronamespace", Connection);
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                var stored = reader.GetString(0);
                _names.Add(stored);
                if (!_namesWithoutCase.TryGetValue(stored, out var variants))
                    _namesWithoutCase[stored] = variants = new List<(string, string)>();
                variants.Add((stored, reader.IsDBNull(1) ? null : reader.GetString(1)));
            }
        }
        if (!_namesWithoutCase.TryGetValue(name, out var found))
            return name;
        // a column name that several tables spell differently: the spelling of a table the batch names
        var named = found.Where(v => v.Relation != null && _text.IndexOf(v.Relation, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        if (named.Count > 0)
            return named.Any(v => v.Stored == name) ? name : named[0].Stored;
        return _names.Contains(name) ? name : found[0].Stored;
    }

    public object Variable(string name) =>
        _variables.TryGetValue(name, out var value) ? value : throw new SqlError(137, $"Must declare the scalar variable \"{name}\".", 15);

    /// <summary> Runs a batch; with parameters, it is the statement of an sp_executesql call (its values are its variables). </summary>
    public async Task ExecuteBatchAsync(string text, TokenWriter reply, CancellationToken cancel, Dictionary<string, object> parameters = null)
    {
        (_reply, _cancel, _text) = (reply, cancel, text);
        _names = null;
        _variables.Clear();
        foreach (var parameter in parameters ?? new Dictionary<string, object>())
            _variables[parameter.Key] = parameter.Value;
        CaughtError = Failure = null;
        ushort status = 0;
        try
        {
            await RunListAsync(new BatchParser(Lexer.Lex(text)).Parse());
        }
        catch (SqlError e)
        {
            Failure = e;
            reply.Message(true, e.Number, e.State, e.Severity, e.Message, Session.ServerName, e.Line);
            status = TokenWriter.DoneError;
        }
        catch (ReturnSignal)
        {
        }
        if (parameters != null)
            reply.ProcedureDone(status);
        else
            reply.Done(status, 0, 0);
    }

    private class ReturnSignal : Exception;

    private async Task RunListAsync(List<Stmt> statements)
    {
        foreach (var statement in statements)
            await RunAsync(statement);
    }

    private async Task RunAsync(Stmt statement)
    {
        switch (statement)
        {
            case BlockStmt block:
                await RunListAsync(block.Body);
                break;
            case TryStmt tryCatch:
                try
                {
                    await RunListAsync(tryCatch.Try);
                }
                catch (SqlError e) when (e.Severity > 10 && e.Severity < 20)
                {
                    var outer = CaughtError;
                    CaughtError = e;
                    await RunListAsync(tryCatch.Catch);
                    CaughtError = outer;
                }
                break;
            case IfStmt ifStmt:
                if (Convert.ToInt32(await ScalarAsync("SELECT CASE WHEN " + Translator.Expression(ifStmt.Condition, 0, ifStmt.Condition.Count) + " THEN 1 ELSE 0 END")) == 1)
                    await RunAsync(ifStmt.Then);
                else if (ifStmt.Else != null)
                    await RunAsync(ifStmt.Else);
                break;
            case ModuleStmt module:
                await Guarded(module.Start, () => ModuleAsync(module));
                break;
            case SimpleStmt simple:
                await Guarded(simple.Start, () => ElsewhereAsync(simple.Tokens));
                break;
        }
    }

    /// <summary> Runs a statement; one that names another database's objects (database.schema.name) runs on a connection to that database. </summary>
    private async Task ElsewhereAsync(List<Token> t)
    {
        string database = null;
        for (var i = 0; i + 3 < t.Count && database == null; i++)
        {
            var name = t[i].Name;
            var next = t[i + 2].IsName ? i + 3 : i + 2;
            if (t[i].IsName && (i == 0 || !t[i - 1].IsSymbol(".")) && t[i + 1].IsSymbol(".") && next + 1 < t.Count && t[next].IsSymbol(".") && t[next + 1].IsName
                    && !(next + 2 < t.Count && t[next + 2].IsSymbol(".")) && !string.Equals(name, Database, StringComparison.OrdinalIgnoreCase))
                database = await ScalarAsync($"SELECT datname::text FROM pg_database WHERE lower(datname) = lower({Translator.Literal(name)})") as string;
        }
        if (database == null)
            await SimpleAsync(t);
        else
            await InDatabaseAsync(database, () => SimpleAsync(t));
    }

    /// <summary> Runs on a connection to the database (the current one's names are read again after). </summary>
    private async Task InDatabaseAsync(string database, Func<Task> run)
    {
        var elsewhere = _elsewhere;
        await using var connection = await session.OpenAsync(database);
        (_elsewhere, _names) = (connection, null);
        try
        {
            await run();
        }
        finally
        {
            (_elsewhere, _names) = (elsewhere, null);
        }
    }

    /// <summary> Runs a statement; a PostgreSQL error becomes the SQL Server error, and dooms a transaction (PostgreSQL aborts it). </summary>
    private async Task Guarded(int start, Func<Task> run)
    {
        try
        {
            await run();
        }
        catch (PostgresException e) when (e.SqlState != "57014")
        {
            if (TranCount > 0 && !_doomed)
            {
                _doomed = true;
                await ExecuteAsync("ROLLBACK");
            }
            throw WithLine(Errors.From(e), start);
        }
        catch (SqlError e)
        {
            throw WithLine(e, start);
        }
    }

    private SqlError WithLine(SqlError e, int start)
    {
        if (e.Line == 1)
            e.Line = 1 + _text.Take(Math.Min(start, _text.Length)).Count(c => c == '\n');
        return e;
    }

    private async Task SimpleAsync(List<Token> t)
    {
        switch (t[0].Upper)
        {
            case "SELECT" when t.Count > 2 && t[1].Kind == TokenKind.Variable && t[2].IsSymbol("="):
                await SelectAssignAsync(t);
                break;
            case "SELECT" or "WITH" or "INSERT" or "UPDATE" or "DELETE":
                await QueryAsync(Translator.Statement(t));
                if (t[0].Is("INSERT"))
                {
                    var table = L(Qualified(Name(t, t[1].Is("INTO") ? 2 : 1)));
                    Identity = await ScalarAsync($"SELECT pg_sequence_last_value(pg_get_serial_sequence({table}, attname)) FROM pg_attribute WHERE attrelid = {table}::regclass AND attidentity <> ''") ?? Identity;
                }
                break;
            case "TRUNCATE":
                await ExecuteAsync(Translator.Statement(t));
                break;
            case "SET":
                await SetAsync(t);
                break;
            case "DECLARE":
                await DeclareAsync(t);
                break;
            case "PRINT":
                _reply.Message(false, 0, 1, 0, Convert.ToString(await EvalAsync(t, 1, t.Count)) ?? "", Session.ServerName, 1);
                break;
            case "RAISERROR":
                await RaiseAsync(t);
                break;
            case "THROW":
                if (t.Count == 1)
                    throw CaughtError ?? new SqlError(10704, "To rethrow an error, a THROW statement must be used inside a CATCH block.");
                var parts = Translator.Split(t, 1, t.Count);
                // SQL Server rejects a THROW error number below 50000, but this stub passes any
                // number that converts to an integer straight into the error.
                throw new SqlError(Convert.ToInt32(await EvalAsync(t, parts[0].A, parts[0].B)), Convert.ToString(await EvalAsync(t, parts[1].A, parts[1].B)),
                    16, Convert.ToByte(await EvalAsync(t, parts[2].A, parts[2].B)));
            case "EXEC" or "EXECUTE":
                await ExecAsync(t);
                break;
            case "USE":
                if (TranCount > 0)
                    throw new SqlError(574, "USE statement is not allowed within a transaction.");
                await session.ChangeDatabaseAsync(Name(t, 1).Name, _reply);
                break;
            case "KILL":
                Kill(Convert.ToInt32(t[1].Text));
                break;
            case "WAITFOR":
                // Only WAITFOR DELAY is accepted here. SQL Server also accepts WAITFOR TIME, which
                // waits until a given time of day; the stub raises error 50000 for it instead.
                if (!t[1].Is("DELAY"))
                    throw new SqlError(50000, "The stand-in waits for a DELAY only.");
                await ScalarAsync("SELECT pg_sleep(" + TimeSpan.Parse(Convert.ToString(await EvalAsync(t, 2, t.Count))).TotalSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")");
                break;
            case "DBCC":
                await DbccAsync(t);
                break;
            case "BACKUP" or "RESTORE":
                await BackupOrRestoreAsync(t);
                break;
            case "BEGIN" or "COMMIT" or "ROLLBACK" or "SAVE":
                await TransactionAsync(t);
                break;
            case "RETURN":
                throw new ReturnSignal();
            case "CREATE":
                await CreateAsync(t);
                break;
            case "ALTER":
                await AlterAsync(t);
                break;
            case "DROP":
                await DropAsync(t);
                break;
            case "GRANT" or "REVOKE":
                await ExecuteAsync(Translator.Statement(t));
                break;
            default:
                throw new SqlError(156, $"Incorrect syntax near the keyword '{t[0].Text}'.", 15);
        }
    }

    // ---- running PostgreSQL commands

    private NpgsqlCommand Command(string sql) => new(sql, Connection);

    private async Task<int> ExecuteAsync(string sql)
    {
        await using var command = Command(sql);
        return await command.ExecuteNonQueryAsync(_cancel);
    }

    private async Task<object> ScalarAsync(string sql)
    {
        await using var command = Command(sql);
        var value = await command.ExecuteScalarAsync(_cancel);
        return value is DBNull ? null : value;
    }

    /// <summary> Runs a query or data change and writes its results; @@ROWCOUNT follows it. </summary>
    private async Task QueryAsync(string sql)
    {
        await using var command = Command(sql);
        var (sets, affected) = await Results.ReadAsync(command, _cancel);
        await Results.WriteAsync(sets, _reply, Connection, _cancel);
        if (sets.Count == 0)
            _reply.Done(TokenWriter.DoneMore | TokenWriter.DoneCount, 0, Math.Max(affected, 0));
        RowCount = sets.Count > 0 ? sets[^1].Rows.Count : Math.Max(affected, 0);
    }

    /// <summary> Runs the statements; one that fails within a transaction fails alone (a savepoint keeps the transaction). </summary>
    private async Task<bool> TryExecuteAsync(string sql)
    {
        if (TranCount > 0 && !_doomed)
            await ExecuteAsync("SAVEPOINT standin_try");
        try
        {
            await ExecuteAsync(sql);
            if (TranCount > 0 && !_doomed)
                await ExecuteAsync("RELEASE SAVEPOINT standin_try");
            return true;
        }
        catch (PostgresException e) when (e.SqlState != "57014")
        {
            if (TranCount > 0 && !_doomed)
                await ExecuteAsync("ROLLBACK TO SAVEPOINT standin_try");
            return false;
        }
    }

    private async Task<object> EvalAsync(List<Token> t, int a, int b)
    {
        if (b - a == 1 && t[a].Kind == TokenKind.String)
            return t[a].Value;
        return await ScalarAsync("SELECT " + Translator.Expression(t, a, b));
    }

    // ---- statements run here

    private async Task SelectAssignAsync(List<Token> t)
    {
        var from = Translator.IndexOf(t, 1, "FROM");
        var end = from < 0 ? t.Count : from;
        var targets = new List<string>();
        var select = new List<Token> { t[0] };
        foreach (var (a, b) in Translator.Split(t, 1, end))
        {
            targets.Add(t[a].Text);
            if (select.Count > 1)
                select.Add(new Token(TokenKind.Symbol, ",", ",", 0, 0));
            select.AddRange(t.GetRange(a + 2, b - a - 2));
        }
        if (from >= 0)
            select.AddRange(t.GetRange(from, t.Count - from));
        await using var command = Command(Translator.Statement(select));
        await using var reader = await command.ExecuteReaderAsync(_cancel);
        RowCount = 0;
        while (await reader.ReadAsync(_cancel))
        {
            RowCount++;
            for (var i = 0; i < targets.Count; i++)
                _variables[targets[i]] = reader.IsDBNull(i) ? null : reader.GetValue(i);
        }
    }

    private async Task SetAsync(List<Token> t)
    {
        if (t[1].Kind == TokenKind.Variable)
        {
            Variable(t[1].Text);
            _variables[t[1].Text] = await EvalAsync(t, 3, t.Count);
        }
        else if (t[1].Is("IDENTITY_INSERT") && t[^1].Is("OFF"))
        {
            var table = Qualified(Name(t, 2));
            await ExecuteAsync($@"DO $$ DECLARE c text; s text; BEGIN
    SELECT a.attname, pg_get_serial_sequence({Translator.Literal(table)}, a.attname) INTO c, s FROM pg_attribute a WHERE a.attrelid = {Translator.Literal(table)}::regclass AND a.attidentity <> '';
    IF s IS NOT NULL THEN EXECUTE format('SELECT setval(%L, (SELECT COALESCE(max(%I), 0) + 1 FROM {table.Replace("'", "''")}), false)', s, c); END IF; END $$");
        }
        // SET NOCOUNT, ANSI_NULLS, QUOTED_IDENTIFIER, XACT_ABORT, IDENTITY_INSERT … ON and the like change nothing here
    }

    private async Task DeclareAsync(List<Token> t)
    {
        foreach (var (a, b) in Translator.Split(t, 1, t.Count))
        {
            if (t[a].Kind != TokenKind.Variable || t[a + 1].Is("CURSOR") || t[a + 1].Is("TABLE"))
                throw new SqlError(50000, "The stand-in declares scalar variables only.");
            var equals = t.FindIndex(a, b - a, x => x.IsSymbol("="));
            _variables[t[a].Text] = equals < 0 ? null : await EvalAsync(t, equals + 1, b);
        }
    }

    private async Task RaiseAsync(List<Token> t)
    {
        var close = t.FindLastIndex(x => x.IsSymbol(")"));
        var args = Translator.Split(t, 2, close);
        // A numeric first argument is only turned into text and used as the message here. In SQL
        // Server, a message id looks up the message text in sys.messages.
        var message = Convert.ToString(await EvalAsync(t, args[0].A, args[0].B)) ?? "";
        var severity = Convert.ToByte(await EvalAsync(t, args[1].A, args[1].B));
        var state = Convert.ToByte(await EvalAsync(t, args[2].A, args[2].B));
        for (var i = 3; i < args.Count; i++)
        {
            var at = message.IndexOf('%');
            if (at < 0 || at + 1 >= message.Length)
                break;
            // Each placeholder is taken to be exactly two characters, such as %d or %s, and is
            // filled in the order of the remaining arguments. SQL Server's format specifications
            // can also carry flags, width and precision, and %% prints a literal percent sign;
            // this loop parses none of these.
            message = message[..at] + Convert.ToString(await EvalAsync(t, args[i].A, args[i].B)) + message[(at + 2)..];
        }
        if (severity > 10)
            throw new SqlError(50000, message, severity, state);
        _reply.Message(false, 50000, state, severity == 10 ? (byte)0 : severity, message, Session.ServerName, 1); // SQL Server sends severity 10 as class 0, an informational message
    }

    private async Task TransactionAsync(List<Token> t)
    {
        if (t[0].Is("BEGIN"))
        {
            if (TranCount++ == 0)
            {
                _doomed = false;
                await ExecuteAsync("BEGIN");
            }
        }
        else if (t[0].Is("COMMIT"))
        {
            if (TranCount == 0)
                throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            if (--TranCount == 0)
            {
                if (_doomed)
                    throw new SqlError(3930, "The current transaction cannot be committed and cannot support operations that write to the log file. Roll back the transaction.");
                await ExecuteAsync("COMMIT");
            }
        }
        else if (t[0].Is("ROLLBACK"))
        {
            if (TranCount == 0)
                throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            // A ROLLBACK that names a savepoint still ends the whole transaction here, while SQL
            // Server rolls back only to that savepoint. SAVE matches none of the branches, so SAVE
            // TRANSACTION sets no savepoint at all.
            TranCount = 0;
            if (!_doomed)
                await ExecuteAsync("ROLLBACK");
            _doomed = false;
        }
    }

    private void Kill(int spid)
    {
        if (spid == Spid)
            throw new SqlError(6104, "Cannot use KILL to kill your own process.");
        if (!Program.Sessions.TryGetValue(spid, out var other))
            throw new SqlError(6106, $"Process ID {spid} is not an active process ID.");
        other.Kill();
    }

    private async Task DbccAsync(List<Token> t)
    {
        // DBCC commands other than CHECKIDENT return here without doing anything or sending a
        // message, whereas SQL Server runs them.
        if (!t[1].Is("CHECKIDENT"))
            return;
        var args = Translator.Split(t, 3, t.FindLastIndex(x => x.IsSymbol(")")));
        var table = Qualified(SplitName(Convert.ToString(await EvalAsync(t, args[0].A, args[0].B))));
        // Without a new reseed value, the stub returns with nothing checked or reported. SQL
        // Server's DBCC CHECKIDENT with just a table reports the current identity value.
        if (args.Count < 3)
            return;
        var value = Convert.ToInt64(await EvalAsync(t, args[2].A, args[2].B));
        await ExecuteAsync($@"SELECT setval(pg_get_serial_sequence({Translator.Literal(table)}, a.attname), {value}, true)
    FROM pg_attribute a WHERE a.attrelid = {Translator.Literal(table)}::regclass AND a.attidentity <> ''");
        _reply.Message(false, 2510, 1, 0, "DBCC execution completed. If DBCC printed error messages, contact your system administrator.", Session.ServerName, 1);
    }

    /// <summary> EXEC (text), or a system procedure with its arguments by name or position. </summary>
    private async Task ExecAsync(List<Token> t)
    {
        if (t[1].IsSymbol("("))
        {
            var close = t.FindLastIndex(x => x.IsSymbol(")"));
            var sql = Convert.ToString(await EvalAsync(t, 2, close));
            await RunListAsync(new BatchParser(Lexer.Lex(sql)).Parse());
            return;
        }
        var i = 1;
        var nameParts = new List<string>();
        for (; i < t.Count && (t[i].IsName || t[i].IsSymbol(".")); i++)
            if (t[i].IsName)
                nameParts.Add(t[i].Name);
        var procedure = nameParts[^1].ToLowerInvariant();
        var args = new Dictionary<string, object>();
        var position = 0;
        foreach (var (a, b) in Translator.Split(t, i, t.Count))
        {
            var named = t[a].Kind == TokenKind.Variable && a + 1 < b && t[a + 1].IsSymbol("=");
            var from = named ? a + 2 : a;
            var value = t[from].Is("DEFAULT") ? null : await EvalAsync(t, from, b);
            args[named ? t[a].Text.TrimStart('@').ToLowerInvariant() : "#" + position++] = value;
        }
        await SystemProcedureAsync(procedure, args);
    }

    /// <summary> The argument by its name, or by its position. </summary>
    private static string Arg(Dictionary<string, object> args, string name, int position) =>
        Convert.ToString(args.TryGetValue(name, out var value) ? value : args.TryGetValue("#" + position, out value) ? value : null);

    /// <summary> The text of tokens a to b as written in the batch. </summary>
    private string Source(List<Token> t, int a, int b) => b > a ? _text[t[a].Start..t[b - 1].End] : "";

    /// <summary> The (schema, name) of a one- to three-part name at i; the schema defaults to dbo. </summary>
    private (string Schema, string Name, int Next) Name(List<Token> t, int i)
    {
        var parts = new List<string>();
        while (i < t.Count)
        {
            if (t[i].IsSymbol("."))
                parts.Add("");
            else if (t[i].IsName)
                parts.Add(t[i].Name);
            else
                break;
            i++;
            if (i < t.Count && t[i].IsSymbol(".") && i + 1 < t.Count && (t[i + 1].IsName || t[i + 1].IsSymbol(".")))
                i++;
            else
                break;
        }
        if (parts.Count == 3 && parts[0] != "" && !string.Equals(parts[0], Database, StringComparison.OrdinalIgnoreCase))
            throw new SqlError(50000, $"The stand-in reaches only the current database: '{parts[0]}' is not '{Database}'.");
        var name = parts[^1];
        var schema = parts.Count > 1 && parts[^2] != "" ? parts[^2] : name.StartsWith("#") ? null : "dbo";
        return (schema, name, i);
    }

    /// <summary> A name given as text ('schema.name', '[schema].[name]'). </summary>
    private static (string Schema, string Name, int Next) SplitName(string text)
    {
        var parts = Lexer.Lex(text).Where(x => x.IsName).Select(x => x.Name).ToList();
        return (parts.Count > 1 ? parts[^2] : "dbo", parts[^1], 0);
    }

    private static string Qualified((string Schema, string Name, int Next) name) =>
        (name.Schema != null ? Translator.Quote(name.Schema) + "." : "") + Translator.Quote(name.Name);
}

/// <summary> PostgreSQL errors as the SQL Server errors a client expects. </summary>
static class Errors
{
    public static SqlError From(PostgresException e)
    {
        var text = e.MessageText;
        // The messages are PostgreSQL's text behind a fixed prefix, not SQL Server's own wording,
        // so a client that matches on message text sees something different. Only the error
        // numbers follow SQL Server.
        return e.SqlState switch
        {
            "42P01" => new SqlError(208, "Invalid object name: " + text),
            "42703" => new SqlError(207, "Invalid column name: " + text),
            "42P07" or "42710" => new SqlError(2714, "There is already an object named as given in the database: " + text),
            "23505" => new SqlError(2627, "Violation of PRIMARY KEY or UNIQUE KEY constraint: " + text, 14),
            "23503" or "23514" => new SqlError(547, "The statement conflicted with a constraint: " + text),
            "23502" => new SqlError(515, "Cannot insert the value NULL into the column: " + text),
            "42601" => new SqlError(102, "Incorrect syntax: " + text, 15),
            "42883" => new SqlError(195, "Not a recognized built-in function name: " + text, 15),
            "3D000" => new SqlError(911, "Database does not exist: " + text),
            "22P02" or "22003" or "22018" => new SqlError(245, "Conversion failed: " + text),
            "22012" => new SqlError(8134, "Divide by zero error encountered."),
            "42704" => new SqlError(15151, "Cannot find the object: " + text),
            "42501" => new SqlError(229, "The permission was denied: " + text, 14),
            _ => new SqlError(50000, text),
        };
    }
}
