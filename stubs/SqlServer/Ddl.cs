// Stand-in for SQL Server: CREATE, ALTER and DROP, modules, logins and the system procedures that GoodSql's scripts call,
// as PostgreSQL DDL plus what the stand-in keeps of them (schema standin).
using System.Text;

namespace SqlServerStandIn;

partial class Executor
{
    private static string L(string text) => Translator.Literal(text);

    private static string RegClass(string qualified) => L(qualified) + "::regclass";

    private async Task CreateAsync(List<Token> t)
    {
        var i = 1;
        var unique = t[i].Is("UNIQUE");
        if (unique)
            i++;
        var clustered = t[i].Is("CLUSTERED");
        if (clustered || t[i].Is("NONCLUSTERED"))
            i++;
        switch (t[i].Upper)
        {
            case "TABLE":
                await CreateTableAsync(t, i + 1);
                break;
            case "INDEX":
                await CreateIndexAsync(t, i + 1, unique, clustered);
                break;
            case "SCHEMA":
                // Only the schema name is read: an AUTHORIZATION owner or schema elements, which
                // SQL Server's CREATE SCHEMA also takes, are not applied.
                await ExecuteAsync("CREATE SCHEMA " + Translator.Quote(Name(t, i + 1).Name));
                break;
            case "DATABASE":
                await ExecuteAsync("CREATE DATABASE " + Translator.Quote(Name(t, i + 1).Name));
                break;
            case "LOGIN":
                await LoginAsync(t, i + 1, true);
                break;
            case "SYNONYM":
                var name = Name(t, i + 1);
                if (await ModuleIdAsync(name.Schema, name.Name) != null)
                    throw new SqlError(2714, $"There is already an object named '{name.Name}' in the database.");
                await ExecuteAsync($"INSERT INTO standin.modules (schema_name, name, type, base_object_name, definition) VALUES ({L(name.Schema)}, {L(name.Name)}, 'SN', {L(Source(t, name.Next + 1, t.Count))}, {L(Source(t, 0, t.Count))})");
                break;
            default:
                throw new SqlError(343, $"Unknown object type '{t[i].Text}' used in a CREATE, DROP, or ALTER statement.");
        }
    }

    private async Task AlterAsync(List<Token> t)
    {
        switch (t[1].Upper)
        {
            case "TABLE":
                await AlterTableAsync(t);
                break;
            case "SCHEMA":
                var schema = Name(t, 2).Name;
                var from = t.FindIndex(x => x.Is("TRANSFER")) + 1;
                if (t[from + 1].IsSymbol("::"))
                    from += 2;
                await TransferAsync(Name(t, from), schema);
                break;
            case "LOGIN":
                await LoginAsync(t, 2, false);
                break;
            case "INDEX":
                // ALTER INDEX is accepted and does nothing here, whereas SQL Server rebuilds,
                // reorganizes, disables or resets options of the index.
                break;
            default:
                throw new SqlError(343, $"Unknown object type '{t[1].Text}' used in a CREATE, DROP, or ALTER statement.");
        }
    }

    private async Task DropAsync(List<Token> t)
    {
        var i = 2;
        var ifExists = t.Count > 3 && t[2].Is("IF") && t[3].Is("EXISTS");
        if (ifExists)
            i = 4;
        switch (t[1].Upper)
        {
            case "TABLE":
                foreach (var (a, _) in Translator.Split(t, i, t.Count))
                {
                    var table = Qualified(Name(t, a));
                    if (ifExists && await ScalarAsync($"SELECT to_regclass({L(table)})") == null)
                        continue;
                    await ExecuteAsync($"DELETE FROM standin.columns WHERE object_id = {RegClass(table)}; DELETE FROM standin.defaults WHERE object_id = {RegClass(table)}; "
                        + $"DELETE FROM standin.objects WHERE object_id = {RegClass(table)}; DROP TABLE {table}");
                }
                break;
            case "INDEX":
                var index = Name(t, i);
                if (index.Next < t.Count && t[index.Next].Is("ON"))
                    index = (Name(t, index.Next + 1).Schema, index.Name, 0);
                else
                    index = (await ScalarAsync($"SELECT n.nspname FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace WHERE c.relname = {L(index.Name)} AND c.relkind = 'i' LIMIT 1") as string ?? "dbo", index.Name, 0);
                // Only the first index of a comma-separated list is dropped here; SQL Server drops
                // each index named in the list.
                await ExecuteAsync($"DROP INDEX {(ifExists ? "IF EXISTS " : "")}{Qualified(index)}");
                break;
            case "SCHEMA":
                await ExecuteAsync($"DROP SCHEMA {(ifExists ? "IF EXISTS " : "")}{Translator.Quote(Name(t, i).Name)}");
                break;
            case "DATABASE":
                await ExecuteAsync($"DROP DATABASE {(ifExists ? "IF EXISTS " : "")}{Translator.Quote(Name(t, i).Name)}");
                break;
            case "LOGIN":
                await ExecuteAsync($"DROP ROLE {Translator.Quote(Name(t, i).Name)}");
                break;
            case "VIEW" or "PROC" or "PROCEDURE" or "FUNCTION" or "TRIGGER" or "SYNONYM":
                foreach (var (a, _) in Translator.Split(t, i, t.Count))
                {
                    var name = Name(t, a);
                    var id = await ModuleIdAsync(name.Schema, name.Name);
                    if (id == null && !ifExists)
                        throw new SqlError(3701, $"Cannot drop the {t[1].Text.ToLowerInvariant()} '{name.Name}', because it does not exist or you do not have permission.", 11);
                    if (t[1].Is("VIEW"))
                        await ExecuteAsync($"DROP VIEW IF EXISTS {Qualified(name)}");
                    await ExecuteAsync($"DELETE FROM standin.modules WHERE object_id = {id ?? 0}");
                }
                break;
            default:
                throw new SqlError(343, $"Unknown object type '{t[1].Text}' used in a CREATE, DROP, or ALTER statement.");
        }
    }

    // ---- tables

    /// <summary> A column or table constraint of CREATE TABLE or ALTER TABLE … ADD, as PostgreSQL, with what the stand-in keeps of it. </summary>
    private class TableItems
    {
        public readonly List<string> Definitions = new();
        public readonly List<string> After = new();
        public readonly List<(string Name, string Expression, string Definition)> Computed = new();
    }

    private async Task CreateTableAsync(List<Token> t, int i)
    {
        var name = Name(t, i);
        var table = Qualified(name);
        var open = name.Next;
        var close = Translator.Close(t, open);
        var items = new TableItems();
        foreach (var (a, b) in Translator.Split(t, open + 1, close))
            TableItem(t, a, b, name, items, false);
        // A ## global temporary table also becomes a session-local TEMP table here, whereas SQL
        // Server lets other sessions see it.
        var temp = name.Name.StartsWith("#") ? "TEMP " : "";
        await ExecuteAsync($"CREATE {temp}TABLE {table} ({string.Join(", ", items.Definitions)})");
        await AddComputedAsync(table, items);
        if (temp == "")
            items.After.Add($"INSERT INTO standin.objects VALUES ({RegClass(table)}, localtimestamp, localtimestamp)");
        if (items.After.Count > 0)
            await ExecuteAsync(string.Join("; ", items.After));
    }

    /// <summary> Computed columns come last: PostgreSQL needs their type, which their expression gives once the table stands. </summary>
    private async Task AddComputedAsync(string table, TableItems items)
    {
        foreach (var (column, expression, definition) in items.Computed)
        {
            var type = await ScalarAsync($"SELECT format_type(pg_typeof({expression})::oid, NULL) FROM (SELECT 1) AS standin_one LEFT JOIN {table} ON false");
            // Every computed column is made STORED here, so its value is computed on write; SQL
            // Server computes a column that is not PERSISTED each time it is read.
            await ExecuteAsync($"ALTER TABLE {table} ADD COLUMN {Translator.Quote(column)} {type} GENERATED ALWAYS AS ({expression}) STORED");
            items.After.Add(ColumnMetadata(table, column, null, definition));
        }
    }

    private static string ColumnMetadata(string table, string column, SqlType type, string definition) =>
        "INSERT INTO standin.columns (object_id, column_id, type_name, max_length, precision, scale, definition) "
        + $"SELECT attrelid, attnum, {L(type?.Name)}, {(type != null ? type.MaxLength : "NULL")}, {(type != null ? type.Precision : "NULL")}, {(type != null ? type.Scale : "NULL")}, {L(definition)} "
        + $"FROM pg_attribute WHERE attrelid = {RegClass(table)} AND attname = {L(column)} "
        + "ON CONFLICT (object_id, column_id) DO UPDATE SET type_name = EXCLUDED.type_name, max_length = EXCLUDED.max_length, precision = EXCLUDED.precision, "
        + "scale = EXCLUDED.scale, definition = EXCLUDED.definition";

    private static string DefaultMetadata(string table, string column, string name, string definition) =>
        $"INSERT INTO standin.defaults SELECT attrelid, attnum, {L(name)}, {L(definition)} FROM pg_attribute WHERE attrelid = {RegClass(table)} AND attname = {L(column)} "
        + "ON CONFLICT (object_id, column_id) DO UPDATE SET name = EXCLUDED.name, definition = EXCLUDED.definition";

    private static string ConstraintMetadata(string table, string name, string definition, bool disabled = false) =>
        $"INSERT INTO standin.constraints SELECT oid, {L(definition)}, {(disabled ? 1 : 0)} FROM pg_constraint WHERE conrelid = {RegClass(table)} AND conname = {L(name)} "
        + "ON CONFLICT (oid) DO UPDATE SET definition = COALESCE(EXCLUDED.definition, standin.constraints.definition), is_disabled = EXCLUDED.is_disabled";

    /// <summary> One item of a table definition: a column, or a constraint (PRIMARY KEY, UNIQUE, FOREIGN KEY, CHECK, DEFAULT … FOR). </summary>
    private void TableItem(List<Token> t, int a, int b, (string Schema, string Name, int Next) tableName, TableItems items, bool noCheck)
    {
        var table = Qualified(tableName);
        string constraint = null;
        var i = a;
        if (t[i].Is("CONSTRAINT"))
        {
            constraint = Name(t, i + 1).Name;
            i += 2;
        }
        if (t[i].Is("PRIMARY", "UNIQUE", "FOREIGN", "CHECK", "DEFAULT"))
        {
            items.Definitions.Add(Constraint(t, i, b, tableName, null, constraint, items, noCheck));
            return;
        }

        var column = t[a].Name;
        i = a + 1;
        if (t[i].Is("AS"))
        {
            var end = i + 1;
            while (end < b && !t[end].Is("PERSISTED", "NOT", "NULL", "CONSTRAINT", "PRIMARY", "UNIQUE"))
                end++;
            items.Computed.Add((column, Translator.Expression(t, i + 1, end), Source(t, i + 1, end)));
            return;
        }
        var type = Translator.Type(t, ref i);
        var sql = new StringBuilder(Translator.Quote(column) + " " + type.Pg);
        items.After.Add(ColumnMetadata(table, column, type, null));
        while (i < b)
        {
            var token = t[i];
            if (token.Is("IDENTITY"))
            {
                var (seed, step) = ("1", "1");
                if (i + 1 < b && t[i + 1].IsSymbol("("))
                {
                    seed = t[i + 2].Text;
                    step = t[i + 4].Text;
                    i += 5;
                }
                // GENERATED BY DEFAULT lets an INSERT give its own value at any time, while SQL
                // Server refuses explicit identity values unless SET IDENTITY_INSERT is ON for the
                // table.
                sql.Append($" GENERATED BY DEFAULT AS IDENTITY (START WITH {seed} INCREMENT BY {step})");
                i++;
            }
            else if (token.Is("NOT") && t[i + 1].Is("NULL"))
            {
                sql.Append(" NOT NULL");
                i += 2;
            }
            else if (token.Is("NULL"))
            {
                sql.Append(" NULL");
                i++;
            }
            else if (token.Is("CONSTRAINT"))
            {
                constraint = Name(t, i + 1).Name;
                i += 2;
            }
            else if (token.Is("COLLATE"))
                i += 2;
            else if (token.Is("ROWGUIDCOL", "SPARSE", "FILESTREAM"))
                i++;
            else
            {
                var end = i + 1;
                var depth = 0;
                while (end < b && (depth > 0 || !t[end].Is("CONSTRAINT", "PRIMARY", "UNIQUE", "FOREIGN", "REFERENCES", "CHECK", "DEFAULT", "NOT", "NULL", "IDENTITY", "COLLATE")))
                {
                    depth += t[end].IsSymbol("(") ? 1 : t[end].IsSymbol(")") ? -1 : 0;
                    end++;
                }
                sql.Append(' ').Append(Constraint(t, i, end, tableName, column, constraint, items, noCheck));
                constraint = null;
                i = end;
            }
        }
        items.Definitions.Add(sql.ToString());
    }

    /// <summary> A constraint, of a column (column given) or of the table; unnamed ones get the stand-in's name. </summary>
    private string Constraint(List<Token> t, int i, int b, (string Schema, string Name, int Next) tableName, string column, string name, TableItems items, bool noCheck)
    {
        var table = Qualified(tableName);
        string Columns(ref int at)
        {
            var close = Translator.Close(t, at);
            var list = Translator.Split(t, at + 1, close).Select(p => Translator.Quote(Name(t, p.A).Name)).ToList();
            at = close + 1;
            return "(" + string.Join(", ", list) + ")";
        }

        switch (t[i].Upper)
        {
            case "PRIMARY":
            case "UNIQUE":
                var primary = t[i].Is("PRIMARY");
                i += primary ? 2 : 1;
                var clustered = primary;
                if (i < b && t[i].Is("CLUSTERED", "NONCLUSTERED"))
                    clustered = t[i++].Is("CLUSTERED");
                var keyColumns = column != null ? "(" + Translator.Quote(column) + ")" : Columns(ref i);
                // SQL Server names an unnamed key with a generated hexadecimal suffix; here the
                // name is fixed, e.g. an unnamed primary key on table Orders gives PK__Orders and
                // a unique key on Code gives UQ__Orders__Code.
                name ??= (primary ? "PK__" : "UQ__") + tableName.Name + (primary ? "" : "__" + keyColumns.Trim('(', ')', '"'));
                // CLUSTER ON only marks the index for PostgreSQL's CLUSTER command; rows are not
                // kept in key order as SQL Server keeps them under a clustered index.
                if (clustered)
                    items.After.Add($"ALTER TABLE {table} CLUSTER ON {Translator.Quote(name)}");
                return $"CONSTRAINT {Translator.Quote(name)} {(primary ? "PRIMARY KEY" : "UNIQUE")}" + (column != null ? "" : " " + keyColumns);
            case "FOREIGN":
            case "REFERENCES":
                var local = "";
                if (t[i].Is("FOREIGN"))
                {
                    i += 2;
                    local = Columns(ref i);
                }
                var referenced = Name(t, i + 1);
                i = referenced.Next;
                var referencedColumns = i < b && t[i].IsSymbol("(") ? Columns(ref i) : "";
                var actions = new StringBuilder();
                for (; i < b; i++)
                    if (!t[i].Is("NOT", "FOR", "REPLICATION"))
                        actions.Append(' ').Append(t[i].Text.ToUpperInvariant());
                name ??= "FK__" + tableName.Name + "__" + (column ?? local.Trim('(', ')', '"'));
                return $"CONSTRAINT {Translator.Quote(name)} {(local != "" ? "FOREIGN KEY " + local + " " : "")}REFERENCES {Qualified(referenced)} {referencedColumns}{actions}{(noCheck ? " NOT VALID" : "")}";
            case "CHECK":
                var close = Translator.Close(t, i + 1);
                name ??= "CK__" + tableName.Name + "__" + (column ?? (items.Definitions.Count + items.After.Count).ToString());
                items.After.Add(ConstraintMetadata(table, name, Source(t, i + 2, close)));
                return $"CONSTRAINT {Translator.Quote(name)} CHECK ({Translator.Expression(t, i + 2, close)}){(noCheck ? " NOT VALID" : "")}";
            case "DEFAULT":
                var end = i + 1;
                while (end < b && !t[end].Is("FOR"))
                    end++;
                var target = column ?? Name(t, end + 1).Name;
                name ??= "DF__" + tableName.Name + "__" + target;
                items.After.Add(DefaultMetadata(table, target, name, Source(t, i + 1, end)));
                var expression = Translator.Expression(t, i + 1, end);
                return column != null ? "DEFAULT " + expression : $"ALTER COLUMN {Translator.Quote(target)} SET DEFAULT {expression}";
            default:
                throw new SqlError(102, $"Incorrect syntax near '{t[i].Text}'.", 15);
        }
    }

    private async Task AlterTableAsync(List<Token> t)
    {
        var name = Name(t, 2);
        var table = Qualified(name);
        var i = name.Next;
        var noCheck = false;
        if (t[i].Is("WITH"))
        {
            noCheck = t[i + 1].Is("NOCHECK");
            i += 2;
        }
        var sql = new List<string>();
        var items = new TableItems();
        switch (t[i].Upper)
        {
            case "ADD":
                foreach (var (a, b) in Translator.Split(t, i + 1, t.Count))
                {
                    var before = items.Definitions.Count;
                    TableItem(t, a, b, name, items, noCheck);
                    foreach (var definition in items.Definitions.Skip(before))
                        sql.Add(definition.StartsWith("ALTER COLUMN") ? $"ALTER TABLE {table} {definition}"
                            : definition.StartsWith("CONSTRAINT") ? $"ALTER TABLE {table} ADD {definition}" : $"ALTER TABLE {table} ADD COLUMN {definition}");
                }
                break;
            case "ALTER":
                var column = Name(t, i + 2).Name;
                var at = i + 3;
                var type = Translator.Type(t, ref at);
                var notNull = t.Skip(at).Any(x => x.Is("NOT"));
                sql.Add($"ALTER TABLE {table} ALTER COLUMN {Translator.Quote(column)} TYPE {type.Pg} USING {Translator.Quote(column)}::{type.Pg}, "
                    + $"ALTER COLUMN {Translator.Quote(column)} {(notNull ? "SET" : "DROP")} NOT NULL");
                items.After.Add(ColumnMetadata(table, column, type, null));
                break;
            case "DROP":
                var kind = "CONSTRAINT";
                foreach (var (a, _) in Translator.Split(t, i + 1, t.Count))
                {
                    var at2 = a;
                    if (t[at2].Is("COLUMN", "CONSTRAINT"))
                        kind = t[at2++].Upper;
                    var target = Name(t, at2).Name;
                    if (kind == "COLUMN")
                        sql.Add($"DELETE FROM standin.columns WHERE object_id = {RegClass(table)} AND column_id = (SELECT attnum FROM pg_attribute WHERE attrelid = {RegClass(table)} AND attname = {L(target)}); "
                            + $"DELETE FROM standin.defaults WHERE object_id = {RegClass(table)} AND column_id = (SELECT attnum FROM pg_attribute WHERE attrelid = {RegClass(table)} AND attname = {L(target)}); "
                            + $"ALTER TABLE {table} DROP COLUMN {Translator.Quote(target)}");
                    else if (await ScalarAsync($"SELECT a.attname FROM standin.defaults d JOIN pg_attribute a ON a.attrelid = d.object_id AND a.attnum = d.column_id WHERE d.object_id = {RegClass(table)} AND lower(d.name) = lower({L(target)})") is string defaultColumn)
                        sql.Add($"DELETE FROM standin.defaults WHERE object_id = {RegClass(table)} AND lower(name) = lower({L(target)}); ALTER TABLE {table} ALTER COLUMN {Translator.Quote(defaultColumn)} DROP DEFAULT");
                    else
                        sql.Add($"ALTER TABLE {table} DROP CONSTRAINT {Translator.Quote(target)}");
                }
                break;
            case "CHECK":
            case "NOCHECK":
                var enable = t[i].Is("CHECK");
                var names = t[i + 2].Is("ALL") ? null : Translator.Split(t, i + 2, t.Count).Select(p => Name(t, p.A).Name).ToList();
                // Disabling only records is_disabled, so PostgreSQL goes on enforcing the
                // constraint, whereas SQL Server stops checking a constraint under NOCHECK.
                foreach (var constraintName in names ?? new List<string> { null })
                    sql.Add($"INSERT INTO standin.constraints SELECT oid, NULL, {(enable ? 0 : 1)} FROM pg_constraint WHERE conrelid = {RegClass(table)} AND contype IN ('f', 'c') "
                        + (constraintName != null ? $"AND conname = {L(constraintName)} " : "")
                        + "ON CONFLICT (oid) DO UPDATE SET is_disabled = EXCLUDED.is_disabled");
                break;
            default:
                throw new SqlError(102, $"Incorrect syntax near '{t[i].Text}'.", 15);
        }
        foreach (var statement in sql)
            await ExecuteAsync(statement);
        await AddComputedAsync(table, items);
        items.After.Add($"INSERT INTO standin.objects VALUES ({RegClass(table)}, localtimestamp, localtimestamp) ON CONFLICT (object_id) DO UPDATE SET modify_date = localtimestamp");
        await ExecuteAsync(string.Join("; ", items.After));
    }

    private async Task CreateIndexAsync(List<Token> t, int i, bool unique, bool clustered)
    {
        var index = Name(t, i).Name;
        var on = Name(t, i + 2);
        var table = Qualified(on);
        var open = on.Next;
        var close = Translator.Close(t, open);
        var columns = Translator.Split(t, open + 1, close).Select(p => Translator.Quote(Name(t, p.A).Name) + (t[p.B - 1].Is("DESC") ? " DESC" : "")).ToList();
        // PostgreSQL index names share the schema's namespace with tables, so the same index name
        // on two tables of one schema fails here, while SQL Server needs it unique only per table.
        var sql = new StringBuilder($"CREATE {(unique ? "UNIQUE " : "")}INDEX {Translator.Quote(index)} ON {table} ({string.Join(", ", columns)})");
        i = close + 1;
        string filter = null;
        if (i < t.Count && t[i].Is("INCLUDE"))
        {
            var includeClose = Translator.Close(t, i + 1);
            sql.Append(" INCLUDE (" + string.Join(", ", Translator.Split(t, i + 2, includeClose).Select(p => Translator.Quote(Name(t, p.A).Name))) + ")");
            i = includeClose + 1;
        }
        if (i < t.Count && t[i].Is("WHERE"))
        {
            var end = t.FindIndex(i, x => x.Is("WITH", "ON"));
            end = end < 0 ? t.Count : end;
            sql.Append(" WHERE " + Translator.Expression(t, i + 1, end));
            filter = Source(t, i + 1, end);
        }
        await ExecuteAsync(sql.ToString());
        var schema = Translator.Quote(on.Schema ?? "dbo") + ".";
        if (filter != null)
            await ExecuteAsync($"INSERT INTO standin.indexes VALUES ({RegClass(schema + Translator.Quote(index))}, {L(filter)})");
        if (clustered)
            await ExecuteAsync($"ALTER TABLE {table} CLUSTER ON {Translator.Quote(index)}");
    }

    // ---- renames and transfers

    /// <summary> sp_rename: a column or index by its table-qualified name, else a table, constraint, default or module. </summary>
    private async Task RenameAsync(string objectName, string newName, string objectType)
    {
        // No caution message about renaming is sent, unlike SQL Server, which sends one after each
        // successful sp_rename.
        var parts = Lexer.Lex(objectName).Where(x => x.IsName || x.IsSymbol(".")).ToList();
        var names = string.Join("", parts.Select(x => x.IsSymbol(".") ? "\u0001" : x.Name)).Split('\u0001').ToList();
        var databaseAt = objectType?.ToUpperInvariant() is "COLUMN" or "INDEX" ? 4 : 3; // a name renames in the current database only
        if (names.Count >= databaseAt && names[^databaseAt] != "" && !string.Equals(names[^databaseAt], Database, StringComparison.OrdinalIgnoreCase))
            throw new SqlError(15333, $"The qualified @oldname references a database ({names[^databaseAt]}) other than the current database.", 11);
        switch (objectType?.ToUpperInvariant())
        {
            case "COLUMN":
                var table = (names.Count > 2 ? names[^3] : "dbo", names[^2], 0);
                await ExecuteAsync($"ALTER TABLE {Qualified(table)} RENAME COLUMN {Translator.Quote(names[^1])} TO {Translator.Quote(newName)}");
                return;
            case "INDEX":
                await ExecuteAsync($"ALTER INDEX {Translator.Quote(names.Count > 2 ? names[^3] : "dbo")}.{Translator.Quote(names[^1])} RENAME TO {Translator.Quote(newName)}");
                return;
            case "DATABASE":
                await ExecuteAsync($"ALTER DATABASE {Translator.Quote(names[^1])} RENAME TO {Translator.Quote(newName)}");
                return;
        }
        var schema = names.Count > 1 && names[^2] != "" ? names[^2] : "dbo";
        var name = names[^1];
        var qualified = Qualified((schema, name, 0));
        var kind = await ScalarAsync($"SELECT relkind::text FROM pg_class WHERE oid = to_regclass({L(qualified)})") as string;
        if (kind is "r" or "p")
        {
            await ExecuteAsync($"ALTER TABLE {qualified} RENAME TO {Translator.Quote(newName)}");
            return;
        }
        if (await ScalarAsync($"SELECT conrelid::regclass::text FROM pg_constraint WHERE lower(conname) = lower({L(name)}) AND connamespace = {L(schema)}::regnamespace LIMIT 1") is string owner)
        {
            await ExecuteAsync($"ALTER TABLE {owner} RENAME CONSTRAINT {Translator.Quote(name)} TO {Translator.Quote(newName)}");
            return;
        }
        if (await ExecuteAsync($"UPDATE standin.defaults SET name = {L(newName)} WHERE lower(name) = lower({L(name)}) AND object_id IN (SELECT oid FROM pg_class WHERE relnamespace = {L(schema)}::regnamespace)") > 0)
            return;
        if (await ModuleIdAsync(schema, name) is int id)
        {
            if (kind == "v")
                await ExecuteAsync($"ALTER VIEW {qualified} RENAME TO {Translator.Quote(newName)}");
            await ExecuteAsync($"UPDATE standin.modules SET name = {L(newName)}, modify_date = localtimestamp WHERE object_id = {id}");
            return;
        }
        throw new SqlError(15248, $"Either the parameter @objname is ambiguous or the claimed @objtype ({objectType ?? "OBJECT"}) is wrong.", 11);
    }

    private async Task TransferAsync((string Schema, string Name, int Next) name, string schema)
    {
        var qualified = Qualified(name);
        var kind = await ScalarAsync($"SELECT relkind::text FROM pg_class WHERE oid = to_regclass({L(qualified)})") as string;
        if (kind is "r" or "p")
            await ExecuteAsync($"ALTER TABLE {qualified} SET SCHEMA {Translator.Quote(schema)}");
        else if (await ModuleIdAsync(name.Schema, name.Name) is int id)
        {
            if (kind == "v")
                await ExecuteAsync($"ALTER VIEW {qualified} SET SCHEMA {Translator.Quote(schema)}");
            await ExecuteAsync($"UPDATE standin.modules SET schema_name = {L(schema)}, modify_date = localtimestamp WHERE object_id = {id}");
        }
        else
            throw new SqlError(15151, $"Cannot find the object '{name.Name}', because it does not exist or you do not have permission.");
    }

    private async Task<int?> ModuleIdAsync(string schema, string name) =>
        await ScalarAsync($"SELECT object_id FROM standin.modules WHERE lower(schema_name) = lower({L(schema ?? "dbo")}) AND lower(name) = lower({L(name)})") as int?;

    // ---- modules: views, procedures, functions, triggers

    /// <summary> CREATE or ALTER of a module: its text is kept (as CREATE) and shown back by sys.sql_modules; a view is made in PostgreSQL too where its query translates. </summary>
    private async Task ModuleAsync(ModuleStmt module)
    {
        var t = module.Tokens;
        var create = t[0].Is("CREATE") && !t[1].Is("OR");
        var kindAt = t[1].Is("OR") ? 3 : 1;
        var name = Name(t, kindAt + 1);
        var type = t[kindAt].Upper switch
        {
            "VIEW" => "V",
            "PROC" or "PROCEDURE" => "P",
            "TRIGGER" => "TR",
            _ => Function(t),
        };
        var text = "CREATE " + _text[t[kindAt].Start..].Trim();
        var parent = 0;
        // No PostgreSQL trigger is created: the trigger is only recorded with its parent table's
        // oid, whereas SQL Server fires it on the table's changes.
        if (type == "TR")
        {
            var on = t.FindIndex(x => x.Is("ON"));
            if (!t[on + 1].Is("DATABASE", "ALL"))
                parent = Convert.ToInt32(await ScalarAsync($"SELECT {RegClass(Qualified(Name(t, on + 1)))}::oid::int"));
        }
        var id = await ModuleIdAsync(name.Schema, name.Name);
        if (create && id != null)
            throw new SqlError(2714, $"There is already an object named '{name.Name}' in the database.");
        if (t[0].Is("ALTER") && !t[1].Is("OR") && id == null)
            throw new SqlError(208, $"Invalid object name '{name.Name}'.");

        long? pgView = null;
        if (type == "V")
        {
            var asAt = t.FindIndex(name.Next, x => x.Is("AS"));
            // When PostgreSQL refuses the translated query, the CREATE still succeeds and the view
            // is kept only as text, whereas SQL Server checks a view's query when the view is
            // created.
            if (await TryExecuteAsync($"CREATE OR REPLACE VIEW {Qualified(name)} AS {Translator.Statement(t.GetRange(asAt + 1, t.Count - asAt - 1))}"))
                pgView = Convert.ToInt64(await ScalarAsync($"SELECT {RegClass(Qualified(name))}::oid::bigint"));
        }
        var values = $"{L(name.Schema)}, {L(name.Name)}, {L(type)}, {L(text)}, {parent}, {(pgView?.ToString() ?? "NULL")}";
        await ExecuteAsync(id == null
            ? $"INSERT INTO standin.modules (schema_name, name, type, definition, parent_object_id, pg_oid) VALUES ({values})"
            : $"UPDATE standin.modules SET (schema_name, name, type, definition, parent_object_id, pg_oid) = ({values}), modify_date = localtimestamp WHERE object_id = {id}");
    }

    /// <summary> A function's type: inline table (RETURNS TABLE), table (RETURNS @t TABLE) or scalar. </summary>
    private static string Function(List<Token> t)
    {
        var returns = t.FindIndex(x => x.Is("RETURNS"));
        return returns < 0 ? "FN" : t[returns + 1].Is("TABLE") ? "IF" : t[returns + 1].Kind == TokenKind.Variable ? "TF" : "FN";
    }

    // ---- logins

    private async Task LoginAsync(List<Token> t, int i, bool create)
    {
        var login = Name(t, i).Name;
        var role = Translator.Quote(login);
        var comment = "type=S";
        var sql = new List<string>();
        var with = t.FindIndex(x => x.Is("WITH"));
        if (create)
        {
            // A FROM WINDOWS login becomes an ordinary PostgreSQL role here, marked type=U only in
            // its comment, whereas SQL Server authenticates it through Windows.
            var windows = t.Any(x => x.Is("WINDOWS"));
            comment = windows ? "type=U" : "type=S";
            sql.Add($"CREATE ROLE {role} LOGIN");
        }
        if (with >= 0)
            foreach (var (a, b) in Translator.Split(t, with + 1, t.Count))
            {
                var value = t[a + 2].Kind == TokenKind.String ? t[a + 2].Value : Name(t, a + 2).Name;
                // Options other than PASSWORD, NAME and DEFAULT_DATABASE, such as CHECK_POLICY,
                // CHECK_EXPIRATION or DEFAULT_LANGUAGE, are ignored here, whereas SQL Server
                // applies them.
                switch (t[a].Upper)
                {
                    case "PASSWORD":
                        sql.Add($"ALTER ROLE {role} PASSWORD {L(value)}");
                        break;
                    case "NAME":
                        sql.Add($"ALTER ROLE {role} RENAME TO {Translator.Quote(value)}");
                        role = Translator.Quote(value);
                        break;
                    case "DEFAULT_DATABASE":
                        comment += ";default_database=" + value;
                        break;
                }
            }
        if (create || comment.Contains("default_database"))
            sql.Add($"COMMENT ON ROLE {role} IS {L(comment)}");
        foreach (var statement in sql)
            await ExecuteAsync(statement);
    }

    // ---- system procedures

    private async Task SystemProcedureAsync(string procedure, Dictionary<string, object> args)
    {
        // linked servers are the server's, kept in master whatever the current database
        if (procedure is "sp_addlinkedserver" or "sp_addlinkedsrvlogin" or "sp_serveroption" or "sp_dropserver" && !string.Equals(Database, "master", StringComparison.OrdinalIgnoreCase))
        {
            await InDatabaseAsync("master", () => SystemProcedureAsync(procedure, args));
            return;
        }
        switch (procedure)
        {
            case "sp_rename":
                await RenameAsync(Arg(args, "objname", 0), Arg(args, "newname", 1), Arg(args, "objtype", 2));
                break;
            case "sp_addlinkedserver":
                await ExecuteAsync("INSERT INTO standin.servers (name, product, provider, data_source, catalog) VALUES ("
                    + $"{L(Arg(args, "server", 0))}, {L(Arg(args, "srvproduct", 1))}, {L(Arg(args, "provider", 2))}, {L(Arg(args, "datasrc", 3))}, {L(Arg(args, "catalog", 6))})");
                break;
            case "sp_addlinkedsrvlogin":
                var server = Arg(args, "rmtsrvname", 0);
                // The locallogin and rmtpassword arguments are not kept, whereas SQL Server stores
                // the mapping for the given local login together with the remote password.
                await ExecuteAsync($"INSERT INTO standin.linked_logins SELECT server_id, {L(Arg(args, "rmtuser", 3))}, {(string.Equals(Arg(args, "useself", 1), "true", StringComparison.OrdinalIgnoreCase) ? 1 : 0)} "
                    + $"FROM standin.servers WHERE lower(name) = lower({L(server)})");
                break;
            case "sp_serveroption":
                // Only rpc and rpc out are kept; any other option name, such as data access, is
                // accepted and ignored, whereas SQL Server applies it.
                var option = Arg(args, "optname", 1)?.ToLowerInvariant() switch { "rpc" => "rpc", "rpc out" => "rpc_out", _ => null };
                if (option != null)
                    await ExecuteAsync($"UPDATE standin.servers SET {option} = {(string.Equals(Arg(args, "optvalue", 2), "true", StringComparison.OrdinalIgnoreCase) ? 1 : 0)} WHERE lower(name) = lower({L(Arg(args, "server", 0))})");
                break;
            case "sp_dropserver":
                server = Arg(args, "server", 0);
                if (await ExecuteAsync($"DELETE FROM standin.linked_logins WHERE server_id IN (SELECT server_id FROM standin.servers WHERE lower(name) = lower({L(server)})); "
                        + $"DELETE FROM standin.servers WHERE lower(name) = lower({L(server)})") == 0)
                    throw new SqlError(15015, $"The server '{server}' does not exist. Use sp_helpserver to show available servers.");
                break;
            case "sp_addsrvrolemember":
                await ExecuteAsync($"GRANT {Translator.Quote(Arg(args, "rolename", 1))} TO {Translator.Quote(Arg(args, "loginame", 0))}");
                break;
            case "sp_dropsrvrolemember":
                await ExecuteAsync($"REVOKE {Translator.Quote(Arg(args, "rolename", 1))} FROM {Translator.Quote(Arg(args, "loginame", 0))}");
                break;
            case "sp_start_job":
                await StartJobAsync(args);
                break;
            case "sp_stop_job":
                await StopJobAsync(args);
                break;
            default:
                // a procedure the stand-in keeps as a function of the database's dbo schema (msdb's SQL Agent procedures): its rows, if it returns any
                if (await ScalarAsync($"SELECT proretset FROM pg_proc WHERE proname = {L(procedure)} AND pronamespace = 'dbo'::regnamespace") is bool returnsRows)
                {
                    var call = $"dbo.{procedure}(" + string.Join(", ", args.Select(a => (a.Key.StartsWith('#') ? "" : a.Key + " => ")
                        + (a.Value == null ? "NULL" : L(Convert.ToString(a.Value, System.Globalization.CultureInfo.InvariantCulture))))) + ")";
                    if (returnsRows)
                        await QueryAsync("SELECT * FROM " + call);
                    else
                        await ExecuteAsync("SELECT " + call);
                    break;
                }
                if (await ScalarAsync($"SELECT 1 FROM standin.modules WHERE lower(name) = lower({L(procedure)}) AND rtrim(type) = 'P'") != null)
                    throw new SqlError(50000, $"The stand-in keeps stored procedures but does not run them ('{procedure}').");
                throw new SqlError(2812, $"Could not find stored procedure '{procedure}'.");
        }
    }
}
