// Stand-in for SQL Server: BACKUP DATABASE … TO DISK and RESTORE DATABASE … FROM DISK, with PostgreSQL's pg_dump and pg_restore (custom format).
// What the stand-in keeps of a table (standin.*) goes by PostgreSQL's object ids, which a restore gives anew: the backup takes each id with
// its object's name (standin.backup_names), and the restore puts the new ids in the old ones' place.
using System.Diagnostics;
using Npgsql;

namespace SqlServerStandIn;

partial class Executor
{
    private const string ObjectNames = @"SELECT c.oid::bigint AS id, 'r:' || n.nspname || '.' || c.relname AS name FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
        UNION ALL SELECT k.oid::bigint, 'c:' || n.nspname || '.' || c.relname || '.' || k.conname FROM pg_constraint k JOIN pg_class c ON c.oid = k.conrelid JOIN pg_namespace n ON n.oid = c.relnamespace";

    private async Task BackupOrRestoreAsync(List<Token> t)
    {
        if (!t[1].Is("DATABASE"))
            throw new SqlError(50000, "The stand-in backs up and restores whole databases only.");
        var database = Name(t, 2).Name;
        var disk = t.FindIndex(x => x.Is("DISK"));
        var with = t.FindIndex(x => x.Is("WITH"));
        var file = Convert.ToString(await EvalAsync(t, disk + 2, with < 0 ? t.Count : with));
        var started = DateTime.Now;
        if (t[0].Is("BACKUP"))
        {
            await using (var source = await session.OpenAsync(database))
            await using (var names = new NpgsqlCommand("DROP TABLE IF EXISTS standin.backup_names; CREATE TABLE standin.backup_names AS " + ObjectNames, source))
                await names.ExecuteNonQueryAsync(_cancel);
            // pg_dump -f replaces any file already at that path, whereas SQL Server's BACKUP by
            // default (NOINIT) appends a new backup set to the existing media.
            await ToolAsync(t[0].Text, "pg_dump", "-Fc", "-f", file, database);
        }
        else
        {
            if (!File.Exists(file))
                throw new SqlError(3201, $"Cannot open backup device '{file}'. Operating system error 2(The system cannot find the file specified.).");
            var exists = await ScalarAsync($"SELECT 1 FROM pg_database WHERE lower(datname) = lower({L(database)})") != null;
            // REPLACE is the only WITH option read; others that SQL Server acts on, such as MOVE,
            // NORECOVERY or STATS, are passed over here, as are BACKUP's WITH options.
            if (exists && !(with >= 0 && t.Skip(with).Any(x => x.Is("REPLACE"))))
                throw new SqlError(3154, $"The backup set holds a backup of a database other than the existing '{database}' database.");
            if (exists)
                await ExecuteAsync($"DROP DATABASE {Translator.Quote(database)} WITH (FORCE)");
            await ExecuteAsync("CREATE DATABASE " + Translator.Quote(database));
            await ToolAsync(t[0].Text, "pg_restore", "--no-owner", "-d", database, file);
            var renumber = $"CREATE TEMP TABLE renumbered AS SELECT b.id AS old, x.id AS new FROM standin.backup_names b JOIN ({ObjectNames}) x ON x.name = b.name; "
                + string.Concat(new[] { ("columns", "object_id"), ("defaults", "object_id"), ("objects", "object_id"), ("indexes", "oid"), ("constraints", "oid") }.Select(k =>
                    $"UPDATE standin.{k.Item1} t SET {k.Item2} = -r.new FROM renumbered r WHERE t.{k.Item2} = r.old; UPDATE standin.{k.Item1} SET {k.Item2} = -{k.Item2} WHERE {k.Item2} < 0; "))
                + "UPDATE standin.modules t SET parent_object_id = r.new FROM renumbered r WHERE t.parent_object_id = r.old; "
                + "UPDATE standin.modules t SET pg_oid = r.new::oid FROM renumbered r WHERE t.pg_oid::bigint = r.old; DROP TABLE standin.backup_names";
            await using var target = await session.OpenAsync(database);
            await using var command = new NpgsqlCommand(renumber, target);
            await command.ExecuteNonQueryAsync(_cancel);
        }
        _reply.Message(false, 3014, 1, 0, $"{t[0].Text.ToUpperInvariant()} DATABASE successfully processed in {(DateTime.Now - started).TotalSeconds:0.000} seconds.", Session.ServerName, 1);
    }

    /// <summary> Runs pg_dump or pg_restore as the session's login; its errors end the statement. </summary>
    private async Task ToolAsync(string statement, string tool, params string[] args)
    {
        var start = new ProcessStartInfo(tool) { RedirectStandardError = true, UseShellExecute = false };
        foreach (var arg in new[] { "-h", Program.PostgresHost, "-p", Program.PostgresPort.ToString(), "-U", session.User }.Concat(args))
            start.ArgumentList.Add(arg);
        start.Environment["PGPASSWORD"] = session.Password;
        using var process = Process.Start(start);
        var error = await process.StandardError.ReadToEndAsync(_cancel);
        await process.WaitForExitAsync(_cancel);
        if (process.ExitCode != 0)
            throw new SqlError(3013, $"{statement.ToUpperInvariant()} DATABASE is terminating abnormally. {error.Trim()}");
    }
}
