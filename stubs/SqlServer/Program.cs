// Stand-in for SQL Server: listens for TDS clients on 127.0.0.1 and runs their T-SQL on PostgreSQL; its Browser answers SSRP on UDP 1434.
// Usage: SqlServerStandIn <port> [PostgreSQL host[:port]]
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

namespace SqlServerStandIn;

static class Program
{
    public static string PostgresHost = "127.0.0.1";
    public static int PostgresPort = 5432;

    /// <summary> The open sessions by their SPID, for KILL. </summary>
    public static readonly ConcurrentDictionary<int, Session> Sessions = new();

    private static int _lastSpid = 50;

    public static async Task Main(string[] args)
    {
        var port = args.Length > 0 ? int.Parse(args[0]) : 1433;
        if (args.Length > 1)
        {
            var parts = args[1].Split(':');
            PostgresHost = parts[0];
            if (parts.Length > 1)
                PostgresPort = int.Parse(parts[1]);
        }

        _ = Browser.RunAsync(port).ContinueWith(t => Console.Error.WriteLine($"browser: {t.Exception?.InnerException?.Message}"), TaskContinuationOptions.OnlyOnFaulted);
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}, running on PostgreSQL at {PostgresHost}:{PostgresPort}");
        while (true)
        {
            var client = await listener.AcceptTcpClientAsync();
            // SPIDs here only grow, from 51 upward, and none is handed out again after its session
            // ends, unlike SQL Server, which reuses freed session ids.
            var session = new Session(client, Interlocked.Increment(ref _lastSpid));
            Sessions[session.Spid] = session;
            _ = Task.Run(async () =>
            {
                try
                {
                    await session.RunAsync();
                }
                catch (Exception e) when (e is not System.Threading.Channels.ChannelClosedException)
                {
                    Console.Error.WriteLine($"session {session.Spid}: {e.Message}");
                }
                finally
                {
                    Sessions.TryRemove(session.Spid, out _);
                    session.Dispose();
                }
            });
        }
    }
}
