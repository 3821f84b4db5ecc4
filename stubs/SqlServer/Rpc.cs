// Stand-in for SQL Server: the RPC request that clients send for parameterised commands (sp_executesql), read into its statement and parameter values.
using System.Buffers.Binary;
using System.Text;

namespace SqlServerStandIn;

static class Rpc
{
    /// <summary> The statement and parameters of an sp_executesql call; null for any other procedure. </summary>
    public static (string Statement, Dictionary<string, object> Parameters)? ReadExecuteSql(byte[] data)
    {
        var r = new BinaryReader(new MemoryStream(data), Encoding.Unicode);
        r.BaseStream.Position = r.ReadInt32();
        var nameLength = r.ReadUInt16();
        var isExecuteSql = nameLength == 0xFFFF ? r.ReadUInt16() == 10 : string.Equals(new string(r.ReadChars(nameLength)), "sp_executesql", StringComparison.OrdinalIgnoreCase);
        // Any other procedure, such as sp_prepare or a stored procedure called by name, gives null
        // here, where SQL Server would run it.
        if (!isExecuteSql)
            return null;
        r.ReadUInt16();
        var values = new List<(string Name, object Value)>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            var name = new string(r.ReadChars(r.ReadByte()));
            // The parameter's status flags are dropped, so output parameters send no value back,
            // unlike SQL Server, which returns them to the client.
            r.ReadByte();
            values.Add((name, Value(r)));
        }
        var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        // The second value, the declaration list of the parameters, is skipped, so their values
        // are not checked against the declared types as SQL Server does.
        for (var i = 2; i < values.Count; i++)
            parameters[values[i].Name] = values[i].Value;
        return ((string)values[0].Value, parameters);
    }

    /// <summary> A parameter's type (TYPE_INFO) and value. </summary>
    private static object Value(BinaryReader r)
    {
        var type = r.ReadByte();
        switch (type)
        {
            case 0xE7 or 0xA7 or 0xEF or 0xAF or 0xA5 or 0xAD:
                var max = r.ReadUInt16();
                if (type is not (0xA5 or 0xAD))
                    r.ReadBytes(5);
                var bytes = max == 0xFFFF ? Plp(r) : Sized(r, r.ReadUInt16(), 0xFFFF);
                return bytes == null ? null : type is 0xA5 or 0xAD ? bytes : type is 0xE7 or 0xEF ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
            case 0x6A or 0x6C:
                r.ReadByte();
                r.ReadByte();
                var scale = r.ReadByte();
                var number = Sized(r, r.ReadByte(), 0);
                if (number == null)
                    return null;
                var magnitude = new byte[16];
                Array.Copy(number, 1, magnitude, 0, number.Length - 1);
                return new decimal(BitConverter.ToInt32(magnitude, 0), BitConverter.ToInt32(magnitude, 4), BitConverter.ToInt32(magnitude, 8), number[0] == 0, scale);
            case 0x2A or 0x29 or 0x2B:
                var timeScale = r.ReadByte();
                var data = Sized(r, r.ReadByte(), 0);
                if (data == null)
                    return null;
                var timeLength = data.Length - (type == 0x29 ? 0 : 3) - (type == 0x2B ? 2 : 0);
                long units = 0;
                for (var i = timeLength - 1; i >= 0; i--)
                    units = units * 256 + data[i];
                var time = TimeSpan.FromTicks(units * (long)Math.Pow(10, 7 - timeScale));
                return type == 0x29 ? time : DateTime.MinValue.AddDays(data[timeLength] | data[timeLength + 1] << 8 | data[timeLength + 2] << 16) + time;
            case 0x28:
                var date = Sized(r, r.ReadByte(), 0);
                return date == null ? null : DateTime.MinValue.AddDays(date[0] | date[1] << 8 | date[2] << 16);
            default:
                var length = r.ReadByte();
                var value = Sized(r, r.ReadByte(), 0);
                if (value == null)
                    return null;
                return type switch
                {
                    0x26 => value.Length switch { 1 => value[0], 2 => BitConverter.ToInt16(value), 4 => BitConverter.ToInt32(value), _ => BitConverter.ToInt64(value) },
                    0x68 => value[0] != 0,
                    0x6D => value.Length == 4 ? BitConverter.ToSingle(value) : BitConverter.ToDouble(value),
                    0x24 => new Guid(value),
                    0x6F => new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(value)).AddMilliseconds(BitConverter.ToUInt32(value, 4) / 0.3),
                    _ => throw new SqlError(8016, $"The stand-in reads no parameter of TDS type 0x{type:X2} (length {length})."),
                };
        }
    }

    /// <summary> length bytes, or null where length is the null mark. </summary>
    private static byte[] Sized(BinaryReader r, int length, int nullMark) => length == nullMark ? null : r.ReadBytes(length);

    private static byte[] Plp(BinaryReader r)
    {
        if (r.ReadUInt64() == ulong.MaxValue)
            return null;
        var data = new MemoryStream();
        for (var chunk = r.ReadInt32(); chunk > 0; chunk = r.ReadInt32())
            data.Write(r.ReadBytes(chunk));
        return data.ToArray();
    }
}
