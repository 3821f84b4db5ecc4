using System.Data.SqlClient;
using MisaZo.Enums;
using MisaZo.Types;

namespace MisaZo.Helpers
{
	public static class ConnectionStringHelper
	{
		/// <summary> The ADO.NET connection string for SQL Server. </summary>
		public static string ToString(ConnectionString connectionString)
		{
			var builder = new SqlConnectionStringBuilder
			{
				DataSource = connectionString.Server + (string.IsNullOrEmpty(connectionString.Instance) ? "" : @"\" + connectionString.Instance),
				IntegratedSecurity = connectionString.AuthType != DatabaseAuthType.DBLogin,
			};
			if (!string.IsNullOrEmpty(connectionString.Database))
				builder.InitialCatalog = connectionString.Database;
			if (connectionString.AuthType == DatabaseAuthType.DBLogin)
			{
				builder.UserID = connectionString.Username ?? "";
				builder.Password = connectionString.Password ?? "";
			}
			if (!string.IsNullOrEmpty(connectionString.ApplicationName))
				builder.ApplicationName = connectionString.ApplicationName;
			if (connectionString.Timeout != null)
				builder.ConnectTimeout = (int)System.Math.Ceiling(connectionString.Timeout.Value.TotalSeconds);
			return builder.ConnectionString;
		}
	}
}
