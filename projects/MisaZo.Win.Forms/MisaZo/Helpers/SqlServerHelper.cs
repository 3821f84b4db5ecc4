using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MisaZo.Types;

namespace MisaZo.Helpers
{
	/// <summary> Finds SQL Server instances through the SQL Server Browser (SSRP, UDP port 1434) and lists a server's databases. </summary>
	public static class SqlServerHelper
	{
		public class Instance
		{
			public string ServerName { get; set; }
			public string InstanceName { get; set; }
			public string Version { get; set; }
			public int? TcpPort { get; set; }
		}

		public class Database
		{
			public string Name { get; set; }
		}

		/// <summary> Where <see cref="Seek"/> asks: the addresses of the application setting SqlServerBrowserAddresses (separated by ';'), else the local network's broadcast address. </summary>
		public static string[] BrowserAddresses { get; set; } = (ConfigurationManager.AppSettings["SqlServerBrowserAddresses"] ?? IPAddress.Broadcast.ToString()).Split(';');

		public static TimeSpan BrowserTimeout { get; set; } = TimeSpan.FromSeconds(1);

		/// <summary> The instances that answer at <see cref="BrowserAddresses"/>. </summary>
		public static IEnumerable<Instance> Seek() => BrowserAddresses.SelectMany(address => Ask(address, 0x02)).ToList();

		/// <summary> The names of the server's instances. </summary>
		public static IEnumerable<string> GetInstances(string server) => Ask(server, 0x03).Select(i => i.InstanceName).ToList();

		public static IEnumerable<Database> GetDatabases(ConnectionString connectionString)
		{
			var result = new List<Database>();
			using (var connection = new SqlConnection(ConnectionStringHelper.ToString(connectionString)))
			using (var command = new SqlCommand("SELECT name FROM sys.databases ORDER BY name", connection))
			{
				connection.Open();
				using (var reader = command.ExecuteReader())
					while (reader.Read())
						result.Add(new Database { Name = reader.GetString(0) });
			}
			return result;
		}

		/// <summary> Sends an SSRP request (0x02 to all listening, 0x03 to one server) and reads the SVR_RESP answers until none comes within the timeout. </summary>
		private static IEnumerable<Instance> Ask(string address, byte request)
		{
			var result = new List<Instance>();
			using (var client = new UdpClient { EnableBroadcast = true })
			{
				// Receive throws SocketException once no answer comes within this time, and that
				// ends the receive loop.
				client.Client.ReceiveTimeout = (int)BrowserTimeout.TotalMilliseconds;
				// One request byte to UDP port 1434.
				client.Send(new[] { request }, 1, address, 1434);
				try
				{
					while (true)
					{
						var from = new IPEndPoint(IPAddress.Any, 0);
						var answer = client.Receive(ref from);
						// SVR_RESP: byte 0 is 0x05, bytes 1 and 2 a little-endian length, then
						// ASCII text. The length is cut to the bytes received: 0x2A and 0x01 give
						// 0x012A = 298.
						if (answer.Length > 3 && answer[0] == 0x05)
							result.AddRange(Parse(Encoding.ASCII.GetString(answer, 3, Math.Min(answer.Length - 3, answer[1] | answer[2] << 8))));
					}
				}
				catch (SocketException)
				{
				}
			}
			return result;
		}

		/// <summary> Reads "ServerName;x;InstanceName;y;...;tcp;1433;;" records, each a list of name and value pairs ended by ";;". </summary>
		private static IEnumerable<Instance> Parse(string text)
		{
			foreach (var record in text.Split(new[] { ";;" }, StringSplitOptions.RemoveEmptyEntries))
			{
				var parts = record.Split(';');
				var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				// Reads name and value pairs. A trailing name without a value is dropped, and a
				// repeated name keeps the later value.
				for (var i = 0; i + 1 < parts.Length; i += 2)
					values[parts[i]] = parts[i + 1];
				// Records without a ServerName are skipped.
				if (!values.TryGetValue("ServerName", out var serverName))
					continue;
				yield return new Instance
				{
					ServerName = serverName,
					InstanceName = values.TryGetValue("InstanceName", out var instanceName) ? instanceName : null,
					Version = values.TryGetValue("Version", out var version) ? version : null,
					TcpPort = values.TryGetValue("tcp", out var port) && int.TryParse(port, out var number) ? number : (int?)null,
				};
			}
		}
	}
}
