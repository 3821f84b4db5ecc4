// Stand-in for SQL Server: the TDS packets and tokens that SQL Server's clients read and write (MS-TDS, version 7.4).
using System.Buffers.Binary;
using System.Text;

namespace SqlServerStandIn;

enum PacketType : byte { SqlBatch = 1, Rpc = 3, Reply = 4, Attention = 6, Login7 = 0x10, PreLogin = 0x12 }

/// <summary> A whole message: the packets of one request joined. </summary>
record Message(PacketType Type, byte Status, byte[] Data);

/// <summary> Reads messages from a client and writes replies to it in packets. </summary>
class TdsConnection(Stream stream)
{
    public int PacketSize { get; set; } = 4096;

    private readonly SemaphoreSlim _writeLock = new(1, 1);

    public async Task<Message> ReadAsync(CancellationToken cancel)
    {
        var data = new MemoryStream();
        var header = new byte[8];
        while (true)
        {
            if (!await ReadExactlyAsync(header, cancel))
                return null;
            var length = BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2));
            var body = new byte[length - 8];
            if (!await ReadExactlyAsync(body, cancel))
                return null;
            data.Write(body);
            if ((header[1] & 1) != 0)
                return new Message((PacketType)header[0], header[1], data.ToArray());
        }
    }

    private async Task<bool> ReadExactlyAsync(byte[] buffer, CancellationToken cancel)
    {
        for (var read = 0; read < buffer.Length;)
        {
            var n = await stream.ReadAsync(buffer.AsMemory(read), cancel);
            if (n == 0)
                return false;
            read += n;
        }
        return true;
    }

    /// <summary> Sends a reply: the bytes in packets of the negotiated size, the last one marked end of message. </summary>
    public async Task WriteAsync(byte[] reply)
    {
        await _writeLock.WaitAsync();
        try
        {
            var chunk = PacketSize - 8;
            byte id = 1;
            for (var offset = 0; offset == 0 || offset < reply.Length; offset += chunk)
            {
                var length = Math.Min(chunk, reply.Length - offset);
                var packet = new byte[length + 8];
                packet[0] = (byte)PacketType.Reply;
                packet[1] = (byte)(offset + length >= reply.Length ? 1 : 0);
                BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
                packet[6] = id++;
                Array.Copy(reply, offset, packet, 8, length);
                await stream.WriteAsync(packet);
            }
            await stream.FlushAsync();
        }
        finally
        {
            _writeLock.Release();
        }
    }
}

/// <summary> The kinds of column a reply describes, and how each value is written. </summary>
enum ColumnKind { TinyInt, SmallInt, Int, BigInt, Bit, Real, Float, Decimal, NVarChar, VarBinary, Guid, DateTime, Date, Time }

record ResultColumn(string Name, ColumnKind Kind, byte Precision = 38, byte Scale = 0);

/// <summary> Builds the tokens of a reply. </summary>
class TokenWriter
{
    // SQL_Latin1_General_CP1_CI_AS
    private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    private readonly MemoryStream _s = new();
    private readonly BinaryWriter _w;

    public TokenWriter() => _w = new BinaryWriter(_s, Encoding.Unicode);

    public byte[] ToArray() => _s.ToArray();

    public int Length => (int)_s.Length;

    /// <summary> Text with its length in characters in one byte. </summary>
    private static void BVarChar(BinaryWriter w, string text)
    {
        w.Write((byte)text.Length);
        w.Write(Encoding.Unicode.GetBytes(text));
    }

    /// <summary> A token with a two-byte length before its body. </summary>
    private void Sized(byte token, Action<BinaryWriter> body)
    {
        var inner = new MemoryStream();
        body(new BinaryWriter(inner, Encoding.Unicode));
        _w.Write(token);
        _w.Write((ushort)inner.Length);
        _w.Write(inner.ToArray());
    }

    public void PreLoginResponse()
    {
        // options VERSION, ENCRYPTION (2: not supported), INSTOPT, MARS; then their values
        (byte Option, byte[] Value)[] options = { (0, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (4, new byte[] { 0 }) };
        var offset = (ushort)(options.Length * 5 + 1);
        foreach (var (option, value) in options)
        {
            _w.Write(option);
            _w.Write(BinaryPrimitives.ReverseEndianness(offset));
            _w.Write(BinaryPrimitives.ReverseEndianness((ushort)value.Length));
            offset += (ushort)value.Length;
        }
        _w.Write((byte)0xFF);
        foreach (var (_, value) in options)
            _w.Write(value);
    }

    /// <summary> An environment change of a text value (1: database, 4: packet size). </summary>
    private void EnvChange(byte type, string newValue, string oldValue) => Sized(0xE3, w =>
    {
        w.Write(type);
        BVarChar(w, newValue);
        BVarChar(w, oldValue);
    });

    public void EnvChangeDatabase(string newName, string oldName) => EnvChange(1, newName, oldName);

    public void EnvChangeCollation() => Sized(0xE3, w =>
    {
        w.Write((byte)7);
        w.Write((byte)Collation.Length);
        w.Write(Collation);
        w.Write((byte)0);
    });

    /// <summary>
    /// The old value repeats the new one, whereas SQL Server sends the previous packet size as the
    /// old value.
    /// </summary>
    public void EnvChangePacketSize(int size) => EnvChange(4, size.ToString(), size.ToString());

    public void LoginAck(string programName) => Sized(0xAD, w =>
    {
        w.Write((byte)1);
        w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        BVarChar(w, programName);
        w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
    });

    public void Message(bool error, int number, byte state, byte severity, string text, string server, int line) => Sized(error ? (byte)0xAA : (byte)0xAB, w =>
    {
        w.Write(number);
        w.Write(state);
        w.Write(severity);
        w.Write((ushort)text.Length);
        w.Write(Encoding.Unicode.GetBytes(text));
        BVarChar(w, server);
        w.Write((byte)0);
        w.Write(line);
    });

    public const ushort DoneMore = 1, DoneError = 2, DoneCount = 0x10, DoneAttention = 0x20;

    public void Done(ushort status, ushort command, long rowCount)
    {
        _w.Write((byte)0xFD);
        _w.Write(status);
        _w.Write(command);
        _w.Write(rowCount);
    }

    /// <summary> The end of a procedure call: its return status, then DONEPROC. </summary>
    public void ProcedureDone(ushort status)
    {
        _w.Write((byte)0x79);
        // The return status is always 0 here, whereas SQL Server sends the value the procedure
        // returned.
        _w.Write(0);
        _w.Write((byte)0xFE);
        _w.Write(status);
        _w.Write((ushort)0xE0);
        _w.Write(0L);
    }

    public void ColumnMetadata(IReadOnlyList<ResultColumn> columns)
    {
        _w.Write((byte)0x81);
        _w.Write((ushort)columns.Count);
        foreach (var column in columns)
        {
            _w.Write(0u);
            _w.Write((ushort)0x0009);
            switch (column.Kind)
            {
                case ColumnKind.TinyInt: _w.Write((byte)0x26); _w.Write((byte)1); break;
                case ColumnKind.SmallInt: _w.Write((byte)0x26); _w.Write((byte)2); break;
                case ColumnKind.Int: _w.Write((byte)0x26); _w.Write((byte)4); break;
                case ColumnKind.BigInt: _w.Write((byte)0x26); _w.Write((byte)8); break;
                case ColumnKind.Bit: _w.Write((byte)0x68); _w.Write((byte)1); break;
                case ColumnKind.Real: _w.Write((byte)0x6D); _w.Write((byte)4); break;
                case ColumnKind.Float: _w.Write((byte)0x6D); _w.Write((byte)8); break;
                // SQL Server gives a decimal column a length of 5, 9, 13 or 17 by its precision.
                // This stub always declares 17, and Value writes each decimal in 17 bytes.
                case ColumnKind.Decimal: _w.Write((byte)0x6A); _w.Write((byte)17); _w.Write(column.Precision); _w.Write(column.Scale); break;
                // Every text column is declared nvarchar(max) and every binary column
                // varbinary(max), whatever its declared length, whereas SQL Server describes each
                // column's own type and length.
                case ColumnKind.NVarChar: _w.Write((byte)0xE7); _w.Write((ushort)0xFFFF); _w.Write(Collation); break;
                case ColumnKind.VarBinary: _w.Write((byte)0xA5); _w.Write((ushort)0xFFFF); break;
                case ColumnKind.Guid: _w.Write((byte)0x24); _w.Write((byte)16); break;
                case ColumnKind.DateTime: _w.Write((byte)0x6F); _w.Write((byte)8); break;
                case ColumnKind.Date: _w.Write((byte)0x28); break;
                case ColumnKind.Time: _w.Write((byte)0x29); _w.Write((byte)7); break;
            }
            BVarChar(_w, column.Name);
        }
    }

    public void Row(IReadOnlyList<ResultColumn> columns, object[] values)
    {
        _w.Write((byte)0xD1);
        for (var i = 0; i < columns.Count; i++)
            Value(columns[i], values[i]);
    }

    private void Value(ResultColumn column, object value)
    {
        var isNull = value == null || value is DBNull;
        switch (column.Kind)
        {
            case ColumnKind.TinyInt: Fixed(isNull, 1, () => _w.Write(Convert.ToByte(value))); break;
            case ColumnKind.SmallInt: Fixed(isNull, 2, () => _w.Write(Convert.ToInt16(value))); break;
            case ColumnKind.Int: Fixed(isNull, 4, () => _w.Write(Convert.ToInt32(value))); break;
            case ColumnKind.BigInt: Fixed(isNull, 8, () => _w.Write(Convert.ToInt64(value))); break;
            case ColumnKind.Bit: Fixed(isNull, 1, () => _w.Write((byte)(Convert.ToBoolean(value) ? 1 : 0))); break;
            case ColumnKind.Real: Fixed(isNull, 4, () => _w.Write(Convert.ToSingle(value))); break;
            case ColumnKind.Float: Fixed(isNull, 8, () => _w.Write(Convert.ToDouble(value))); break;
            case ColumnKind.Decimal: Fixed(isNull, 17, () => DecimalValue(Convert.ToDecimal(value), column.Scale)); break;
            case ColumnKind.NVarChar: Plp(isNull ? null : Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture))); break;
            case ColumnKind.VarBinary: Plp(isNull ? null : (byte[])value); break;
            case ColumnKind.Guid: Fixed(isNull, 16, () => _w.Write(((Guid)value).ToByteArray())); break;
            case ColumnKind.DateTime:
                Fixed(isNull, 8, () =>
                {
                    var at = Convert.ToDateTime(value);
                    _w.Write((int)(at.Date - new DateTime(1900, 1, 1)).TotalDays);
                    _w.Write((uint)Math.Round(at.TimeOfDay.TotalMilliseconds * 0.3));
                });
                break;
            case ColumnKind.Date:
                Fixed(isNull, 3, () => Bytes((long)(((DateTime)value).Date - DateTime.MinValue).TotalDays, 3));
                break;
            case ColumnKind.Time:
                Fixed(isNull, 5, () => Bytes(((TimeSpan)value).Ticks, 5));
                break;
        }
    }

    private void Fixed(bool isNull, byte length, Action write)
    {
        _w.Write(isNull ? (byte)0 : length);
        if (!isNull)
            write();
    }

    private void Bytes(long value, int count)
    {
        for (var i = 0; i < count; i++)
            _w.Write((byte)(value >> (8 * i)));
    }

    private void DecimalValue(decimal value, byte scale)
    {
        var scaled = decimal.Round(value, scale) * (decimal)Math.Pow(10, scale);
        var bits = decimal.GetBits(decimal.Truncate(scaled));
        _w.Write((byte)(value >= 0 ? 1 : 0));
        _w.Write(bits[0]);
        _w.Write(bits[1]);
        _w.Write(bits[2]);
        _w.Write(0);
    }

    /// <summary> A value of a MAX type: its length, then it in one chunk, then the end mark; or the null mark. </summary>
    private void Plp(byte[] data)
    {
        if (data == null)
        {
            _w.Write(ulong.MaxValue);
            return;
        }
        _w.Write((ulong)data.Length);
        if (data.Length > 0)
        {
            // The whole value goes in one chunk, whereas SQL Server may split a PLP value over
            // several chunks.
            _w.Write(data.Length);
            _w.Write(data);
        }
        _w.Write(0);
    }
}
