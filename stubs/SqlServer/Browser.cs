// Stand-in for the SQL Server Browser (SSRP on UDP 1434 at 127.0.0.1): answers a request for every instance (0x02, 0x03)
// or for one by name (0x04) with this stand-in's one instance and its TCP port.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

static class Browser
{
    public const string InstanceName = "STANDIN";

    public static async Task RunAsync(int tcpPort)
    {
        using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1434));
        // The reply always names this one instance with a fixed version. The real Browser lists
        // every installed instance.
        var record = Encoding.ASCII.GetBytes($"ServerName;{IPAddress.Loopback};InstanceName;{InstanceName};IsClustered;No;Version;16.0.1000.6;tcp;{tcpPort};;");
        var answer = new byte[3 + record.Length];
        answer[0] = 0x05;
        answer[1] = (byte)record.Length;
        answer[2] = (byte)(record.Length >> 8);
        record.CopyTo(answer, 3);
        while (true)
        {
            var request = await udp.ReceiveAsync();
            var buffer = request.Buffer;
            var asked = buffer.Length > 0 && (buffer[0] is 0x02 or 0x03
                || buffer[0] == 0x04 && string.Equals(Encoding.ASCII.GetString(buffer, 1, buffer.Length - 1).TrimEnd('\0'), InstanceName, StringComparison.OrdinalIgnoreCase));
            if (asked)
                await udp.SendAsync(answer, answer.Length, request.RemoteEndPoint);
        }
    }
}
