// Stand-in for SQL Server: turns PostgreSQL result sets into TDS result sets, with the column types that SQL Server would give.
using Npgsql;
using Npgsql.Schema;

namespace SqlServerStandIn;

class ResultSet
{
    public List<ResultColumn> Columns = new();
    public List<(uint Table, short Column)> Sources = new();
    public List<object[]> Rows = new();
}

static class Results
{
    /// <summary> Runs the command and reads all its result sets (the connection is then free for the type lookup). </summary>
    public static async Task<(List<ResultSet> Sets, int RecordsAffected)> ReadAsync(NpgsqlCommand command, CancellationToken cancel)
    {
        var sets = new List<ResultSet>();
        await using var reader = await command.ExecuteReaderAsync(cancel);
        do
        {
            if (reader.FieldCount == 0)
                continue;
            var set = new ResultSet();
            var schema = await reader.GetColumnSchemaAsync(cancel);
            foreach (NpgsqlDbColumn column in schema)
            {
                set.Columns.Add(new ResultColumn(column.ColumnName == "?column?" ? "" : column.ColumnName, Kind(column), (byte)Math.Min(38, column.NumericPrecision ?? 38), (byte)(column.NumericScale ?? 0)));
                set.Sources.Add((column.TableOID, (short)(column.ColumnAttributeNumber ?? 0)));
            }
            while (await reader.ReadAsync(cancel))
            {
                var row = new object[reader.FieldCount];
                for (var i = 0; i < row.Length; i++)
                    row[i] = reader.IsDBNull(i) ? null : Value(reader, i);
                set.Rows.Add(row);
            }
            sets.Add(set);
        } while (await reader.NextResultAsync(cancel));
        return (sets, reader.RecordsAffected);
    }

    private static object Value(NpgsqlDataReader reader, int i)
    {
        var value = reader.GetValue(i);
        // SQL Server has no array type, so a PostgreSQL array value reaches the client as text in
        // braces, such as {1,2}; byte arrays are left alone and go out as varbinary.
        return value switch
        {
            uint oid => (long)oid,
            Array array when value is not byte[] => "{" + string.Join(",", array.Cast<object>()) + "}",
            _ => value,
        };
    }

    private static ColumnKind Kind(NpgsqlDbColumn column) => column.DataTypeName switch
    {
        "smallint" => ColumnKind.SmallInt,
        "integer" or "oid" => ColumnKind.Int,
        "bigint" => ColumnKind.BigInt,
        "boolean" => ColumnKind.Bit,
        "real" => ColumnKind.Real,
        "double precision" => ColumnKind.Float,
        "numeric" => ColumnKind.Decimal,
        "uuid" => ColumnKind.Guid,
        "bytea" => ColumnKind.VarBinary,
        "date" => ColumnKind.Date,
        "time without time zone" => ColumnKind.Time,
        _ when column.DataTypeName.StartsWith("timestamp") => ColumnKind.DateTime,
        _ => ColumnKind.NVarChar,
    };

    /// <summary> The SQL Server kind of a column declared with this T-SQL type. </summary>
    public static ColumnKind? DeclaredKind(string typeName) => typeName switch
    {
        "bit" => ColumnKind.Bit,
        "tinyint" => ColumnKind.TinyInt,
        "smallint" => ColumnKind.SmallInt,
        "int" => ColumnKind.Int,
        "bigint" => ColumnKind.BigInt,
        "datetime" or "smalldatetime" or "datetime2" => ColumnKind.DateTime,
        _ => null,
    };

    /// <summary> Writes the result sets: columns of tables with a declared T-SQL type (bit, tinyint…) take that type. </summary>
    public static async Task WriteAsync(List<ResultSet> sets, TokenWriter reply, NpgsqlConnection connection, CancellationToken cancel)
    {
        var sources = sets.SelectMany(s => s.Sources).Where(s => s.Table != 0).Distinct().ToList();
        var declared = new Dictionary<(uint, short), string>();
        if (sources.Count > 0)
        {
            await using var lookup = new NpgsqlCommand("SELECT object_id, column_id, type_name FROM standin.columns WHERE (object_id, column_id) IN ("
                + string.Join(", ", sources.Select(s => $"({s.Table}, {s.Column})")) + ")", connection);
            await using var reader = await lookup.ExecuteReaderAsync(cancel);
            while (await reader.ReadAsync(cancel))
                declared[((uint)reader.GetInt64(0), (short)reader.GetInt32(1))] = reader.GetString(2);
        }

        foreach (var set in sets)
        {
            for (var i = 0; i < set.Columns.Count; i++)
            {
                if (declared.TryGetValue(set.Sources[i], out var typeName) && DeclaredKind(typeName) is { } kind)
                    set.Columns[i] = set.Columns[i] with { Kind = kind };
                else if (set.Columns[i].Kind == ColumnKind.Decimal && set.Columns[i].Scale == 0 && set.Rows.Count > 0)
                    set.Columns[i] = set.Columns[i] with { Scale = (byte)set.Rows.Max(r => r[i] is decimal d ? d.Scale : 0) };
            }
            reply.ColumnMetadata(set.Columns);
            foreach (var row in set.Rows)
                reply.Row(set.Columns, row);
            reply.Done(TokenWriter.DoneMore | TokenWriter.DoneCount, 0xC1, set.Rows.Count);
        }
    }
}
