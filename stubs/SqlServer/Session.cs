// Stand-in for SQL Server: one client connection, from pre-login and login to its batches, on a PostgreSQL connection of the same login.
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Text;
using System.Threading.Channels;
using Npgsql;

namespace SqlServerStandIn;

class Session : IDisposable
{
    public const string ServerName = "GOODSQL";

    private readonly TcpClient _client;
    private readonly TdsConnection _tds;
    private readonly Channel<Message> _messages = Channel.CreateUnbounded<Message>();
    private CancellationTokenSource _running;

    public Session(TcpClient client, int spid)
    {
        _client = client;
        _tds = new TdsConnection(client.GetStream());
        Spid = spid;
    }

    /// <summary> A session without a client, of the stand-in's SQL Agent: it runs a job step as the login that started the job. </summary>
    public Session(string user, string password, int spid)
    {
        (User, Password, Spid) = (user, password, spid);
    }

    public int Spid { get; }

    public string User { get; private set; }

    public string Password { get; private set; }

    public NpgsqlConnection Connection { get; set; }

    public string Database => Connection?.Database;

    public async Task RunAsync()
    {
        _ = Task.Run(ReadLoopAsync);
        var prelogin = await _messages.Reader.ReadAsync();
        if (prelogin.Type != PacketType.PreLogin)
            return;
        var reply = new TokenWriter();
        reply.PreLoginResponse();
        await _tds.WriteAsync(reply.ToArray());

        var login = await _messages.Reader.ReadAsync();
        if (login.Type != PacketType.Login7 || !await LoginAsync(login.Data))
            return;

        var executor = new Executor(this);
        await foreach (var message in _messages.Reader.ReadAllAsync())
        {
            reply = new TokenWriter();
            var request = message.Type switch
            {
                PacketType.SqlBatch => (BatchText(message.Data), null),
                PacketType.Rpc => Rpc.ReadExecuteSql(message.Data),
                _ => null,
            };
            if (request is var (text, parameters))
            {
                _running = new CancellationTokenSource();
                try
                {
                    await executor.ExecuteBatchAsync(text, reply, _running.Token, parameters);
                }
                catch (OperationCanceledException) when (_running.IsCancellationRequested)
                {
                    if (!_client.Connected)
                        return;
                    reply = new TokenWriter();
                }
            }
            else if (message.Type == PacketType.Attention)
                reply.Done(TokenWriter.DoneAttention, 0, 0);
            else
            {
                // Other message kinds, such as transaction manager requests, get error 50000 here,
                // where SQL Server would process them.
                reply.Message(true, 50000, 1, 16, "The SQL Server stand-in takes SQL batches and sp_executesql only.", ServerName, 1);
                reply.Done(TokenWriter.DoneError, 0, 0);
            }
            _running = null;
            if (reply.Length > 0)
                await _tds.WriteAsync(reply.ToArray());
        }
    }

    /// <summary> The text of a SQL batch: UCS-2, after its headers. </summary>
    private static string BatchText(byte[] data)
    {
        var headers = BinaryPrimitives.ReadInt32LittleEndian(data);
        return Encoding.Unicode.GetString(data, headers, data.Length - headers);
    }

    /// <summary> Reads the client's messages as they come; an attention cancels the running batch at once. </summary>
    private async Task ReadLoopAsync()
    {
        try
        {
            while (await _tds.ReadAsync(CancellationToken.None) is { } message)
            {
                if (message.Type == PacketType.Attention)
                    Cancel();
                await _messages.Writer.WriteAsync(message);
            }
        }
        catch (Exception)
        {
        }
        _messages.Writer.TryComplete();
        Cancel();
    }

    /// <summary> Stops the running batch (its PostgreSQL command is cancelled). </summary>
    public void Cancel()
    {
        try
        {
            _running?.Cancel();
        }
        catch (ObjectDisposedException)
        {
        }
    }

    /// <summary> KILL: ends the running command and the connection. </summary>
    public void Kill()
    {
        Cancel();
        _client.Close();
    }

    private async Task<bool> LoginAsync(byte[] data)
    {
        string Text(int offsetAt) =>
            Encoding.Unicode.GetString(data, BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(offsetAt)), BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(offsetAt + 2)) * 2);

        var packetSize = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(8));
        User = Text(40);
        var passwordBytes = new byte[BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(46)) * 2];
        Array.Copy(data, BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(44)), passwordBytes, 0, passwordBytes.Length);
        for (var i = 0; i < passwordBytes.Length; i++)
        {
            var b = (byte)(passwordBytes[i] ^ 0xA5);
            passwordBytes[i] = (byte)((b << 4) | (b >> 4));
        }
        Password = Encoding.Unicode.GetString(passwordBytes);
        var database = Text(68);

        var reply = new TokenWriter();
        try
        {
            // With no database in the login this opens master, whereas SQL Server uses the login's
            // default database.
            Connection = await OpenAsync(string.IsNullOrEmpty(database) ? "master" : database);
        }
        catch (PostgresException e) when (e.SqlState == "3D000")
        {
            reply.Message(true, 4060, 1, 11, $"Cannot open database \"{database}\" requested by the login. The login failed.", ServerName, 1);
            reply.Message(true, 18456, 1, 14, $"Login failed for user '{User}'.", ServerName, 1);
        }
        catch (PostgresException e)
        {
            Console.Error.WriteLine($"login of {User} to {database}: {e.Message}");
            reply.Message(true, 18456, 1, 14, $"Login failed for user '{User}'.", ServerName, 1);
        }
        if (Connection == null)
        {
            reply.Done(TokenWriter.DoneError, 0, 0);
            await _tds.WriteAsync(reply.ToArray());
            return false;
        }

        reply.EnvChangeDatabase(Connection.Database, "master");
        reply.EnvChangeCollation();
        reply.LoginAck("Microsoft SQL Server");
        reply.EnvChangePacketSize(packetSize);
        reply.Done(0, 0, 0);
        await _tds.WriteAsync(reply.ToArray());
        // The packet size is taken as the client asks, without the 512 to 32767 range that SQL
        // Server holds it to.
        _tds.PacketSize = packetSize;
        return true;
    }

    /// <summary> A PostgreSQL connection of this login to the database, its catalog views made first where they are missing. </summary>
    public async Task<NpgsqlConnection> OpenAsync(string database)
    {
        var builder = new NpgsqlConnectionStringBuilder
        {
            Host = Program.PostgresHost,
            Port = Program.PostgresPort,
            Username = User,
            Password = Password,
            Database = database,
            Pooling = false,
            ApplicationName = "SQL Server stand-in, SPID " + Spid,
            SearchPath = "dbo,public",
            CommandTimeout = 0,
        };
        var connection = new NpgsqlConnection(builder.ConnectionString);
        await connection.OpenAsync();
        await Catalog.EnsureAsync(connection);
        return connection;
    }

    /// <summary> USE: the session goes on in another database. </summary>
    public async Task ChangeDatabaseAsync(string database, TokenWriter reply)
    {
        // Each USE opens a new PostgreSQL connection and closes the old one, so temporary tables
        // and settings of the session are lost, whereas in SQL Server they outlive a change of
        // database.
        var connection = await OpenAsync(database);
        var old = Connection.Database;
        await Connection.DisposeAsync();
        Connection = connection;
        reply.EnvChangeDatabase(connection.Database, old);
        reply.Message(false, 5701, 2, 0, $"Changed database context to '{connection.Database}'.", ServerName, 1);
    }

    public void Dispose()
    {
        Connection?.Dispose();
        _client?.Dispose();
    }
}
