using System.Data.SqlClient;
using System.Net;
using MisaZo.Enums;
using MisaZo.Types;

namespace MisaZo.Helpers
{
	public static class ConnectionStringHelper
	{
		/// <summary> The ADO.NET connection string for SQL Server. </summary>
		public static string ToString(ConnectionString connectionString)
		{
			// Every auth type but DBLogin uses Windows authentication, OSImpersonate included.
			var builder = new SqlConnectionStringBuilder
			{
				DataSource = ToServerAndInstanceString(connectionString),
				IntegratedSecurity = connectionString.AuthType != DatabaseAuthType.DBLogin,
			};
			// Left out when empty, so the server's default database for the login is used.
			if (!string.IsNullOrEmpty(connectionString.Database))
				builder.InitialCatalog = connectionString.Database;
			if (connectionString.AuthType == DatabaseAuthType.DBLogin)
			{
				builder.UserID = connectionString.Username ?? "";
				builder.Password = connectionString.Password ?? "";
			}
			if (!string.IsNullOrEmpty(connectionString.ApplicationName))
				builder.ApplicationName = connectionString.ApplicationName;
			// Rounded up to whole seconds, e.g. 1.2 seconds gives 2, so a positive timeout under a
			// second never becomes 0.
			if (connectionString.Timeout != null)
				builder.ConnectTimeout = (int)System.Math.Ceiling(connectionString.Timeout.Value.TotalSeconds);
			return builder.ConnectionString;
		}

		/// <summary> The server and instance as a data source names them: server\instance, or the server alone for the default instance. </summary>
		public static string ToServerAndInstanceString(ConnectionString connectionString)
			=> connectionString.Server + (string.IsNullOrEmpty(connectionString.Instance) ? "" : @"\" + connectionString.Instance);

		/// <summary> The Windows login to open the connection as, for <see cref="DatabaseAuthType.OSImpersonate"/> (user name as DOMAIN\user); null for the other kinds, which open as the program's user or with their SQL login. </summary>
		public static NetworkCredential GetImpersonateCredential(ConnectionString connectionString)
		{
			if (connectionString.AuthType != DatabaseAuthType.OSImpersonate)
				return null;
			var user = connectionString.Username ?? "";
			var slash = user.IndexOf('\\');
			return slash < 0 ? new NetworkCredential(user, connectionString.Password) : new NetworkCredential(user.Substring(slash + 1), connectionString.Password, user.Substring(0, slash));
		}
	}
}
