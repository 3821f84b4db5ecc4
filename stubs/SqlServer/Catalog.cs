// Stand-in for SQL Server: puts SQL Server's catalog views (schema sys) over PostgreSQL's catalog into each database it opens,
// and SQL Server Agent's tables and procedures into msdb.
using Npgsql;

namespace SqlServerStandIn;

static class Catalog
{
    /// <summary> Raised with each change to Catalog.sql, so that databases made with an older one get it again. </summary>
    private const int Version = 6;

    private static readonly string Script = new StreamReader(typeof(Catalog).Assembly.GetManifestResourceStream("Catalog.sql")).ReadToEnd();

    private static readonly string AgentScript = new StreamReader(typeof(Catalog).Assembly.GetManifestResourceStream("Agent.sql")).ReadToEnd();

    public static async Task EnsureAsync(NpgsqlConnection connection)
    {
        await using (var exists = new NpgsqlCommand("SELECT to_regclass('standin.version') IS NOT NULL", connection))
        await using (var check = new NpgsqlCommand("SELECT max(v) = " + Version + " FROM standin.version", connection))
            if (await exists.ExecuteScalarAsync() is true && await check.ExecuteScalarAsync() is true)
                return;
        await using var script = new NpgsqlCommand("SELECT pg_advisory_lock(4241); " + Script + (connection.Database == "msdb" ? "; " + AgentScript : "") + "; INSERT INTO standin.version VALUES (" + Version + "); SELECT pg_advisory_unlock(4241);", connection);
        await script.ExecuteNonQueryAsync();
    }
}
