/*
 * Tests the scripts the T-SQL editor generates for tables, schemas, renames, linked servers,
 * logins and msdb jobs, plus the code and stored procedure writers, comparing text without a
 * server. Tables builds a fixed in-memory model of two related tables. Most tests copy it with the
 * Table copy constructor, edit the copy and check the script against expected fragments. Flat
 * makes whitespace irrelevant, and InOrder checks that fragments appear in the given order while
 * allowing anything between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TELLAVEL.Databases.DTOs;
using TELLAVEL.Databases.Objects;
using TELLAVEL.GoodSql.Data.Interfaces;
using TELLAVEL.GoodSql.Data.Sql;
using TELLAVEL.GoodSql.Objects;
using MisaZo.Enums;
using MisaZo.Types.Expression;
using Xunit;
using X = TELLAVEL.Databases.Objects.Expression;

namespace Tests
{
	/// <summary> The SQL Server editor's scripts and the T-SQL writer, as GoodSql calls them (no server). </summary>
	public class GoodSqlScriptTests
	{
		private static readonly IDatabaseEditor Editor = new SqlServerEditor();

		/// <summary> The script with every run of blanks made one space. </summary>
		internal static string Flat(string script) => Regex.Replace(script, @"\s+", " ").Trim();

		/// <summary> Asserts that the parts stand in the script in this order. </summary>
		internal static void InOrder(string script, params string[] parts)
		{
			// Each search starts at the end of the previous match, so each part must begin after
			// the previous one ends. A part listed twice needs two occurrences in the script. The
			// comparison is ordinal, so case counts.
			var flat = Flat(script);
			var at = 0;
			foreach (var part in parts)
			{
				var found = flat.IndexOf(part, at, StringComparison.Ordinal);
				Assert.True(found >= 0, "Missing after position " + at + ": " + part + "\nin: " + flat);
				at = found + part.Length;
			}
		}

		/// <summary>
		/// length goes to MaxLength and the third argument to Precision. For example,
		/// Type("decimal", 10, 2) is written as DECIMAL(10, 2), and Type("nvarchar", -1) as
		/// NVARCHAR(MAX).
		/// </summary>
		internal static TypeDefinition Type(string name, int length = 0, int? scale = null) => new TypeDefinition(new SystemType(name)) { MaxLength = length, Precision = scale };

		/// <summary> dbo.Orders: Id identity and primary key, Number unique, CustomerId foreign key, Status default and check, Total computed, an index with an included column and a filter. </summary>
		private static Table Orders() => Tables().Orders;

		/// <summary> Customers (Id identity and primary key, Name) and Orders as <see cref="Orders"/> gives it, in the schema, their parts' names ending in the suffix. </summary>
		internal static (Table Customers, Table Orders) Tables(string schema = "dbo", string suffix = "", bool computed = true)
		{
			var customers = new Table("Customers" + suffix, new Schema(schema));
			var table = new Table("Orders" + suffix, new Schema(schema));
			// Ids are numbered from 1 per table in the order columns and indexes are added, and
			// every new column gets its owner table.
			Column Add(Table owner, string name, TypeDefinition type)
			{
				var column = new Column { Id = owner.Columns.Count + 1, Name = name, TypeWithLength = type, Table = owner };
				owner.Columns.Add(column);
				return column;
			}
			Index AddIndex(Table owner, string name, IndexStyle style, IndexType type, Column column, Direction direction = Direction.Ascending)
			{
				// The suffix is added to index names as well as table and constraint names, so two
				// sets built with different suffixes share no names.
				var index = new Index { Id = owner.Indexes.Count + 1, Name = name + suffix, Style = style, Type = type, Table = owner };
				index.Columns.Add(new Index.IndexedColumn(column, direction));
				owner.Indexes.Add(index);
				return index;
			}
			var customerId = Add(customers, "Id", Type("int"));
			Add(customers, "Name", Type("nvarchar", 50)).Nullable = true;
			customers.Identity = new Identity { Column = customerId };
			AddIndex(customers, "PK_Customers", IndexStyle.PrimaryKey, IndexType.ClusteredUnique, customerId);

			var id = Add(table, "Id", Type("int"));
			var number = Add(table, "Number", Type("nvarchar", 20));
			var customer = Add(table, "CustomerId", Type("int"));
			var status = Add(table, "Status", Type("tinyint"));
			Add(table, "Price", Type("decimal", 10, 2));
			// computed false leaves out Total, the only column with a Formula.
			if (computed)
				Add(table, "Total", Type("decimal", 13, 2)).Formula = "([Price]*(2))";
			table.Identity = new Identity { Column = id };
			AddIndex(table, "PK_Orders", IndexStyle.PrimaryKey, IndexType.ClusteredUnique, id);
			AddIndex(table, "UQ_Orders_Number", IndexStyle.Constraint, IndexType.NonClusteredUnique, number);
			var ix = AddIndex(table, "IX_Orders_Customer", IndexStyle.Generic, IndexType.NonClusteredNonUnique, customer, Direction.Descending);
			ix.IncludedColumns.Add(new Index.IncludedColumn { Column = status });
			ix.Filter = "([Status]>(0))";

			// The constraints get fixed Ids 10 to 12 instead of being numbered by count.
			var fk = new ForeignKeyConstraint { Id = 10, Name = "FK_Orders_Customers" + suffix, Table = table, ReferencedTable = customers, DeleteAction = ForeignKeyConstraint.ActionType.Cascade };
			fk.ColumnPairs.Add(new ForeignKeyConstraint.ColumnPair(customer, customerId));
			table.Constraints.Add(fk);
			table.Constraints.Add(new DefaultConstraint { Id = 11, Name = "DF_Orders_Status" + suffix, Column = status, Definition = "((1))", Table = table });
			table.Constraints.Add(new CheckConstraint { Id = 12, Name = "CK_Orders_Status" + suffix, Definition = "([Status]<(10))", Table = table });
			return (customers, table);
		}

		[Fact]
		public void Create_table_script_writes_columns_keys_and_constraints_inline_then_the_index()
		{
			var table = Orders();
			var script = Editor.GetTableCreateScript(table, new TableCreateOptions());

			// The default Identity gives IDENTITY(1, 1). The default constraint is written on its
			// column and the computed column as AS with its formula. The key, unique, foreign key
			// and check constraints come inline at the end of the body, and only the generic index
			// comes as a separate CREATE INDEX.
			Assert.Equal(
				"CREATE TABLE dbo.Orders ( [Id] INT IDENTITY(1, 1) NOT NULL, [Number] NVARCHAR(20) NOT NULL, [CustomerId] INT NOT NULL, "
				+ "[Status] TINYINT NOT NULL CONSTRAINT [DF_Orders_Status] DEFAULT ((1)), [Price] DECIMAL(10, 2) NOT NULL, [Total] AS ([Price]*(2)), "
				+ "CONSTRAINT [PK_Orders] PRIMARY KEY CLUSTERED ([Id]), CONSTRAINT [UQ_Orders_Number] UNIQUE NONCLUSTERED ([Number]), "
				+ "CONSTRAINT [FK_Orders_Customers] FOREIGN KEY ([CustomerId]) REFERENCES dbo.Customers ([Id]) ON DELETE CASCADE, "
				+ "CONSTRAINT [CK_Orders_Status] CHECK (([Status]<(10))) ); "
				+ "CREATE NONCLUSTERED INDEX IX_Orders_Customer ON dbo.Orders ( CustomerId DESC ) INCLUDE ( Status ) WHERE ([Status]>(0));",
				Flat(script));
			// Writing the script leaves the model's indexes and constraints as they were.
			Assert.Equal(3, table.Indexes.Count);
			Assert.Equal(3, table.Constraints.Count);
		}

		[Fact]
		public void Create_table_script_writes_what_the_options_keep_out_of_the_body_as_statements()
		{
			// Separate moves a part to an ALTER TABLE after the CREATE, and None leaves it out.
			// InlinePrimaryKey false removes the key from the body, and Indexes false omits the
			// generic index. The unique constraint stays inline.
			var options = new TableCreateOptions { InlinePrimaryKey = false, ForeignKeys = TableObjectMode.Separate, Defaults = TableObjectMode.Separate, Checks = TableObjectMode.None, Indexes = false };
			var script = Editor.GetTableCreateScript(Orders(), options);

			InOrder(script, "[Status] TINYINT NOT NULL,", "CONSTRAINT [UQ_Orders_Number] UNIQUE NONCLUSTERED ([Number]) );",
				"ALTER TABLE dbo.Orders ADD CONSTRAINT FK_Orders_Customers FOREIGN KEY (CustomerId) REFERENCES dbo.Customers (Id) ON DELETE CASCADE;",
				"ALTER TABLE dbo.Orders ADD CONSTRAINT DF_Orders_Status DEFAULT ((1)) FOR Status;");
			Assert.DoesNotContain("PK_Orders", script);
			Assert.DoesNotContain("CK_Orders_Status", script);
			Assert.DoesNotContain("IX_Orders_Customer", script);
		}

		[Fact]
		public void Save_script_moves_and_renames_the_table_then_drops_alters_adds_and_renames_its_parts()
		{
			var original = Orders();
			var edited = new Table(original) { Name = "Order", Schema = new Schema("sales") };
			edited.Columns.Remove(edited.Columns.First(c => c.Name == "Total"));
			edited.Columns.First(c => c.Name == "Price").Name = "UnitPrice";
			edited.Columns.First(c => c.Name == "Number").TypeWithLength.MaxLength = 40;
			edited.Columns.Add(new Column { Name = "Note", TypeWithLength = Type("nvarchar", -1), Nullable = true, Table = edited });
			edited.Constraints.Remove(edited.Constraints.OfType<CheckConstraint>().Single());
			edited.Constraints.Add(new CheckConstraint { Name = "CK_Order_Price", Definition = "([UnitPrice]>=(0))", Table = edited });
			edited.Constraints.OfType<DefaultConstraint>().Single().Definition = "((2))";
			edited.Constraints.OfType<ForeignKeyConstraint>().Single().Name = "FK_Order_Customer";

			// The edit moves the table to another schema, renames it and a column, widens a
			// column, drops the computed column, adds a column, swaps the check, changes the
			// default and renames the foreign key.
			var script = Editor.GetTableSaveScript(original, edited, new TableCompareOptions());

			// Expected order: move the table, then rename it. Next, drop the default, the check
			// and the unique constraint on Number, alter Number, and re-add that constraint. Then
			// rename, drop and add columns, rename the foreign key, and finally add the changed
			// default and the new check. From the second statement on, the table is named
			// sales.Order.
			InOrder(script,
				"ALTER SCHEMA sales TRANSFER dbo.Orders;",
				"EXEC sp_rename @objname = 'sales.Orders', @newname = 'Order', @objtype = 'OBJECT';",
				"ALTER TABLE sales.Order DROP CONSTRAINT DF_Orders_Status;",
				"ALTER TABLE sales.Order DROP CONSTRAINT CK_Orders_Status;",
				"ALTER TABLE sales.Order DROP CONSTRAINT UQ_Orders_Number;",
				"ALTER TABLE sales.Order ALTER COLUMN Number NVARCHAR(40) NOT NULL;",
				"ADD CONSTRAINT UQ_Orders_Number UNIQUE NONCLUSTERED ( Number );",
				"EXEC sp_rename @objname = 'sales.Order.Price', @newname = 'UnitPrice', @objtype = 'COLUMN';",
				"ALTER TABLE sales.Order DROP COLUMN Total;",
				"ALTER TABLE sales.Order ADD Note NVARCHAR(MAX) NULL;",
				"EXEC sp_rename @objname = '[sales].FK_Orders_Customers', @newname = 'FK_Order_Customer', @objtype = 'OBJECT';",
				"ALTER TABLE sales.Order ADD CONSTRAINT DF_Orders_Status DEFAULT ((2)) FOR Status;",
				"ALTER TABLE sales.Order ADD CONSTRAINT CK_Order_Price CHECK (([UnitPrice]>=(0)));");
			// None of these edits forces a rebuild through a temporary table.
			Assert.DoesNotContain("Tmp_", script);
		}

		[Fact]
		public void Save_script_recreates_a_changed_index_renames_a_renamed_one_and_fills_a_new_not_null_column()
		{
			var original = Orders();
			// The copy's schema names a database, yet the expected statements name the table
			// dbo.Orders without it.
			var edited = new Table(original) { Schema = new Schema("dbo", new Database("x-b")) };
			var ix = edited.Indexes.Single(i => i.Name == "IX_Orders_Customer");
			ix.Filter = null;
			edited.Indexes.Single(i => i.Name == "UQ_Orders_Number").Name = "UQ_Orders_Code";
			edited.Columns.Add(new Column { Name = "Count", TypeWithLength = Type("int"), Table = edited });
			original.Columns.Single(c => c.Name == "Price").Nullable = true; // made NOT NULL by the edit

			// With NotNullColumnAddMode.Nullable, a new NOT NULL column is added as NULL, filled
			// with 0 and then altered to NOT NULL. The existing Price column made NOT NULL is only
			// altered, with no UPDATE.
			var script = Editor.GetTableSaveScript(original, edited, new TableCompareOptions { NotNullColumnAdd = NotNullColumnAddMode.Nullable });

			// Removing the filter drops the index before the column changes and creates it again,
			// without WHERE, at the end. The renamed unique constraint goes through sp_rename
			// instead of being recreated.
			InOrder(script,
				"DROP INDEX IX_Orders_Customer ON dbo.Orders;",
				"ALTER TABLE dbo.Orders ALTER COLUMN Price DECIMAL(10, 2) NOT NULL;",
				"ALTER TABLE dbo.Orders ADD Count INT NULL;",
				"EXEC(' UPDATE dbo.Orders SET Count = 0; '); ALTER TABLE dbo.Orders ALTER COLUMN Count INT NOT NULL",
				"EXEC sp_rename @objname = 'UQ_Orders_Number', @newname = 'UQ_Orders_Code', @objtype = 'OBJECT';",
				"CREATE NONCLUSTERED INDEX IX_Orders_Customer ON dbo.Orders ( CustomerId DESC ) INCLUDE ( Status );");
			Assert.DoesNotContain("SET Price", script);
		}

		[Fact]
		public void Save_script_rebuilds_the_table_when_the_identity_or_the_column_order_changes()
		{
			var original = Orders();
			// The computed column is removed first, so the row copy lists only stored columns.
			original.Columns.Remove(original.Columns.Single(c => c.Formula != null));
			var edited = new Table(original);
			// A changed identity step is expected to produce a rebuild. The script builds
			// Tmp_Orders with Tmp_-prefixed constraint and index names and copies the rows with
			// IDENTITY_INSERT on. It then drops the old table and renames everything back, all
			// inside a transaction with TRY/CATCH and RAISERROR.
			edited.Identity.Step = 2;

			var script = Editor.GetTableSaveScript(original, edited, new TableCompareOptions());

			InOrder(script, "BEGIN TRY BEGIN TRANSACTION;",
				"CREATE TABLE dbo.Tmp_Orders ( [Id] INT IDENTITY(1, 2) NOT NULL,",
				"CONSTRAINT [Tmp_PK_Orders] PRIMARY KEY CLUSTERED ([Id]),",
				"SET IDENTITY_INSERT dbo.Tmp_Orders ON;",
				"INSERT INTO dbo.Tmp_Orders (Id, Number, CustomerId, Status, Price) SELECT Id, Number, CustomerId, Status, Price FROM dbo.Orders;",
				"SET IDENTITY_INSERT dbo.Tmp_Orders OFF;",
				"DROP TABLE dbo.Orders;",
				"EXEC sp_rename @objname = 'dbo.Tmp_Orders', @newname = 'Orders', @objtype = 'OBJECT';",
				"EXEC sp_rename @objname = 'Tmp_PK_Orders', @newname = 'PK_Orders', @objtype = 'OBJECT';",
				"EXEC sp_rename @objname = 'dbo.Orders.Tmp_IX_Orders_Customer', @newname = 'IX_Orders_Customer', @objtype = 'INDEX';",
				"COMMIT TRANSACTION; END TRY BEGIN CATCH", "ROLLBACK TRANSACTION;", "RAISERROR");
			// Only the script renames; the edited model keeps the name Orders.
			Assert.Equal("Orders", edited.Name);

			// Moving Number to the end also forces a rebuild, unless IgnoreColumnOrder is set.
			var reordered = new Table(original);
			var number = reordered.Columns[1];
			reordered.Columns.RemoveAt(1);
			reordered.Columns.Add(number);
			Assert.Contains("Tmp_Orders", Editor.GetTableSaveScript(original, reordered, new TableCompareOptions()));
			Assert.DoesNotContain("Tmp_Orders", Editor.GetTableSaveScript(original, reordered, new TableCompareOptions { IgnoreColumnOrder = true }));
		}

		[Fact]
		public void Renamed_default_constraint_is_dropped_and_added_on_the_table_named_without_its_database()
		{
			var original = Orders();
			original.Schema = new Schema("dbo", new Database("my db"));
			var edited = new Table(original);
			edited.Constraints.OfType<DefaultConstraint>().Single().Name = "DF_Orders_State";

			// A renamed default constraint is dropped and added again rather than renamed. The
			// table is named without its database, even though that name contains a space.
			InOrder(Editor.GetTableSaveScript(original, edited, new TableCompareOptions()),
				"ALTER TABLE dbo.Orders DROP CONSTRAINT DF_Orders_Status;", "ALTER TABLE dbo.Orders ADD CONSTRAINT DF_Orders_State DEFAULT ((1)) FOR Status;");
		}

		[Fact]
		public void Drop_table_script_drops_the_foreign_keys_that_reference_it_first()
		{
			var customers = new Table("Customers", new Schema("dbo"));
			customers.IncomingForeignKeys.Add(new ForeignKeyConstraint { Name = "FK_Orders_Customers", Table = new Table("Orders", new Schema("sales")), ReferencedTable = customers });

			// Foreign keys in IncomingForeignKeys are dropped on their own table, here in another
			// schema, before the table itself.
			InOrder(Editor.GetTableDropScript(customers), "ALTER TABLE sales.Orders DROP CONSTRAINT FK_Orders_Customers;", "DROP TABLE dbo.Customers;");
		}

		[Fact]
		public void Schema_and_rename_scripts()
		{
			Assert.Equal("CREATE SCHEMA sales;", Editor.GetSchemaCreateScript(new Schema("sales")));
			Assert.Equal("DROP SCHEMA sales;", Editor.GetSchemaDropScript(new Schema("sales")));
			// The quote in the new name is doubled inside the string literal.
			Assert.Equal("EXEC sp_rename @objname = 'sales.Orders', @newname = 'Order''s', @objtype = 'OBJECT';", Flat(Editor.GetRenameScript(new Table("Orders", new Schema("sales")), "Order's")));
		}

		[Fact]
		public void Linked_server_scripts_add_the_server_its_login_and_rpc_options_and_drop_it()
		{
			var server = new LinkedServer("REMOTE") { Provider = "SQLNCLI", DataSource = "remote.example", DatabaseName = "db", Username = "u", RpcEnabled = true };

			// RpcEnabled adds only the rpc option. The username goes into the login call with
			// useself off and no local login.
			InOrder(Editor.GetLinkedServerCreateScript(server),
				"EXEC master.dbo.sp_addlinkedserver @server = 'REMOTE', @provider = 'SQLNCLI', @datasrc = 'remote.example', @catalog = 'db', @srvproduct = '';",
				"EXEC master.dbo.sp_addlinkedsrvlogin @rmtsrvname = 'REMOTE', @useself = 'False', @locallogin = NULL, @rmtuser = 'u', @rmtpassword = '########';",
				"EXEC master.dbo.sp_serveroption @server = 'REMOTE', @optname = 'rpc', @optvalue = 'true';");
			Assert.DoesNotContain("rpc out", Editor.GetLinkedServerCreateScript(server));
			Assert.Equal("EXEC master.dbo.sp_dropserver @server = 'REMOTE', @droplogins = 'droplogins';", Flat(Editor.GetLinkedServerDropScript(server)));
		}

		[Fact]
		public void Login_scripts_create_rename_change_password_default_database_and_roles_and_drop()
		{
			var user = new User { Id = 5, Name = "alice", AuthType = DatabaseAuthType.DBLogin, Password = "pw'1", DefaultDatabase = new Database("master"), Roles = { new Role { Id = 3, Name = "sysadmin" } } };
			var edited = new User { Id = 5, Name = "alice2", AuthType = DatabaseAuthType.DBLogin, Password = "new", DefaultDatabase = new Database("master"), Roles = { new Role { Id = 4, Name = "dbcreator" } } };

			// The quote in the password is doubled, and the role is granted with a separate call
			// after CREATE LOGIN.
			InOrder(Editor.GetUserCreateScript(user, false), "CREATE LOGIN [alice] WITH PASSWORD=N'pw''1', DEFAULT_DATABASE=[master], CHECK_POLICY=OFF;",
				"EXEC master..sp_addsrvrolemember @loginame = N'alice', @rolename = N'sysadmin'");
			// An OS login is created FROM WINDOWS, with no password clause.
			Assert.Equal("CREATE LOGIN [dom\\bob] FROM WINDOWS WITH DEFAULT_DATABASE=[master];", Flat(Editor.GetUserCreateScript(new User { Name = "dom\\bob", AuthType = DatabaseAuthType.OS, DefaultDatabase = new Database("master") }, true)));
			// Save renames first, and every later statement uses the new name. Roles are compared
			// by Id, so role 3 is dropped and role 4 added.
			InOrder(Editor.GetUserSaveScript(user, edited), "ALTER LOGIN [alice] WITH NAME=[alice2];", "ALTER LOGIN [alice2] WITH PASSWORD=N'new'",
				"sp_dropsrvrolemember @loginame = N'alice2', @rolename = N'sysadmin'", "sp_addsrvrolemember @loginame = N'alice2', @rolename = N'dbcreator'");
			// Changing only the default database writes a single ALTER LOGIN and nothing for name,
			// password or roles.
			Assert.Equal("ALTER LOGIN [alice] WITH DEFAULT_DATABASE=[shop]", Flat(Editor.GetUserSaveScript(user, new User { Name = "alice", Password = "pw'1", DefaultDatabase = new Database("shop"), Roles = user.Roles })));
			Assert.Equal("DROP LOGIN [alice2];", Editor.GetUserDropScript(edited));
		}

		[Fact]
		public void Job_scripts_create_save_start_stop_and_drop_through_msdb()
		{
			var jobs = Editor.GetJobs();
			var job = new Job { Id = new Guid("11111111-2222-3333-4444-555555555555"), Name = "Nightly" };
			job.Steps.Add(new Job.Step { Name = "Load", Text = "EXEC dbo.Load;", Database = new Database("db"), OnFailAction = Job.Step.ActionType.JumpToStep });
			job.Steps.Add(new Job.Step { Name = "Clean", Text = "DELETE FROM t;", Database = new Database("db") });
			// Step 1 jumps to step 2 on failure. The script writes this as on_fail_action 4 with
			// on_fail_step_id 2, taken from the step's position in the list.
			job.Steps[0].OnFailStep = job.Steps[1];
			// Daily runs once a day at 02:00 (freq_subday_type 1, start 020000). Often repeats
			// every 90 minutes between 00:00 and 23:00 (freq_subday_type 4, interval 90).
			job.Schedules.Add(new Job.Schedule { Name = "Daily", Schedule_ = { Day = new MisaZo.Types.Schedule.Frequency<int>(1), Time = new MisaZo.Types.Schedule.Frequency<TimeSpan>(TimeSpan.Zero, new MisaZo.Types.Range<TimeSpan>(TimeSpan.FromHours(2))) } });
			job.Schedules.Add(new Job.Schedule { Name = "Often", Schedule_ = { Day = new MisaZo.Types.Schedule.Frequency<int>(1), Time = new MisaZo.Types.Schedule.Frequency<TimeSpan>(TimeSpan.FromMinutes(90), new MisaZo.Types.Range<TimeSpan>(TimeSpan.Zero, TimeSpan.FromHours(23))) } });

			// JobReferenceMode.Name makes every call refer to the job by name, and all calls run
			// in one transaction.
			InOrder(jobs.GetJobCreateScript(job, new JobCompareOptions { JobReferenceMode = JobReferenceMode.Name }),
				"BEGIN TRANSACTION;EXEC msdb.dbo.sp_add_job @job_name = 'Nightly';",
				"EXEC msdb.dbo.sp_add_jobserver @job_name = 'Nightly', @server_name = @@SERVERNAME;",
				"EXEC msdb.dbo.sp_add_jobstep @job_name = 'Nightly', @step_id = 1, @step_name = 'Load', @subsystem = 'Tsql', @command = 'EXEC dbo.Load;', @on_success_action = 1, @on_fail_action = 4, @database_name = 'db', @on_fail_step_id = 2;",
				"@step_id = 2, @step_name = 'Clean'",
				"EXEC msdb.dbo.sp_add_jobschedule @job_name = 'Nightly', @name = 'Daily', @freq_type = 4, @freq_interval = 1, @freq_subday_type = 1, @active_start_time = '020000';",
				"EXEC msdb.dbo.sp_add_jobschedule @job_name = 'Nightly', @name = 'Often', @freq_type = 4, @freq_interval = 1, @active_start_time = '000000', @active_end_time = '230000', @freq_subday_type = 4, @freq_subday_interval = 90;",
				"COMMIT TRANSACTION;");

			var edited = new Job(job) { Name = "Nightly2", Enabled = false };
			// The copy points OnFailStep at its own second step, not at the original's.
			Assert.Same(edited.Steps[1], edited.Steps[0].OnFailStep);
			edited.Steps[1].Text = "DELETE FROM t2;";
			edited.Steps.RemoveAt(0);
			// After step 1 is removed, Clean moves to position 1. The save updates step 1 under
			// the temporary name Clean_Temp with no failure jump, deletes step 2, then renames
			// step 1 back to Clean. With default options, calls refer to the job by Id.
			InOrder(jobs.GetJobSaveScript(job, edited, new JobCompareOptions()),
				"EXEC msdb.dbo.sp_update_job @job_id = '11111111-2222-3333-4444-555555555555' , @new_name = 'Nightly2', @enabled = 0;",
				"EXEC msdb.dbo.sp_update_jobstep @job_id = '11111111-2222-3333-4444-555555555555', @step_id = 1, @step_name = 'Clean_Temp', @command = 'DELETE FROM t2;', @on_fail_action = 2, @on_fail_step_id = NULL;",
				"EXEC msdb.dbo.sp_delete_jobstep @job_id = '11111111-2222-3333-4444-555555555555', @step_id = 2;",
				"EXEC msdb.dbo.sp_update_jobstep @job_id = '11111111-2222-3333-4444-555555555555', @step_id = 1, @step_name = 'Clean';");

			// The start script names the job's first step.
			Assert.Equal("EXEC msdb.dbo.sp_start_job @job_id = '11111111-2222-3333-4444-555555555555', @step_name = 'Load';", jobs.GetJobStartScript(job));
			Assert.Equal("EXEC msdb.dbo.sp_stop_job @job_id = '11111111-2222-3333-4444-555555555555';", jobs.GetJobStopScript(job));
			Assert.Equal("EXEC msdb.dbo.sp_delete_job @job_name = 'Nightly';", jobs.GetJobDropScript(job, JobReferenceMode.Name));
		}

		[Fact]
		public void Code_writer_writes_select_insert_update_and_delete_in_a_transaction()
		{
			var sb = new StringBuilder();
			var writer = Editor.GetWriter<ICodeWriter>(sb);
			var orders = new X.Table(new Table("Orders", new Schema("dbo")));
			var recent = new X.Query { SelectList = { new X.AliasedItem(new X.Column("Id")) }, From = new X.AliasedItem(orders), Where = new Greater(new X.Column("Total"), new Literal<object>(100)) };
			var query = new X.Query
			{
				CTEs = { new X.QueryBase.CTE("Recent", recent) },
				Top = new Literal<object>(10),
				SelectList =
				{
					new X.AliasedItem(new X.Column("c", "Name")),
					new X.AliasedItem(new X.FunctionCall("COUNT") { new X.Column("*") }, "Orders"),
					new X.AliasedItem(new X.WindowFunctionCall("ROW_NUMBER") { Orderings = new List<Ordering> { new Ordering(new X.Column("c", "Name"), Direction.Descending) } }, "Rank"),
				},
				From = new X.AliasedItem(orders, "o"),
				JoinedTables =
				{
					new JoinedTable(JoinType.Inner, new X.AliasedItem(new X.Table("Recent"), "r"), new Equals(new X.Column("r", "Id"), new X.Column("o", "Id"))),
					new JoinedTable(JoinType.LeftOuter, new X.AliasedItem(new X.Table(new Table("Customers", new Schema("dbo"))), "c"), new Equals(new X.Column("c", "Id"), new X.Column("o", "CustomerId"))),
				},
				Where = new And { new X.In(new X.Column("o", "Status"), new Literal<object>(new List<object>())), new X.IsNotNull(new X.Column("o", "CustomerId")), new X.NotIn(new X.Column("o", "Kind"), new Literal<object>(new List<object>())) },
				Group = new List<Grouping> { new Grouping(new X.Column("c", "Name")) },
				Order = { new Ordering(new X.Column("c", "Name")) },
				Unions = { new X.Query.Union { Type = X.Query.Union.Types.All, Query = new X.Query { SelectList = { new X.AliasedItem(new Literal<object>("none")), new X.AliasedItem(new Literal<object>(0)), new X.AliasedItem(new Literal<object>(0)) } } } },
			};

			// TransactedTryCatch wraps everything written inside the action in one TRY block and
			// transaction, with a CATCH that rolls back and raises the error again.
			writer.TransactedTryCatch(() =>
			{
				writer.Select(query);
				((TELLAVEL.Databases.Service.CodeWriter)writer).Insert(new Table("Archive", new Schema("dbo")), new[] { "Id" }, null, recent);
				writer.Insert(new Table("Log", new Schema("dbo")), columns: new[] { "Text", "At" }, values: new[] { new IExpression<object>[] { new Literal<object>("it's"), new X.FunctionCall("GETDATE") } });
				writer.Update(new X.AliasedItem(orders, "o"), new[] { new UpdateColumn("Status", new Literal<object>(2)) },
					new[] { new JoinedTable(JoinType.Inner, new X.AliasedItem(new X.Table(new Table("Archive", new Schema("dbo"))), "a"), new Equals(new X.Column("a", "Id"), new X.Column("o", "Id"))) });
				writer.Delete(it: new X.AliasedItem(orders), where: new Equals(new X.Column("Status"), new Literal<object>(2)));
			}, true);

			// Empty lists keep the SQL valid: an empty IN list is written IN (NULL), which matches
			// no row, and an empty NOT IN as NOT IN (SELECT NULL WHERE 1 = 0), which matches every
			// row. The union query has no FROM, the ordering gets an explicit ASC, and the quote
			// in the literal is doubled.
			InOrder(sb.ToString(), "BEGIN TRY BEGIN TRANSACTION;",
				"WITH Recent AS (SELECT Id FROM dbo.Orders WHERE Total > 100) "
				+ "SELECT TOP (10) [c].Name, COUNT(*) AS [Orders], ROW_NUMBER() OVER ( ORDER BY [c].Name DESC) AS [Rank] FROM dbo.Orders AS [o] "
				+ "INNER JOIN Recent AS [r] ON [r].Id = [o].Id LEFT JOIN dbo.Customers AS [c] ON [c].Id = [o].CustomerId "
				+ "WHERE [o].Status IN (NULL) AND [o].CustomerId IS NOT NULL AND [o].Kind NOT IN (SELECT NULL WHERE 1 = 0) GROUP BY [c].Name UNION ALL SELECT 'none', 0, 0 ORDER BY [c].Name ASC;",
				"INSERT INTO dbo.Archive (Id) SELECT Id FROM dbo.Orders WHERE Total > 100;",
				"INSERT INTO dbo.Log (Text, At) VALUES ('it''s', GETDATE());",
				"UPDATE o SET Status = 2 FROM dbo.Orders AS [o] INNER JOIN dbo.Archive AS [a] ON [a].Id = [o].Id;",
				"DELETE FROM dbo.Orders WHERE Status = 2;",
				"COMMIT TRANSACTION; END TRY BEGIN CATCH", "@__errorSeverity = 18", "ROLLBACK TRANSACTION; RAISERROR (@__errorMessage, @__errorSeverity, @__errorState); END CATCH");
		}

		[Fact]
		public void Stored_procedure_writer_writes_the_header_parameters_and_body_in_order()
		{
			var sb = new StringBuilder();
			var proc = Editor.GetWriter<IStoredProcWriter>(sb);

			proc.Title(new StoredProc("Archive", new Schema("dbo")), () =>
			{
				// The @ is added to a bare name and not doubled on a name that has it. Forward is
				// written as an input parameter with its default, and InOut as OUTPUT.
				proc.Parameter("days", Type("int"), new Literal<object>(30), Direction.Forward);
				proc.Parameter("@count", Type("int"), null, Direction.InOut);
			});
			proc.Body(() => Editor.GetWriter<ICodeWriter>(proc).Set("count", new X.RowCount()));

			Assert.Equal("CREATE PROCEDURE dbo.Archive @days INT = 30, @count INT OUTPUT AS BEGIN SET @count = @@ROWCOUNT; END", Flat(sb.ToString()));
			// Body ends the procedure and resets the writer to None, so a second Body without a
			// new Title throws.
			Assert.Equal(StoredProcState.None, proc.State);
			Assert.Throws<InvalidStoredProcStateException>(() => proc.Body(() => { }));
		}

		[Fact]
		public void Objects_are_equal_by_type_and_id_or_by_name_where_one_has_no_id()
		{
			// Objects compare and hash by type and Id, ignoring Name, so the set keeps one role,
			// and a Role and a User with the same Id differ.
			Assert.Equal(new Role { Id = 3, Name = "a" }, new Role { Id = 3, Name = "b" });
			Assert.Single(new HashSet<Role> { new Role { Id = 3, Name = "a" }, new Role { Id = 3, Name = "b" } });
			Assert.NotEqual<ObjectBase>(new Role { Id = 3 }, new User { Id = 3 });
			// Where either object has no Id, they compare by name.
			Assert.Equal(new Schema("dbo"), new Schema("dbo"));
			Assert.Equal(new Schema("dbo"), new Schema("dbo") { Id = 1 });
			Assert.NotEqual(new Schema("dbo"), new Schema("sales"));
		}
	}
}
