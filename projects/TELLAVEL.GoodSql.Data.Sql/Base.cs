/*
 * Runs SQL Server queries and hands each open reader to a caller's callback, in blocking and async
 * forms. Each call builds a new connection string, opens its own connection through
 * ConnectionOpenHelper, runs the query with no command timeout and then disposes the reader,
 * command and connection. EnsureObjectIdAndSchema uses the blocking form to look up an object's id
 * and schema in sys.objects. ServerDatabasePrefix qualifies the catalog views when a linked server
 * is involved.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text;
using System.Threading.Tasks;
using TELLAVEL.Databases.Interfaces;
using TELLAVEL.Databases.Objects;
using TELLAVEL.Databases.Service;
using TELLAVEL.GoodSql.Data.Helpers;
using TELLAVEL.GoodSql.Objects;
using MisaZo.Helpers;
using MisaZo.Types;

namespace TELLAVEL.GoodSql.Data.Sql
{
	public class Base : Interfaces.IBase
	{
		public void ExecuteReader(ConnectionString connectionString, Database database, string query, Action<IDataReader> processReader = null)
		{
			connectionString = new ConnectionString(connectionString);

			// The connection's Database is set only when there is no Server; objects on a linked
			// server are reached through ServerDatabasePrefix instead.
			if (database != null && database.Server == null)
			{
				connectionString.Database = database.Name;
			}

			using (var connection = CreateConnection(connectionString))
			{
				// an abort of the thread (the editor's autocompletion ends its work so at the next key) waits for the login to end: under Mono
				// an abort within the login is a login error, and the connection pool answers each open of the same string with it for seconds
				try { }
				finally { ConnectionOpenHelper.OpenConnectionAction(connectionString, connection); }

				using (var command = connection.CreateCommand())
				{
					// Zero lets the query run without any time limit, so long catalog queries are
					// not cut off.
					command.CommandTimeout = 0;
					command.CommandText = query;
					// With a null processReader the query still runs and the reader is disposed
					// unread.
					using (var reader = command.ExecuteReader())
						processReader?.Invoke(reader);
				}
			}
		}
		public void ExecuteReader(ConnectionString connectionString, string query, Action<IDataReader> processReader) => ExecuteReader(connectionString, null, query, processReader);

		/// <summary>
		/// The application name and a one-second Timeout are set on a new ConnectionString built
		/// from the argument before it becomes the SqlConnection string.
		/// </summary>
		public DbConnection CreateConnection(ConnectionString connectionString) => new SqlConnection(ConnectionStringHelper.ToString(new ConnectionString(connectionString) { ApplicationName = "TELLAVEL.GoodSql", Timeout = TimeSpan.FromSeconds(1) }));

		public async Task ExecuteReaderAsync(ConnectionString connectionString, Database database, string query, MisaZo.Delegates.ActionAsync<DbDataReader> processReader)
		{
			connectionString = new ConnectionString(connectionString);

			if (database != null && database.Server == null)
			{
				connectionString.Database = database.Name;
			}

			using (var connection = CreateConnection(connectionString))
			{
				await ConnectionOpenHelper.OpenConnectionActionAsync(connectionString, connection);

				using (var command = connection.CreateCommand())
				{
					command.CommandTimeout = 0;
					command.CommandText = query;
					using (var reader = await command.ExecuteReaderAsync())
						await processReader.InvokeAsync(reader);
				}
			}
		}
		public async Task ExecuteReaderAsync(ConnectionString connectionString, string query, MisaZo.Delegates.ActionAsync<DbDataReader> processReader) => await ExecuteReaderAsync(connectionString, null, query, processReader);

		protected void EnsureObjectIdAndSchema(ConnectionString connectionString, Database database, ObjectBase obj, params string[] types)
		{
			// An Id of 0 marks an object not yet resolved; objects that already have an id skip
			// the query.
			if (obj.Id == 0)
			{
				var secureObject = obj as SecureObjectBase;

				// Quotes in the name, schema and types are doubled, so O'Brien becomes 'O''Brien'.
				// Types U and V give IN ('U', 'V'). The schema test is added only when a schema
				// name is already known.
				ExecuteReader(
					connectionString,
					database,
					$@"SELECT object_id, s.schema_id, s.name AS schema_name
	FROM {ServerDatabasePrefix(database)}sys.objects AS o WITH (NOLOCK)
		LEFT JOIN {ServerDatabasePrefix(database)}sys.schemas AS s WITH (NOLOCK) ON s.schema_id = o.schema_id
	WHERE	
		o.name = '{obj.Name?.Replace("'", "''")}' AND {(secureObject != null && secureObject.Schema != null && !String.IsNullOrEmpty(secureObject.Schema.Name) ? $" s.name = '{secureObject.Schema.Name.Replace("'", "''")}' AND " : "")} 
		type IN ({types.ToDelimitedString(", ", (sb, t) => { sb.Append("'"); sb.Append(t?.Replace("'", "''")); sb.Append("'"); })});", 
				dr =>
				{
					// Only the first row is used; if no row matches, Id stays 0 and the schema is
					// unchanged.
					if (dr.Read())
					{
						obj.Id = (int)dr[0];

						// A schema the caller already named is kept; only a missing one is filled
						// from the query.
						if (secureObject != null && (secureObject.Schema == null || String.IsNullOrEmpty(secureObject.Schema.Name)))
						{
							secureObject.Schema = new Schema
							{
								Id = (int)dr[1],
								Name = (string)dr[2],
							};

						}
					}
				});
			}
		}

		/// <summary>
		/// The result is empty for a null database, "Database." without a server and
		/// "Server.Database." with one, each name escaped.
		/// </summary>
		protected string ServerDatabasePrefix(Database database)
		{
			var result = new StringBuilder();

			if (database != null)
			{
				if (database.Server != null)
				{
					result.Append(TELLAVEL.Databases.Service.Sql.EscapeName(database.Server.Name));
					result.Append(".");
				}

				result.Append(TELLAVEL.Databases.Service.Sql.EscapeName(database.Name));
				result.Append(".");
			}

			return result.ToString();
		}
	}
}
