/*
 * Runs the SQL Server editor's reads and generated scripts against a live server. The
 * StandInDatabase fixture creates one database with a random name for the test class. Every test
 * in the class shares that database, and Dispose drops it at the end. The table tests take their
 * definitions from GoodSqlScriptTests and run the editor's create, save and drop scripts through
 * the fixture. They read the objects back through the editor and compare them by definition. Each
 * table test uses its own name suffix so that tests in the shared database do not collide, and the
 * other tests cover listings, programmable objects, logins, linked servers, plain queries, login
 * failure, KILL and an aborted login.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using TELLAVEL.Databases.Objects;
using TELLAVEL.GoodSql.Data.Interfaces;
using TELLAVEL.GoodSql.Data.Sql;
using TELLAVEL.GoodSql.Objects;
using MisaZo.Enums;
using MisaZo.Types;
using Xunit;

namespace Tests
{
	/// <summary> A database of its own on the SQL Server stand-in (stubs/SqlServer, started by its start.sh), dropped at the end. </summary>
	public sealed class StandInDatabase : IDisposable
	{
		/// <summary>
		/// The one editor instance that every test reaches through the fixture, so all scripts and
		/// reads go through the same SqlServerEditor.
		/// </summary>
		public readonly IDatabaseEditor Editor = new SqlServerEditor();
		/// <summary>
		/// Server and password come from environment variables, with local defaults. The database
		/// is master, so CREATE and DROP DATABASE, logins and linked servers run outside the test
		/// database.
		/// </summary>
		public readonly ConnectionString Server = new ConnectionString
		{
			Server = Environment.GetEnvironmentVariable("GOODSQL_SERVER") ?? "localhost,14330",
			AuthType = DatabaseAuthType.DBLogin,
			Username = "sa",
			Password = Environment.GetEnvironmentVariable("GOODSQL_SA_PASSWORD") ?? "GoodSql.Stand-in1",
			Database = "master",
		};
		/// <summary>
		/// The first 8 hex digits of a fresh Guid, so two fixtures on one server get distinct
		/// databases. The name is also the prefix for the extra database, the login and the linked
		/// server that the tests create.
		/// </summary>
		public readonly Database Database = new Database("tests_" + Guid.NewGuid().ToString("N").Substring(0, 8));

		/// <summary>
		/// Called with no Database, as in Dispose, because the database does not exist yet when
		/// this statement runs.
		/// </summary>
		public StandInDatabase() => Editor.ExecuteReader(Server, null, "CREATE DATABASE " + Database.Name);

		/// <summary>
		/// Runs a script inside the test database. Scripts that the editor generates are passed
		/// here by the tests.
		/// </summary>
		public void Run(string script) => Editor.ExecuteReader(Server, Database, script);

		public void Dispose()
		{
			// Pooled connections still hold sessions in the test database, and SQL Server refuses
			// to drop a database that is in use, so the pools are emptied first.
			SqlConnection.ClearAllPools();
			Editor.ExecuteReader(Server, null, "DROP DATABASE " + Database.Name);
		}
	}

	/// <summary> The SQL Server editor's reads and scripts, run on the stand-in. </summary>
	public class GoodSqlServerTests : IClassFixture<StandInDatabase>
	{
		private readonly StandInDatabase _db;
		private IDatabaseEditor Editor => _db.Editor;

		public GoodSqlServerTests(StandInDatabase db) => _db = db;

		/// <summary> sales.Customers and sales.Orders (identity from 5 by 2, keys, an index with an included column and a filter, a default, a check, a foreign key). </summary>
		private static (Table Customers, Table Orders) Tables(string suffix)
		{
			// The suffix is appended to the shared table names (e.g. "A" gives OrdersA and
			// CustomersA), which keeps each test's tables apart in the shared database.
			var tables = GoodSqlScriptTests.Tables("sales", suffix, computed: false);
			// Identity start 5 with step 2: the first order inserted gets Id 5, which the rebuild
			// test checks, and the non-default step shows whether the identity reads back intact.
			tables.Orders.Identity.Start = 5;
			tables.Orders.Identity.Step = 2;
			return tables;
		}

		/// <summary>
		/// The schema is created only when it is missing, because the first table test creates
		/// "sales" and CREATE SCHEMA fails if the schema already exists. The table is then read
		/// back through a fresh Table holding only its name and schema, so the result comes wholly
		/// from the server's catalog.
		/// </summary>
		private Table Create(Table table)
		{
			if (!Editor.GetSchemas(_db.Server, _db.Database).Any(s => s.Name == table.Schema.Name))
				_db.Run(Editor.GetSchemaCreateScript(table.Schema));
			_db.Run(Editor.GetTableCreateScript(table, new TableCreateOptions()));
			return Editor.GetTable(_db.Server, _db.Database, new Table(table.Name, table.Schema));
		}

		/// <summary> How the tables differ, as GoodSql's comparisons see them: by definition, leaving out what the server assigns (ids, dates) and the order of constraints. </summary>
		private static string Differences(Table expected, Table actual)
		{
			// Copies with constraints ordered by type name then name, and indexes by name, so a
			// different read-back order does not count as a difference.
			Table Sorted(Table table) => new Table(table)
			{
				Constraints = table.Constraints.OrderBy(c => c.GetType().Name).ThenBy(c => c.Name).ToList(),
				Indexes = table.Indexes.OrderBy(i => i.Name).ToList(),
			};
			var (left, right) = (Sorted(expected), Sorted(actual));
			var comparer = new ObjectComparer<Table>();
			// Skips the ids and dates that the server assigns, the System flag, and the
			// back-references from members to other objects.
			comparer.PropertyIgnoreNeeded += (s, e) => e.Value = e.Parameter.Name is "Id" or "GenericId" or "Create" or "Alter" or "System" or "Table" or "IncomingForeignKeys" or "ReferencedColumns";
			// Objects reached by reference are compared by name instead of being walked. This
			// covers system types, schemas, tables other than the compared root (a foreign key's
			// referenced table matches on e.g. "sales.CustomersA"), foreign-key column pairs by
			// both column names, and columns outside the left table's own column list. The root
			// table and its own columns fall through and are compared in full.
			comparer.CompareObjectNeeded += (s, e) =>
			{
				if (e.First is SystemType a && e.Second is SystemType b)
					e.Value = a.Name == b.Name;
				else if (e.First is Schema sa && e.Second is Schema sb)
					e.Value = sa.Name == sb.Name;
				else if (e.First is Table ta && e.Second is Table tb && ta != left)
					e.Value = Sql.SchemaQualifiedName(ta, false) == Sql.SchemaQualifiedName(tb, false);
				else if (e.First is ForeignKeyConstraint.ColumnPair pa && e.Second is ForeignKeyConstraint.ColumnPair pb)
					e.Value = pa.Local.Name == pb.Local.Name && pa.Referenced.Name == pb.Referenced.Name;
				else if (e.First is Column ca && e.Second is Column cb && !left.Columns.Any(c => ReferenceEquals(c, ca)))
					e.Value = ca.Name == cb.Name;
			};
			// An empty string means the comparer found no difference, which is what the tests
			// assert.
			return string.Join("\n", comparer.CompareComplete(left, right));
		}

		[Fact]
		public void Login_whose_thread_is_aborted_as_the_editors_autocompletion_does_leaves_the_next_open_working()
		{
			// a relay to the stand-in that holds the server's first answer, so that the login waits in a read when its thread is aborted
			var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			// Port 0 lets the system pick a free loopback port, which is read back below for the
			// relayed connection string.
			listener.Start();
			var accepted = new ManualResetEventSlim();
			// For each client, the relay first connects to the real server and signals, then waits
			// 600 ms before piping bytes both ways. During that wait the client's login packets go
			// unanswered, so the login blocks in a read.
			Task.Run(async () =>
			{
				while (true)
				{
					var client = await listener.AcceptTcpClientAsync();
					var server = new System.Net.Sockets.TcpClient();
					// The server setting is taken as "host,port"; with the default, the host is
					// localhost and the port is 14330.
					var at = _db.Server.Server.Split(',');
					await server.ConnectAsync(at[0], int.Parse(at[1]));
					accepted.Set();
					await Task.Delay(600);
					_ = client.GetStream().CopyToAsync(server.GetStream());
					_ = server.GetStream().CopyToAsync(client.GetStream());
				}
			});
			// Same credentials as the fixture, but aimed at the relay's port.
			var relayed = new ConnectionString(_db.Server) { Server = "127.0.0.1," + ((System.Net.IPEndPoint)listener.LocalEndpoint).Port };
			try
			{
				var thread = new Thread(() => Editor.ExecuteReader(relayed, null, "SELECT 1"));
				thread.Start();
				// Waits up to 10 s for the relay to accept, then another 100 ms so the login has
				// sent its request and is waiting for the answer.
				accepted.Wait(TimeSpan.FromSeconds(10));
				Thread.Sleep(100);
				thread.Abort();
				thread.Join();

				// Runs straight after the abort, while an error left by the aborted open could
				// still be handed back again. The test passes only if this open succeeds.
				Editor.ExecuteReader(relayed, null, "SELECT 1"); // within the seconds a failed login would be answered again
			}
			finally
			{
				listener.Stop();
			}
		}

		[Fact]
		public void Databases_created_by_script_are_listed()
		{
			// Built from the fixture's name so it is unique on the server; the finally block drops
			// it even when an assertion fails.
			var name = _db.Database.Name + "_more";
			Editor.ExecuteReader(_db.Server, null, "CREATE DATABASE " + name);
			try
			{
				var databases = Editor.GetDatabases(_db.Server).ToList();
				// Checks the System flag both ways: false for the database just created, true for
				// master.
				Assert.Contains(databases, d => d.Name == name && !d.System);
				Assert.Contains(databases, d => d.Name == "master" && d.System);
			}
			finally
			{
				Editor.ExecuteReader(_db.Server, null, "DROP DATABASE " + name);
			}
		}

		[Fact]
		public void A_created_table_reads_back_with_its_columns_identity_keys_indexes_and_constraints()
		{
			var (customers, orders) = Tables("A");
			// Customers goes first because the orders table's foreign key needs its referenced
			// table to exist.
			Create(customers);
			var read = Create(orders);

			Assert.Contains(Editor.GetSchemas(_db.Server, _db.Database), s => s.Name == "sales");
			Assert.Contains(Editor.GetTables(_db.Server, _db.Database), t => t.Name == "OrdersA" && t.Schema.Name == "sales");
			Assert.Equal("", Differences(orders, read));
			Assert.Equal("sales.CustomersA", Sql.SchemaQualifiedName(read.Constraints.OfType<ForeignKeyConstraint>().Single().ReferencedTable, false));
			// The referenced side sees the order table's foreign key through IncomingForeignKeys
			// when it is read on its own.
			Assert.Equal(new[] { "FK_Orders_CustomersA" }, Editor.GetTable(_db.Server, _db.Database, new Table("CustomersA", new Schema("sales"))).IncomingForeignKeys.Select(f => f.Name));
		}

		[Fact]
		public void A_save_script_runs_and_the_table_then_shows_the_edit_and_a_rebuild_keeps_the_rows()
		{
			var (customers, orders) = Tables("B");
			Create(customers);
			var original = Create(orders);
			var edited = new Table(original);
			// A length of -1 is how SQL Server's catalog reports nvarchar(max).
			edited.Columns.Add(new Column { Name = "Note", TypeWithLength = GoodSqlScriptTests.Type("nvarchar", -1), Nullable = true, Table = edited });
			edited.Columns.Single(c => c.Name == "Number").TypeWithLength.MaxLength = 40;
			edited.Columns.Single(c => c.Name == "Price").Name = "UnitPrice";
			edited.Constraints.Remove(edited.Constraints.OfType<CheckConstraint>().Single());
			// Written in the form in which SQL Server stores check definitions, so the definition
			// read back compares equal.
			edited.Constraints.Add(new CheckConstraint { Name = "CK_OrdersB_Price", Definition = "([UnitPrice]>=(0))", Table = edited });
			edited.Constraints.OfType<DefaultConstraint>().Single().Definition = "((2))";
			edited.Constraints.OfType<ForeignKeyConstraint>().Single().Name = "FK_OrdersB_Customer";

			// The save script is derived from the difference between original and edited: a new
			// column, a widened one, a rename, a replaced check, a new default and a renamed
			// foreign key.
			_db.Run(Editor.GetTableSaveScript(original, edited, new TableCompareOptions()));
			var read = Editor.GetTable(_db.Server, _db.Database, new Table("OrdersB", new Schema("sales")));

			Assert.Equal("", Differences(edited, read));

			// SCOPE_IDENTITY supplies the customer's new Id. Status is left out, so it takes the
			// edited default 2, and the order gets Id 5 from the identity start.
			_db.Run("INSERT INTO sales.CustomersB (Name) VALUES (N'Ann'); INSERT INTO sales.OrdersB (Number, CustomerId, UnitPrice) VALUES (N'A-1', SCOPE_IDENTITY(), 2.5)");
			var rebuilt = new Table(read);
			// SQL Server cannot alter an identity's step in place, so the script must rebuild the
			// table through a Tmp_ copy, which the next assertion checks.
			rebuilt.Identity.Step = 3;
			var script = Editor.GetTableSaveScript(read, rebuilt, new TableCompareOptions());
			Assert.Contains("Tmp_OrdersB", script);
			_db.Run(script);

			read = Editor.GetTable(_db.Server, _db.Database, new Table("OrdersB", new Schema("sales")));
			Assert.Equal(3, read.Identity.Step);
			Assert.Equal(new[] { "PK_OrdersB", "UQ_Orders_NumberB", "IX_Orders_CustomerB" }, read.Indexes.Select(i => i.Name));
			var rows = new List<string>();
			Editor.ExecuteReader(_db.Server, _db.Database, "SELECT Id, Number, Status, UnitPrice FROM sales.OrdersB", r => { while (r.Read()) rows.Add($"{r[0]} {r[1]} {r[2]} {r[3]}"); });
			// The copied row keeps Id 5 and Status 2, and 2.5 reads back as 2.50 from the price
			// column.
			Assert.Equal(new[] { "5 A-1 2 2.50" }, rows);
		}

		[Fact]
		public void Dropping_a_table_drops_the_foreign_keys_that_reference_it()
		{
			var (customers, orders) = Tables("C");
			// Reading customers back gives the table with its incoming foreign keys, which the
			// drop script needs: SQL Server will not drop a table while a foreign key references
			// it.
			var read = Create(customers);
			Create(orders);

			_db.Run(Editor.GetTableDropScript(Editor.GetTable(_db.Server, _db.Database, read)));

			Assert.DoesNotContain(Editor.GetTables(_db.Server, _db.Database), t => t.Name == "CustomersC");
			// The orders table survives the drop, but without its foreign key.
			Assert.Empty(Editor.GetTable(_db.Server, _db.Database, new Table("OrdersC", new Schema("sales"))).Constraints.OfType<ForeignKeyConstraint>());
		}

		[Fact]
		public void Views_procedures_functions_triggers_and_synonyms_are_listed_with_their_definitions()
		{
			// The Single() assertions below rely on these objects being the only ones of their
			// kind in the shared database.
			_db.Run("CREATE TABLE dbo.Items (Id INT NOT NULL PRIMARY KEY, Name NVARCHAR(20) NULL)");
			_db.Run("CREATE VIEW dbo.ItemNames AS SELECT Id, Name FROM dbo.Items WHERE Name IS NOT NULL");
			_db.Run("CREATE PROCEDURE dbo.AddItem @id INT, @name NVARCHAR(20) AS BEGIN INSERT INTO dbo.Items (Id, Name) VALUES (@id, @name) END");
			_db.Run("CREATE FUNCTION dbo.Twice (@x INT) RETURNS INT AS BEGIN RETURN @x * 2 END");
			_db.Run("CREATE FUNCTION dbo.AllItems () RETURNS TABLE AS RETURN SELECT * FROM dbo.Items");
			_db.Run("CREATE TRIGGER dbo.ItemsChanged ON dbo.Items AFTER INSERT AS BEGIN PRINT 'changed' END");
			_db.Run("CREATE SYNONYM dbo.Things FOR dbo.Items");
			var server = _db.Server;
			var db = _db.Database;

			// Created as dbo.ItemNames, but the text reads back with the name bracketed.
			Assert.Equal("CREATE VIEW [dbo].[ItemNames] AS SELECT Id, Name FROM dbo.Items WHERE Name IS NOT NULL", Editor.GetViews(server, db, true).Single().Text);
			Assert.Equal("CREATE PROCEDURE [dbo].[AddItem] @id INT, @name NVARCHAR(20) AS BEGIN INSERT INTO dbo.Items (Id, Name) VALUES (@id, @name) END", Editor.GetStoredProcs(server, db, true).Single().Text);
			Assert.Equal("Twice Scalar", Editor.GetFunctionsScalar(server, db, false).Select(f => f.Name + " " + f.Type).Single());
			Assert.Equal("AllItems Table", Editor.GetFunctionsTable(server, db, false).Select(f => f.Name + " " + f.Type).Single());
			Assert.Equal("ItemsChanged", Editor.GetTriggers(server, db, new Table("Items", new Schema("dbo")), false).Single().Name);
			Assert.Empty(Editor.GetTriggers(server, db, new Table("Other", new Schema("dbo")), false));
			// Unlike the view and procedure, the synonym's text reads back exactly as it was
			// typed.
			Assert.Equal("CREATE SYNONYM dbo.Things FOR dbo.Items", Editor.GetSynonyms(server, db).Single().Text);
			Assert.Equal(new[] { "Id int", "Name nvarchar" }, Editor.GetProgObjectColumns(server, db, new View { Name = "ItemNames", Schema = new Schema("dbo") }).Select(c => c.Name + " " + c.TypeWithLength.Type.Name));

			var view = Editor.GetProgObject(server, db, new View { Name = "ItemNames", Schema = new Schema("dbo") });
			// The clone is edited so that the original view still serves as the "before" side of
			// the save script and as the object to drop.
			var changed = (View)view.Clone();
			changed.Text = changed.Text.Replace("IS NOT NULL", "<> ''");
			_db.Run(Editor.GetProgObjectSaveScript(view, changed));
			Assert.EndsWith("WHERE Name <> ''", Editor.GetProgObject(server, db, new View { Name = "ItemNames", Schema = new Schema("dbo") }).Text);
			_db.Run(Editor.GetProgObjectDropScript(view));
			Assert.Empty(Editor.GetViews(server, db, false));
		}

		[Fact]
		public void Queries_as_a_user_types_them_run()
		{
			_db.Run("CREATE TABLE dbo.[Notes] ([Id] INT IDENTITY(1, 1) NOT NULL, [Text] NVARCHAR(100) NOT NULL, [At] DATETIME NULL, [Done] BIT NOT NULL DEFAULT 0)");
			// The doubled quote stores it's. The DELETE matches no row and the batch still
			// succeeds.
			_db.Run("INSERT INTO dbo.Notes ([Text], At) VALUES (N'it''s', GETDATE()), (N'b', NULL); UPDATE dbo.Notes SET Done = 1 WHERE [Text] = N'b'; DELETE FROM dbo.Notes WHERE Id = 99");
			var rows = new List<object[]>();
			// Only row b has Done = 1, so TOP and ORDER BY leave exactly one row.
			Editor.ExecuteReader(_db.Server, _db.Database, "SELECT TOP (1) n.[Text], ISNULL(n.At, GETDATE()) AS At, n.Done, LEN(n.[Text]) AS Length FROM dbo.Notes AS n WITH (NOLOCK) WHERE n.Done = 1 ORDER BY n.Id DESC", r =>
			{
				while (r.Read())
				{
					var row = new object[r.FieldCount];
					r.GetValues(row);
					rows.Add(row);
				}
			});

			var only = Assert.Single(rows);
			Assert.Equal("b", only[0]);
			// At comes back as a DateTime even though b's stored At is NULL, because ISNULL
			// replaces it with GETDATE().
			Assert.IsType<DateTime>(only[1]);
			// A bit column reads as bool, and LEN of "b" is 1.
			Assert.Equal(true, only[2]);
			Assert.Equal(1, only[3]);

			using (var connection = (SqlConnection)Editor.CreateConnection(new ConnectionString(_db.Server) { Database = _db.Database.Name }))
			{
				connection.Open();
				var command = new SqlCommand("SELECT [Text] FROM dbo.Notes WHERE Id = @id AND [Text] = @text AND Done = @done", connection);
				// Id 1 is the first inserted row, it's, whose Done kept its default of 0.
				command.Parameters.AddWithValue("@id", 1);
				command.Parameters.AddWithValue("@text", "it's");
				command.Parameters.AddWithValue("@done", false);
				Assert.Equal("it's", command.ExecuteScalar());
			}
		}

		[Fact]
		public void Logins_and_linked_servers_are_scripted_and_read_back()
		{
			// Logins are server-wide, so the database's unique name keeps this login's name from
			// clashing.
			var login = "login_" + _db.Database.Name;
			_db.Run(Editor.GetUserCreateScript(new User { Name = login, AuthType = DatabaseAuthType.DBLogin, Password = "pw1", DefaultDatabase = new Database("master"), Roles = { new Role { Name = "dbcreator" } } }, true));
			var user = Editor.GetUsers(_db.Server).Single(u => u.Name == login);
			Assert.Equal(DatabaseAuthType.DBLogin, user.AuthType);
			Assert.Equal(new[] { "dbcreator" }, Editor.GetUser(_db.Server, user).Roles.Select(r => r.Name));
			Assert.Contains(Editor.GetServerRoles(_db.Server), r => r.Name == "sysadmin");
			// The same Id lets the save script find the existing login even though its name
			// changes. The role's Id is looked up on the server.
			var edited = new User { Id = user.Id, Name = login + "_2", AuthType = DatabaseAuthType.DBLogin, Password = "pw2", Roles = { new Role { Name = "sysadmin", Id = Editor.GetServerRoles(_db.Server).Single(r => r.Name == "sysadmin").Id } } };
			_db.Run(Editor.GetUserSaveScript(Editor.GetUser(_db.Server, user), edited));
			Assert.Equal(new[] { "sysadmin" }, Editor.GetUser(_db.Server, user).Roles.Select(r => r.Name));
			_db.Run(Editor.GetUserDropScript(edited));
			// StartsWith covers both the old and the renamed login.
			Assert.DoesNotContain(Editor.GetUsers(_db.Server), u => u.Name.StartsWith(login));

			var linked = new LinkedServer("REMOTE_" + _db.Database.Name) { Provider = "SQLNCLI", DataSource = "remote.example", DatabaseName = "db", Username = "u", RpcOutEnabled = true };
			// Run inside the test database, yet the linked server is created at server level, as
			// the read-back through the server shows.
			Editor.ExecuteReader(_db.Server, _db.Database, Editor.GetLinkedServerCreateScript(linked));
			var read = Editor.GetLinkedServers(_db.Server).Single(l => l.Name == linked.Name); // a server object, kept in master
			// RpcOutEnabled was set and reads back True; RpcEnabled was left unset and reads back
			// False.
			Assert.Equal("REMOTE_" + _db.Database.Name + " SQLNCLI remote.example db u True False", $"{read.Name} {read.Provider} {read.DataSource} {read.DatabaseName} {read.Username} {read.RpcOutEnabled} {read.RpcEnabled}");
			Editor.ExecuteReader(_db.Server, _db.Database, Editor.GetLinkedServerDropScript(linked));
			Assert.DoesNotContain(Editor.GetLinkedServers(_db.Server), l => l.Name == linked.Name);
			// the procedures as a user types them in a query on another database: the linked server is still the server's
			_db.Run($"EXEC sp_addlinkedserver @server = N'{linked.Name}', @srvproduct = N'', @provider = N'SQLNCLI', @datasrc = N'otherhost'");
			Assert.Contains(Editor.GetLinkedServers(_db.Server), l => l.Name == linked.Name);
			_db.Run($"EXEC sp_dropserver @server = N'{linked.Name}'");
			Assert.DoesNotContain(Editor.GetLinkedServers(_db.Server), l => l.Name == linked.Name);
		}

		[Fact]
		public void A_wrong_password_is_refused_with_the_login_error()
		{
			using (var connection = Editor.CreateConnection(new ConnectionString(_db.Server) { Password = "wrong" }))
				Assert.Equal(18456, Assert.Throws<SqlException>(() => connection.Open()).Number);
		}

		[Fact]
		public void A_long_query_is_ended_by_kill_from_a_second_connection()
		{
			using (var running = (SqlConnection)Editor.CreateConnection(_db.Server))
			using (var killer = (SqlConnection)Editor.CreateConnection(_db.Server))
			{
				running.Open();
				killer.Open();
				// @@SPID is the running connection's session id, the target for KILL.
				var spid = new SqlCommand("SELECT @@SPID", running).ExecuteScalar();
				// A 30-second wait with no client timeout, so only the KILL can end it early.
				var query = Task.Run(() => new SqlCommand("WAITFOR DELAY '00:00:30'", running) { CommandTimeout = 0 }.ExecuteNonQuery());
				// Gives the wait time to start on the server before it is killed.
				Thread.Sleep(500);

				new SqlCommand("KILL " + spid, killer).ExecuteNonQuery();

				// 10 s is well under the 30-second wait, so finishing in time shows the KILL ended
				// the query.
				Assert.True(((IAsyncResult)query).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(10)));
				Assert.IsType<SqlException>(query.Exception.InnerException);
				// The session is gone, so a second KILL fails with 6106, the error for a process
				// id that is not active.
				Assert.Equal(6106, Assert.Throws<SqlException>(() => new SqlCommand("KILL " + spid, killer).ExecuteNonQuery()).Number);
			}
		}
	}
}
