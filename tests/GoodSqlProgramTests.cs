using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MisaZo.Enums;
using MisaZo.Helpers;
using MisaZo.Types;
using MisaZo.Win.Forms.Controls;
using MisaZo.Win.Forms.Forms;
using MisaZo.Win.Forms.Types;
using MisaZo.Win.Settings;
using TELLAVEL.Databases.Objects;
using TELLAVEL.GoodSql;
using TELLAVEL.GoodSql.Controls;
using TELLAVEL.GoodSql.Enums;
using TELLAVEL.GoodSql.Objects;
using TELLAVEL.GoodSql.Win.Forms.Controls;
using Xunit;

namespace Tests
{
	/// <summary> GoodSql's main window as the program opens it, against the SQL Server stand-in: connections, folders, options, restart. </summary>
	public class GoodSqlProgramTests : IDisposable, IClassFixture<StandInDatabase>
	{
		/// <summary>
		/// This is the sa password that the connect dialog and the saved connections type. The
		/// wrong-password test counts on any other password being refused.
		/// </summary>
		private static readonly string Password = Environment.GetEnvironmentVariable("GOODSQL_SA_PASSWORD") ?? "GoodSql.Stand-in1";
		private readonly StandInDatabase _db;
		/// <summary>
		/// The window of the running test. Start replaces it, and Dispose closes it if it is still
		/// open.
		/// </summary>
		private MainForm _form;
		/// <summary>
		/// Only the timer of the last Errors call is kept here, so that Dispose stops it.
		/// </summary>
		private System.Windows.Forms.Timer _errorsTimer;

		/// <summary>
		/// xUnit builds a new instance for each test, so this setup runs before every test while
		/// the fixture's database is shared.
		/// </summary>
		public GoodSqlProgramTests(StandInDatabase db)
		{
			_db = db;
			System.Data.SqlClient.SqlConnection.ClearAllPools(); // no session that another test killed is handed out again
			SqlServerHelper.BrowserAddresses = new[] { "127.0.0.1" };
			SettingsProvider.Load(SettingsStorageMode.AppDataFolder);
			// Deleting the file between two loads makes the second load find no file, so each test
			// starts from default settings rather than from what an earlier test saved.
			File.Delete(SettingsProvider.GetFilePath(typeof(Settings)));
			SettingsProvider.Load(SettingsStorageMode.AppDataFolder);
		}

		public void Dispose()
		{
			// The error timer is stopped first so that it does not poll forms while the window is
			// closing.
			_errorsTimer?.Dispose();
			if (_form != null && !_form.IsDisposed)
			{
				_form.Close(); // as the user does: the tabs close their connections
				_form.Dispose();
			}
			// Closing the window saves the settings again, so the file is deleted after the close.
			File.Delete(SettingsProvider.GetFilePath(typeof(Settings)));
		}

		private MainForm Start()
		{
			// as under Application.Run, the window's awaits come back on its thread
			System.Threading.SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
			_form = new MainForm();
			_form.Show();
			// Pumping once lets the window's load and show handlers run before the test acts on
			// it.
			Application.DoEvents();
			return _form;
		}

		private TreeView Tree => FormTest.Field<TreeView>(_form, "tvConnections");
		/// <summary>
		/// Searches every level of the tree for the first node whose text starts with the given
		/// text, parents before children. It throws if none matches.
		/// </summary>
		private TreeNode Node(string text) => Tree.Nodes.Cast<TreeNode>().SelectRecursive(n => n.Nodes.Cast<TreeNode>()).First(n => n.Text.StartsWith(text));
		private void Click(string menuItem) => FormTest.Field<ToolStripMenuItem>(_form, menuItem).PerformClick();
		/// <summary>
		/// Calls a private instance method of MainForm by name, so the command handlers run exactly
		/// as the window's own menus and keys would call them.
		/// </summary>
		private object Call(string method, params object[] args) => _form.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_form, args);

		/// <summary> Opens the node's context menu as a right click on it does, and clicks one of its items. </summary>
		private void ClickFor(TreeNode node, string menuItem)
		{
			// Point.Empty is passed because only the menu's items, prepared for this node, matter;
			// the item is then clicked by its field name.
			Call("ShowNodeContextMenu", node, Tree, System.Drawing.Point.Empty);
			Click(menuItem);
		}

		/// <summary> Opens the node's menu and the drop-downs of the Script items as the mouse does, and clicks where the script goes (miQueryTab or miClipboard). </summary>
		private void ScriptFor(TreeNode node, string target, params string[] items)
		{
			Call("ShowNodeContextMenu", node, Tree, System.Drawing.Point.Empty);
			foreach (var item in items)
				FormTest.Field<ToolStripMenuItem>(_form, item).ShowDropDown();
			// The target item belongs to the shared cmScriptTo menu. The listed drop-downs are
			// opened first, in order, as the mouse would open them, so the click goes to the item
			// chosen through them.
			FormTest.Field<ToolStripMenuItem>(FormTest.Field<ScriptToCM>(_form, "cmScriptTo"), target).PerformClick();
		}

		/// <summary> Closes each error form the program shows during the test and keeps its message. </summary>
		private System.Collections.Generic.List<string> Errors()
		{
			var errors = new System.Collections.Generic.List<string>();
			// Polling is needed because an error form is modal, so the code that shows it does not
			// return until the form is closed.
			var timer = _errorsTimer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				if (Application.OpenForms.OfType<ExceptionForm>().FirstOrDefault(f => f.Visible) is ExceptionForm form)
				{
					errors.Add(form.Message);
					// Setting DialogResult closes a modal form. The timer keeps running, so each
					// later error form is recorded and closed in turn.
					form.DialogResult = DialogResult.OK;
				}
			};
			timer.Start();
			return errors;
		}

		/// <summary> Acts on the next dialog of type T as soon as it is shown. </summary>
		private static void WhenShown<T>(Action<T> act) where T : Form
		{
			var timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				// Only a visible form of type T counts; forms that are created but not yet shown
				// are skipped.
				if (Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible) is not T form)
					return;
				// The timer is disposed before act runs, so ticks pumped while act works, or while
				// a dialog it opens is shown, cannot act a second time.
				timer.Dispose();
				act(form);
			};
			timer.Start();
		}

		/// <summary> Fills the next object form as the user does and presses OK. </summary>
		private static void WhenObjectFormShown<T>(Action<T> fill) => WhenShown<SingleObjectForm>(form =>
		{
			// The form edits the object it shows, so fill changes CurrentObject directly, as the
			// form's fields would, before OK is pressed.
			fill((T)form.CurrentObject);
			FormTest.Field<Button>(form, "btnOk").PerformClick();
		});

		/// <summary> Fills the connect dialog as a user does: the server picked from the list, the instance, the SQL login. </summary>
		private static void FillConnectForm(ConnectForm form, string password)
		{
			var uc = FormTest.Field<ConnectionStringUC>(form, "uc");
			var server = FormTest.Field<SqlServerComboBox>(uc, "cmbServer");
			// Raising OnDropDown starts the server search that opening the list does. The search
			// finishes later, hence the wait for the address.
			FormTest.Raise(server, "OnDropDown", EventArgs.Empty);
			FormTest.WaitFor(() => server.Items.Contains("127.0.0.1"));
			server.Text = "127.0.0.1";
			FormTest.Field<SqlInstanceComboBox>(uc, "cmbInstance").Text = "STANDIN";
			FormTest.Field<TextBox>(uc, "txtUsername").Text = "sa";
			FormTest.Field<PasswordUC>(uc, "ucPassword").Value = password;
			// ValidateChildren raises the validation that leaving each box raises, so the typed
			// values are taken before OK is pressed.
			uc.ValidateChildren();
		}

		/// <summary> Answers the next message box. </summary>
		private static void Answer(DialogResult result, Action<Form> check = null)
		{
			var timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				// Message boxes are found by their type's name, MessageBoxForm, rather than by a
				// type the test refers to.
				if (Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == "MessageBoxForm") is not Form box)
					return;
				timer.Dispose();
				// check runs before the answer, while the box is still open, so it can read the
				// box's caption.
				check?.Invoke(box);
				box.DialogResult = result;
			};
			timer.Start();
		}

		private void NewConnection(Action<ConnectForm> fill, Action create)
		{
			// The handler must be registered before create, because the dialog is modal and create
			// does not return until OK has closed it.
			WhenShown<ConnectForm>(form =>
			{
				fill(form);
				FormTest.Field<Button>(form, "btnOk").PerformClick();
			});
			create();
		}

		[Fact]
		public void New_connection_uses_the_scanned_editor_type_and_the_server_found_and_expands_to_its_folders()
		{
			Start();
			string[] types = null;
			string name = null;
			NewConnection(form =>
			{
				// The radio buttons in pnlType are the editor types the program found, and the
				// test expects SqlServer to be the only one.
				types = FormTest.Field<Panel>(form, "pnlType").Controls.Cast<RadioButton>().Select(r => r.Text).ToArray();
				FillConnectForm(form, Password);
				// The name is read after the server is chosen, since the name box is expected to
				// follow the server.
				name = FormTest.Field<TextBox>(form, "tbName").Text;
			}, () => Click("miNewConnection"));

			Assert.Equal(new[] { "SqlServer" }, types);
			Assert.Equal("127.0.0.1", name);
			var connection = (Connection)SettingsProvider<Settings>.Settings.Items.Single();
			Assert.Equal((DatabaseAuthType.DBLogin, "STANDIN", "sa"), (connection.String.AuthType, connection.String.Instance, connection.String.Username));
			var node = Node("127.0.0.1 (127.0.0.1)");
			// The six folders appear only once the connection's node has been populated in the
			// background.
			FormTest.WaitFor(() => node.Nodes.Count == 6);
			Assert.Equal(new[] { "Databases", "Security", "Server Objects", "Replication", "Management", "SQL Agent" }, node.Nodes.Cast<TreeNode>().Select(n => n.Text));
			// The Databases folder is expected to gain a System subfolder once its own population
			// ends.
			FormTest.WaitFor(() => node.Nodes[0].Nodes.Cast<TreeNode>().Any(n => n.Text == "System"));
		}

		[Fact]
		public void Folders_hold_connections_that_are_renamed_moved_edited_and_deleted()
		{
			Start();
			Click("miTreeViewNewFolder");
			var folder = Node("New folder");
			// Raising OnAfterLabelEdit with a label gives the result that typing "Lab" and
			// pressing Enter would give.
			FormTest.Raise(Tree, "OnAfterLabelEdit", new NodeLabelEditEventArgs(folder, "Lab"));
			// The first connection is made from the folder's menu, so it lands in Lab; the second
			// is made from the main menu and lands at the top level.
			NewConnection(form => FillConnectForm(form, Password), () => ClickFor(folder, "miFolderNewConnection"));
			NewConnection(form => FillConnectForm(form, Password), () => Click("miNewConnection"));
			var settings = SettingsProvider<Settings>.Settings;
			var lab = (TreeFolder)settings.Items[0];
			Assert.Equal(("Lab", 1), (lab.Name, lab.Items.Count));
			Assert.Equal("127.0.0.1", ((Connection)settings.Items[1]).Name); // the name followed the server in the dialog's second use too

			// F2 and the menu start a rename; the new name goes to the settings
			var top = Tree.Nodes[1];
			// The node is selected and the tree focused before F2, which is sent through the
			// window's ProcessCmdKey as a key pressed in the tree would be.
			Tree.SelectedNode = top;
			_form.Activate();
			Tree.Focus();
			Application.DoEvents();
			Call("ProcessCmdKey", new Message(), Keys.F2);
			Assert.True(top.IsEditing);
			FormTest.Raise(Tree, "OnAfterLabelEdit", new NodeLabelEditEventArgs(top, "prod"));
			FormTest.WaitFor(() => top.Text == "prod (127.0.0.1)");
			Assert.Equal("prod", ((Connection)SettingsProvider<Settings>.Settings.Items[1]).Name);
			ClickFor(top, "miConnectionRename");
			Assert.True(top.IsEditing);
			// EndEdit(true) cancels the edit that the menu started, so the name stays prod.
			top.EndEdit(true);

			// dragged into the folder
			var info = Activator.CreateInstance(typeof(MainForm).GetNestedType("DraggedNodeInfo", BindingFlags.NonPublic));
			info.GetType().GetField("Item").SetValue(info, settings.Items[1]);
			info.GetType().GetField("IndexPath").SetValue(info, new[] { 1 });
			// DragEventArgs takes screen coordinates. The drop point is the folder node's top-left
			// corner within the tree, moved 2 pixels in and turned into screen coordinates through
			// the tree's location.
			var at = Tree.GetLocationRelativeTo(null) + new System.Drawing.Size(folder.Bounds.Location) + new System.Drawing.Size(2, 2);
			Call("tvConnections_DragDrop", Tree, new DragEventArgs(new DataObject(info.GetType().FullName, info), 0, at.X, at.Y, DragDropEffects.Move, DragDropEffects.Move));
			// After the move the top level holds only the Lab folder, and Lab holds both
			// connections.
			Assert.Equal((1, 2), (settings.Items.Count, lab.Items.Count));
			Assert.Equal(2, folder.Nodes.Cast<TreeNode>().Count(n => n.Text.EndsWith("(127.0.0.1)")));

			// edited through the connect dialog
			var moved = folder.Nodes.Cast<TreeNode>().Single(n => n.Text.StartsWith("prod"));
			// Properties opens the same connect dialog, so NewConnection serves here too; only the
			// name is changed before OK.
			NewConnection(form => FormTest.Field<TextBox>(form, "tbName").Text = "production", () => ClickFor(moved, "miConnectionProperties"));
			Assert.Equal("production (127.0.0.1)", moved.Text);

			// deleted after a question
			string question = null;
			// The question is answered before the click because the confirmation is modal. The
			// box's caption is kept to check which question was asked.
			Answer(DialogResult.Yes, box => question = box.Text);
			Tree.SelectedNode = moved;
			Tree.Focus();
			ClickFor(moved, "miConnectionDelete");
			// The test waits until the folder in the settings is down to one connection.
			FormTest.WaitFor(() => lab.Items.Count == 1);
			Assert.Equal("Delete", question);
			Assert.Single(folder.Nodes);
		}

		[Fact]
		public void Options_edit_the_settings_and_save_them()
		{
			Start();
			// Options shows the settings object in a SingleObjectForm, so the path is set on the
			// Settings object itself.
			WhenObjectFormShown<Settings>(settings => settings.TextCompareFilePath = "/usr/bin/diff");
			Click("miOptions");

			Assert.Equal("/usr/bin/diff", SettingsProvider<Settings>.Settings.TextCompareFilePath);
			// The new value must be in the saved file, not just in memory.
			Assert.Contains("/usr/bin/diff", File.ReadAllText(SettingsProvider.GetFilePath(typeof(Settings))));
		}

		[Fact]
		public void Restart_brings_back_the_tree_the_window_and_the_keyboard()
		{
			// The settings are filled before Start so that the first window builds its tree from
			// them.
			var settings = SettingsProvider<Settings>.Settings;
			var folder = new TreeFolder { Name = "Lab" };
			folder.Items.Add(new Connection { Name = "stand-in", String = new ConnectionString { Server = "127.0.0.1", Instance = "STANDIN", AuthType = DatabaseAuthType.DBLogin, Username = "sa", Password = Password } });
			settings.Items.Add(folder);
			Start();
			_form.Location = new System.Drawing.Point(30, 40);
			_form.Size = new System.Drawing.Size(900, 600);
			// Closing saves the window's place and size with the settings; the reload then reads
			// them back as a new start of the program would.
			_form.Close();
			SettingsProvider.Load(SettingsStorageMode.AppDataFolder);

			Start();

			Assert.Equal((new System.Drawing.Point(30, 40), new System.Drawing.Size(900, 600)), (_form.Location, _form.Size));
			Assert.Equal("Lab", Tree.Nodes[0].Text);
			Assert.Equal("stand-in (127.0.0.1)", Tree.Nodes[0].Nodes[0].Text);
			// The default keyboard map is expected to bind F2 alone to Rename among the Objects
			// commands.
			Assert.Contains(SettingsProvider<Settings>.Settings.Keyboard2[Keyboard.Category.Objects], c => Equals(c.Command, Command.Objects.Rename) && c.Keys.SequenceEqual(new[] { Keys.F2 }));
		}

		[Fact]
		public void Wrong_password_shows_the_login_error_when_the_connection_is_expanded()
		{
			SettingsProvider<Settings>.Settings.Items.Add(new Connection { Name = "bad", String = new ConnectionString { Server = "127.0.0.1", Instance = "STANDIN", AuthType = DatabaseAuthType.DBLogin, Username = "sa", Password = "wrong" } });
			// The timer starts before the window so that it is already running when the failed
			// login's error form appears.
			var errors = Errors();
			Start();

			Node("bad").Expand();

			FormTest.WaitFor(() => errors.Count != 0);
			// Assert.All passes on an empty list, so the wait above makes sure at least one error
			// was seen.
			Assert.All(errors, error => Assert.Contains("Login failed for user 'sa'", error));
		}

		/// <summary> The stand-in connection in the tree, expanded to the fixture's database, with shop.Customers and shop.Orders (a foreign key), a view, a procedure with a parameter, a scalar and a table function, a trigger and a synonym. </summary>
		private TreeNode OpenDatabase()
		{
			// The shop objects are created only when the schema is missing. Every test that opens
			// the database shares them, and tests that depend on their rows delete and insert the
			// rows themselves.
			if (!_db.Editor.GetSchemas(_db.Server, _db.Database).Any(s => s.Name == "shop"))
			{
				// computed: false asks GoodSqlScriptTests.Tables for the two tables without
				// computed columns; orders refers to customers through a foreign key.
				var (customers, orders) = GoodSqlScriptTests.Tables("shop", "", computed: false);
				_db.Run(_db.Editor.GetSchemaCreateScript(customers.Schema));
				_db.Run(_db.Editor.GetTableCreateScript(customers, new TableCreateOptions()));
				_db.Run(_db.Editor.GetTableCreateScript(orders, new TableCreateOptions()));
				_db.Run("CREATE VIEW shop.BigOrders AS SELECT Id, Price FROM shop.Orders WHERE Price > 100");
				_db.Run("CREATE PROCEDURE shop.GetOrders @CustomerId INT AS SELECT * FROM shop.Orders WHERE CustomerId = @CustomerId");
				_db.Run("CREATE FUNCTION shop.Twice (@x INT) RETURNS INT AS BEGIN RETURN @x * 2 END");
				_db.Run("CREATE FUNCTION shop.OrdersOf (@c INT) RETURNS TABLE AS RETURN SELECT Id FROM shop.Orders WHERE CustomerId = @c");
				_db.Run("CREATE TRIGGER shop.OrdersChanged ON shop.Orders AFTER INSERT AS SET NOCOUNT ON");
				_db.Run("CREATE SYNONYM shop.Clients FOR shop.Customers");
			}
			// Database is set to null so the connection's node lists every database on the server,
			// not one alone.
			SettingsProvider<Settings>.Settings.Items.Add(new Connection { Name = "stand-in", String = new ConnectionString(_db.Server) { Database = null } });
			Start();
			// The connection is the only top-level node. The chain expands Databases and then the
			// fixture's database, and it waits for that node's folders before returning it.
			return Expand(Expand(Expand(Tree.Nodes[0], "Databases"), _db.Database.Name), null);
		}

		/// <summary> Expands the child (the node itself when no text is given) and waits for its objects. </summary>
		private TreeNode Expand(TreeNode parent, string text)
		{
			var node = text == null ? parent : parent.Nodes.Cast<TreeNode>().First(n => n.Text == text);
			node.Expand();
			// A node is ready when its tag no longer needs population and no population task is
			// running.
			FormTest.WaitFor(() => !node.GetTag().NeedsPopulation && node.GetTag().Population == null);
			return node;
		}

		/// <summary> A new query tab (Ctrl+N) on the node's server and database, once connected. </summary>
		private QueryUC NewQuery(TreeNode node)
		{
			Tree.SelectedNode = node;
			Call("ProcessCommand_NewQuery");
			// A new query tab becomes the selected tab, and its first control is the QueryUC.
			var queryUC = (QueryUC)FormTest.Field<TabControl>(_form, "tcTabs").SelectedTab.Controls[0];
			// With no node the tab has no server, so there is no connection to wait for.
			if (node != null)
				WaitConnected(queryUC);
			return queryUC;
		}

		/// <summary> Waits for the query tab's connection to be open. </summary>
		private static void WaitConnected(QueryUC queryUC)
			=> FormTest.WaitFor(() => FormTest.Field<System.Data.IDbConnection>(queryUC, "_connection")?.State == System.Data.ConnectionState.Open);

		/// <summary> Runs the query in the tab and waits for the grid of its first result set to hold the rows. </summary>
		private static DataGridView RunForGrid(QueryUC queryUC, string query, int rows)
		{
			// A new query is only typed once the previous run has ended.
			FormTest.WaitFor(() => !FormTest.Field<bool>(queryUC, "_executing"));
			queryUC.QueryBox.Text = query;
			queryUC.ProcessCommand(Command.Query.Execute);
			var results = FormTest.Field<TabControl>(queryUC, "tcResults");
			DataGridView Grid() => results.TabPages[0].Controls.Cast<Control>().SelectRecursive(c => c.Controls.Cast<Control>()).OfType<DataGridView>().Single();
			// The Grid call is reached only once there is exactly one results page. The test waits
			// for the page to be shown and for the grid to hold at least the expected rows.
			FormTest.WaitFor(() => results.TabPages.Count == 1 && Grid().RowCount >= rows && results.Visible); // the Results page is the one shown
			return Grid();
		}

		/// <summary> Presses and releases the button over the cell (column -1: the row's header), as the mouse does. </summary>
		private static void MouseClick(DataGridView grid, int column, int row, MouseButtons button)
		{
			// Column -1 gives the row header's rectangle, so the click lands in the middle of the
			// header.
			var cell = grid.GetCellDisplayRectangle(column, row, false);
			var e = new MouseEventArgs(button, 1, cell.X + cell.Width / 2, cell.Y + cell.Height / 2, 0);
			// The three events are raised in the order a real click produces them.
			FormTest.Raise(grid, "OnMouseDown", e);
			FormTest.Raise(grid, "OnMouseUp", e);
			FormTest.Raise(grid, "OnMouseClick", e);
		}

		/// <summary> Whether the tab's object differs from what was loaded or saved (what its modified flag shows). </summary>
		private static bool Modified(UserControlBase uc) => (bool)uc.GetType().GetMethod("GetModifiedFlag", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(uc, null);

		private static string[] Texts(TreeNode node) => node.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();

		[Fact]
		public void Tables_folder_lists_the_tables_and_databases_keep_system_ones_in_a_system_folder()
		{
			var database = OpenDatabase();
			var databases = database.Parent;

			// master belongs under the System subfolder and not directly under Databases.
			Assert.Contains("master", Texts(databases.Nodes.Cast<TreeNode>().Single(n => n.Text == "System")));
			Assert.DoesNotContain("master", Texts(databases));
			Assert.Equal(new[] { "Customers", "Orders" }, Texts(Expand(database, "Tables")).OrderBy(n => n));

			// the Objects tab follows the selection; search, Up, Back and Forward
			var tables = database.Nodes.Cast<TreeNode>().Single(n => n.Text == "Tables");
			Tree.SelectedNode = tables;
			// Selecting the Tables node fills the Objects list (lv) with its two tables.
			FormTest.WaitFor(() => FormTest.Field<ListView>(_form, "lv").Items.Count == 2);
			Assert.True(FormTest.Field<ToolStripTextBox>(_form, "tbSearch").Width > 0); // seen, so that it can be typed in
			FormTest.Field<ToolStripTextBox>(_form, "tbSearch").Text = "ord";
			// The search "ord" is expected to leave only Orders, though the name starts with a
			// capital.
			Assert.Equal(new[] { "Orders" }, FormTest.Field<ListView>(_form, "lv").Items.Cast<ListViewItem>().Select(i => i.Text));
			FormTest.Field<ListView>(_form, "lv").Items[0].Selected = true;
			Assert.True(FormTest.Field<ListView>(_form, "lv").LabelEdit); // a table is renamed in the list
			// Up moves the list to the database's folders. Back returns to the Tables listing,
			// where the search still leaves only Orders.
			Call("ProcessCommand_GoUp");
			FormTest.WaitFor(() => FormTest.Field<ListView>(_form, "lv").Items.Cast<ListViewItem>().Any(i => i.Text == "Views"));
			FormTest.Field<ListView>(_form, "lv").Items.Cast<ListViewItem>().Single(i => i.Text == "Views").Selected = true;
			Assert.False(FormTest.Field<ListView>(_form, "lv").LabelEdit); // a folder is not: a click on it selected would have Mono's list fail on the refused edit
			Call("ProcessCommand_GoBack");
			FormTest.WaitFor(() => FormTest.Field<ListView>(_form, "lv").Items.Cast<ListViewItem>().Select(i => i.Text).SequenceEqual(new[] { "Orders" }));
		}

		[Fact]
		public void Folders_list_views_procedures_functions_triggers_synonyms_logins_and_roles()
		{
			var database = OpenDatabase();
			var programmability = Expand(database, "Programmability");

			Assert.Contains("BigOrders", Texts(Expand(database, "Views")));
			Assert.Equal(new[] { "Clients" }, Texts(Expand(database, "Synonyms")));
			Assert.Equal(new[] { "GetOrders" }, Texts(Expand(programmability, "Stored Procs")));
			Assert.Equal(new[] { "Twice" }, Texts(Expand(programmability, "Scalar Functions")));
			Assert.Equal(new[] { "OrdersOf" }, Texts(Expand(programmability, "Table Functions")));
			Assert.Equal(new[] { "OrdersChanged" }, Texts(Expand(programmability, "Table Triggers")));
			var security = Expand(Tree.Nodes[0], "Security");
			// Logins are listed under the server's Security > Users, and server roles under Roles.
			Assert.Contains("sa", Texts(Expand(security, "Users")));
			Assert.Contains("sysadmin", Texts(Expand(security, "Roles")));
		}

		[Fact]
		public void Script_to_writes_the_object_scripts_into_a_query_tab_or_on_the_clipboard()
		{
			var database = OpenDatabase();
			var orders = Expand(database, "Tables").Nodes.Cast<TreeNode>().Single(n => n.Text == "Orders");
			var view = Expand(database, "Views").Nodes.Cast<TreeNode>().Single(n => n.Text == "BigOrders");

			var errors = Errors();

			// The Create script of Orders goes into a new query tab, which becomes the selected
			// tab.
			ScriptFor(orders, "miQueryTab", "miTableScript", "miTableScriptCreate");
			var queryUC = (QueryUC)FormTest.Field<TabControl>(_form, "tcTabs").SelectedTab.Controls[0];
			Assert.Contains("CREATE TABLE shop.Orders", queryUC.QueryBox.Text);
			ScriptFor(view, "miClipboard", "miViewScript", "miViewScriptDrop");
			Assert.Contains("DROP VIEW shop.BigOrders", Clipboard.GetText());
			ScriptFor(orders, "miClipboard", "miTableScript", "miTableScriptSelect");
			// Running the Select script shows that it is valid against the server; errors must
			// stay empty throughout.
			_db.Run(Clipboard.GetText());
			Assert.Empty(errors);
		}

		[Fact]
		public void Rename_runs_the_rename_script_of_tables_views_and_logins_and_delete_the_drop_script_after_asking()
		{
			// The scratch objects are created before the tree is opened, so they are listed when
			// it populates.
			_db.Run("CREATE TABLE dbo.Scratch (Id INT NOT NULL)");
			_db.Run("CREATE VIEW dbo.ScratchView AS SELECT Id FROM dbo.Scratch");
			_db.Run("CREATE VIEW dbo.OldView AS SELECT Id FROM dbo.Scratch");
			var database = OpenDatabase();
			var table = Expand(database, "Tables").Nodes.Cast<TreeNode>().Single(n => n.Text == "Scratch");
			// Raising OnAfterLabelEdit renames the table on the server, which is then read back
			// through the editor.
			FormTest.Raise(Tree, "OnAfterLabelEdit", new NodeLabelEditEventArgs(table, "Scratch2"));
			Assert.Contains(_db.Editor.GetTables(_db.Server, _db.Database), t => t.Name == "Scratch2");

			var views = Expand(database, "Views");
			FormTest.Raise(Tree, "OnAfterLabelEdit", new NodeLabelEditEventArgs(views.Nodes.Cast<TreeNode>().Single(n => n.Text == "OldView"), "NewView"));
			Assert.Contains(_db.Editor.GetViews(_db.Server, _db.Database, false), v => v.Name == "NewView");
			var login = "login_" + _db.Database.Name;
			// The login's name carries the database's name so it does not clash with those of
			// other fixture databases.
			_db.Run(_db.Editor.GetUserCreateScript(new User { Name = login, AuthType = DatabaseAuthType.DBLogin, Password = "pw1", DefaultDatabase = new Database("master") }, true));
			var users = Expand(Expand(Tree.Nodes[0], "Security"), "Users");
			var loginNode = users.Nodes.Cast<TreeNode>().Single(n => n.Text == login);
			FormTest.Raise(Tree, "OnAfterLabelEdit", new NodeLabelEditEventArgs(loginNode, login + "_2"));
			Assert.Contains(_db.Editor.GetUsers(_db.Server), u => u.Name == login + "_2");
			// a name the server refuses: its error, and the node keeps the login's name (the tree takes the typed one once the handler returns)
			var errors = Errors();
			// sa already exists, so the server refuses the rename. The tree's own step of taking
			// the typed text is then done by hand.
			FormTest.Raise(Tree, "OnAfterLabelEdit", new NodeLabelEditEventArgs(loginNode, "sa"));
			loginNode.Text = "sa";
			FormTest.WaitFor(() => errors.Count == 1);
			Assert.Equal(login + "_2", loginNode.Text);
			_db.Run(_db.Editor.GetUserDropScript(new User { Name = login + "_2" }));

			var view = views.Nodes.Cast<TreeNode>().Single(n => n.Text == "ScratchView");
			// The answer is registered before the click, because the delete is confirmed in a
			// modal box.
			Answer(DialogResult.Yes);
			Tree.SelectedNode = view;
			_form.Activate();
			Tree.Focus();
			ClickFor(view, "miViewDelete");
			// A node removed from the tree has no TreeView.
			FormTest.WaitFor(() => view.TreeView == null);
			Assert.DoesNotContain(_db.Editor.GetViews(_db.Server, _db.Database, false), v => v.Name == "ScratchView");
			// NewView and Scratch2 are the renamed objects, so they are dropped under their new
			// names.
			_db.Run("DROP VIEW dbo.NewView");
			_db.Run("DROP TABLE dbo.Scratch2");
		}

		[Fact]
		public void Enter_on_a_function_or_trigger_and_Modify_on_a_procedure_open_their_alter_scripts_that_run_from_the_query_tab_and_execute_its_call()
		{
			var database = OpenDatabase();
			var procedure = Expand(Expand(database, "Programmability"), "Stored Procs").Nodes[0];

			// Enter on a scalar function or a trigger opens its ALTER script
			foreach (var (folder, name, kind) in new[] { ("Scalar Functions", "Twice", "FUNCTION"), ("Table Triggers", "OrdersChanged", "TRIGGER") })
			{
				Tree.SelectedNode = Expand(Expand(database, "Programmability"), folder).Nodes.Cast<TreeNode>().Single(n => n.Text == name);
				// Return on the selected node opens the object's script in a tab named after it,
				// and the tab's text is waited for.
				FormTest.Raise(Tree, "OnKeyDown", new KeyEventArgs(Keys.Return));
				FormTest.WaitFor(() => FormTest.Field<TabControl>(_form, "tcTabs").SelectedTab.Text == name);
				Assert.StartsWith("ALTER " + kind, ((QueryUC)FormTest.Field<TabControl>(_form, "tcTabs").SelectedTab.Controls[0]).QueryBox.Text);
			}

			ClickFor(procedure, "miStoredProcModify");
			var queryUC = (QueryUC)FormTest.Field<TabControl>(_form, "tcTabs").SelectedTab.Controls[0];
			// The procedure comes back bracketed and as ALTER. Swapping SELECT * for SELECT Id
			// gives a change that the server's copy can be checked for.
			Assert.StartsWith("ALTER PROCEDURE [shop].[GetOrders] @CustomerId INT AS SELECT *", queryUC.QueryBox.Text);
			queryUC.QueryBox.Text = queryUC.QueryBox.Text.Replace("SELECT *", "SELECT Id");
			WaitConnected(queryUC);
			queryUC.ProcessCommand(Command.Query.Execute);

			// The test waits until the procedure text read from the server holds the change.
			FormTest.WaitFor(() => _db.Editor.GetStoredProcs(_db.Server, _db.Database, true).Single(p => p.Name == "GetOrders").Text.Contains("SELECT Id"));

			// Execute opens the call with its parameters
			Tree.SelectedNode = procedure;
			_form.Activate();
			Tree.Focus();
			Call("ProcessCommand_Execute");
			var execute = (QueryUC)FormTest.Field<TabControl>(_form, "tcTabs").SelectedTab.Controls[0];
			// Each parameter is written as a placeholder <name, type,> for the user to fill in.
			Assert.Equal("EXEC shop.GetOrders @CustomerId = <CustomerId, INT,>", execute.QueryBox.Text);
			WaitConnected(execute);
		}

		[Fact]
		public void Query_tab_runs_the_query_and_shows_each_result_set_and_the_messages_with_the_error_line()
		{
			var database = OpenDatabase();
			// The rows are reset so that only Ann and Bob are read.
			_db.Run("DELETE FROM shop.Orders; DELETE FROM shop.Customers; INSERT INTO shop.Customers (Name) VALUES (N'Ann'), (N'Bob')");
			var queryUC = NewQuery(database);
			queryUC.QueryBox.Text = "SELECT NAME FROM SHOP.CUSTOMERS ORDER BY name; SELECT 42 AS Answer;\nPRINT 'done'\nSELECT 1/0"; // names compare without case, as under SQL Server's default collation

			queryUC.ProcessCommand(Command.Query.Execute);

			var results = FormTest.Field<TabControl>(queryUC, "tcResults");
			DataGridView Grid(int i) => results.TabPages[i].Controls.Cast<Control>().SelectRecursive(c => c.Controls.Cast<Control>()).OfType<DataGridView>().Single();
			string Messages() => GoodSqlProgramTests.Messages(queryUC);
			// The divide-by-zero error comes from the last statement, so once it is shown the
			// earlier results are in too.
			FormTest.WaitFor(() => Messages().Contains("Divide by zero"));
			// Only the two SELECTs that return rows get a result page; 1/0 returns none.
			Assert.Equal(2, results.TabPages.Count);
			Assert.Equal(new[] { "Ann", "Bob" }, Enumerable.Range(0, 2).Select(i => Grid(0)[0, i].FormattedValue));
			Assert.Equal("42", Grid(1)[0, 0].FormattedValue);
			Assert.Contains("done", Messages());
			Assert.DoesNotContain("#50000", Messages()); // PRINT's message is no error
			Assert.Contains("on line 3", Messages());
			// Splitting on "done" leaves one part after it only if the PRINT message appears
			// exactly once.
			Assert.Single(Messages().Split(new[] { "done" }, StringSplitOptions.None).Skip(1));
		}

		[Fact]
		public void Cancel_stops_a_running_query_within_seconds()
		{
			var database = OpenDatabase();
			var queryUC = NewQuery(database);
			// This query waits one minute, so it is still running when Cancel is pressed.
			queryUC.QueryBox.Text = "WAITFOR DELAY '00:01:00'";
			queryUC.ProcessCommand(Command.Query.Execute);
			var cancel = FormTest.Field<ToolStripButton>(queryUC, "btnCancel");
			FormTest.WaitFor(() => FormTest.Field<object>(queryUC, "_executeWorker") != null);
			// The half second lets the run reach the server before the elapsed time is checked.
			System.Threading.Thread.Sleep(500);
			var time = FormTest.Field<ToolStripTextBox>(queryUC, "tbExecutionTime");
			// The elapsed-time box is expected to show a value starting with 00:0 while the query
			// runs.
			FormTest.WaitFor(() => time.Text.StartsWith("00:0"));
			Assert.True(time.TextBox.Width >= 50, time.TextBox.Width.ToString()); // the elapsed time is seen

			var watch = Stopwatch.StartNew();
			cancel.PerformClick();
			FormTest.WaitFor(() => !FormTest.Field<bool>(queryUC, "_executing"));

			// The run is expected to end well under the query's one-minute wait.
			Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), watch.Elapsed.ToString());
			_form.Close();
		}

		[Fact]
		public void Open_query_tabs_come_back_with_their_text_connection_and_messages_at_the_next_start()
		{
			var database = OpenDatabase();
			var run = NewQuery(database);
			run.QueryBox.Text = "PRINT 'kept'";
			Call("SaveTabsState"); // as the window's timer does before the run: the next save has only the messages to tell apart
			run.ProcessCommand(Command.Query.Execute);
			FormTest.WaitFor(() => Messages(run).Contains("kept"));
			_form.Close();
			SettingsProvider.Load(SettingsStorageMode.AppDataFolder);

			Start();

			var tabs = FormTest.Field<TabControl>(_form, "tcTabs");
			// Index 0 is the page the window always keeps (Close all leaves one page), so the
			// restored query tab is the second page.
			FormTest.WaitFor(() => tabs.TabPages.Count == 2);
			var queryUC = (QueryUC)tabs.TabPages[1].Controls[0];
			Assert.Equal("PRINT 'kept'", queryUC.QueryBox.Text);
			Assert.Equal(_db.Database.Name, queryUC.ContextDatabase.Name);
			// The messages of the earlier run are restored along with the text.
			Assert.Contains("kept", Messages(queryUC));
		}

		/// <summary>
		/// The messages box's Value is a sequence of characters, joined here into one string.
		/// </summary>
		private static string Messages(QueryUC queryUC) => new string(FormTest.Field<TextArea>(queryUC, "rtbMessages").Value.ToArray());

		[Fact]
		public void Database_typed_into_the_box_is_the_one_the_next_query_runs_in_and_its_errors_show()
		{
			// The database's name starts with the fixture database's name, so a choice made by
			// prefix would pick the wrong one.
			var longer = new Database(_db.Database.Name + "2"); // a database whose name begins with another's
			// The database is created on the server with no database given, through the editor the
			// fixture shares.
			_db.Editor.ExecuteReader(_db.Server, null, "CREATE DATABASE " + longer.Name);
			try
			{
				var database = OpenDatabase();
				var queryUC = NewQuery(database);
				// Cancel is pressed with nothing running; the test then goes on, so this must do
				// nothing and not fail.
				FormTest.Field<ToolStripButton>(queryUC, "btnCancel").PerformClick(); // nothing runs yet: nothing to cancel
				// a command key runs its command once: Ctrl+R shows the results pane (and does not hide it again)
				var pane = FormTest.Field<SplitContainer>(queryUC, "sc");
				queryUC.QueryBox.GetType().GetMethod("ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(queryUC.QueryBox, new object[] { new Message(), Keys.R | Keys.Control });
				FormTest.WaitFor(() => !pane.Panel2Collapsed);
				// After one second the pane must still be shown, since a second run of the command
				// would collapse it again.
				var settled = DateTime.Now.AddSeconds(1);
				FormTest.WaitFor(() => DateTime.Now > settled);
				Assert.False(pane.Panel2Collapsed);
				var box = FormTest.Field<ToolStripComboBox>(queryUC, "cbDatabase");
				// The box starts at master with all its text selected, and each character then
				// replaces the selection as a typed key does.
				box.Text = "master";
				box.ComboBox.SelectAll();
				foreach (var key in longer.Name) // the tab's database is chosen on the way
					box.ComboBox.SelectedText = key.ToString(); // a keystroke each, in place of what is selected
				Assert.Equal(longer.Name, box.Text);
				// DB_NAME() must return the longer name, not the fixture database chosen on the
				// way there.
				Assert.Equal(longer.Name, RunForGrid(queryUC, "SELECT DB_NAME() AS db", 1)[0, 0].FormattedValue);

				// a query without results after one with them: the Messages page is the one shown, with the server's error
				queryUC.QueryBox.Text = "SELECT 1 FROM";
				queryUC.ProcessCommand(Command.Query.Execute);
				FormTest.WaitFor(() => Messages(queryUC).Contains("Incorrect syntax"));
				Assert.True(FormTest.Field<TabPage>(queryUC, "tpMessages").Visible);
			}
			finally
			{
				_form?.Close();
				// Pools are cleared so that no pooled session is still in the new database when it
				// is dropped.
				System.Data.SqlClient.SqlConnection.ClearAllPools();
				_db.Editor.ExecuteReader(_db.Server, null, "DROP DATABASE " + longer.Name);
			}
		}

		[Fact]
		public void Code_editor_indents_outdents_comments_and_uncomments_the_selected_lines_from_its_keyboard()
		{
			Start();
			// A tab with no server is enough to test the editor's keys.
			var box = NewQuery(null).QueryBox;
			void Key(Keys keys) => box.GetType().GetMethod("ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { new Message(), keys });
			box.Text = "SELECT 1\nSELECT 2\nSELECT 3";
			box.SelectAll();

			// Tab with several lines selected indents each line, and Shift+Tab removes that
			// indent.
			Key(Keys.Tab);
			Assert.Equal("\tSELECT 1\n\tSELECT 2\n\tSELECT 3", box.Text);
			box.SelectAll();
			Key(Keys.Tab | Keys.Shift);
			Assert.Equal("SELECT 1\nSELECT 2\nSELECT 3", box.Text);
			box.SelectAll();
			// Ctrl+E then C comments each selected line with --, and Ctrl+E then Ctrl+U uncomments
			// them.
			Key(Keys.E | Keys.Control);
			Key(Keys.C);
			Assert.Equal("--SELECT 1\n--SELECT 2\n--SELECT 3", box.Text);
			box.SelectAll();
			Key(Keys.E | Keys.Control);
			Key(Keys.U | Keys.Control);
			Assert.Equal("SELECT 1\nSELECT 2\nSELECT 3", box.Text);
		}

		[Fact]
		public void Autocomplete_lists_a_schemas_tables_once_its_dot_is_typed_and_an_alias_columns()
		{
			var database = OpenDatabase();
			var queryUC = NewQuery(database);
			var box = queryUC.QueryBox;
			void Key(Keys keys) => box.GetType().GetMethod("ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { new Message(), keys });
			box.Text = "SELECT * FROM shop";
			// The caret is placed at the end, right after "shop".
			box.Select(box.TextLength, 0);
			// a typed key reaches the editor's ProcessCmdKey, then goes into the text at the caret
			Key(Keys.OemPeriod);
			box.SelectedText = ".";
			Assert.Equal(box.TextLength, box.SelectionStart);
			// The autocomplete list is a private property of the code editor's base class.
			var list = (ListView)typeof(CodeRichTextBoxBase).GetProperty("AutoCompleteListView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
			FormTest.WaitFor(() => list.Visible && list.Items.Count > 0);
			// Only the shop objects are compared. The tables, view, synonym and table function are
			// listed, while the scalar function Twice is expected to be absent.
			Assert.Equal(new[] { "BigOrders", "Clients", "Customers", "Orders", "OrdersOf" }, list.Items.Cast<ListViewItem>().Select(i => i.Text).Intersect(new[] { "BigOrders", "Clients", "Customers", "Orders", "OrdersOf", "Twice" }).OrderBy(c => c));
			// a character that is no part of a name (a quote) closes the list, so that the next comma inserts no choice
			Key(Keys.OemQuotes);
			Assert.False(list.Visible);

			string[] Choices(string text)
			{
				var check = typeof(CodeRichTextBoxBase).GetMethod("CheckAutoComplete", BindingFlags.Instance | BindingFlags.NonPublic);
				// CheckAutoComplete is called as after a typed '.', with no keys and the caret at
				// the end. A null result means there is nothing to offer and becomes an empty
				// list.
				var result = (CodeRichTextBoxBase.AutoCompleteResult)check.Invoke(queryUC.QueryBox, new object[] { text, Keys.None, Keys.None, '.', new Range<int>(text.Length) });
				return result?.Choices.Select(c => c.Text).ToArray() ?? new string[0];
			}
			Assert.Contains("o", Choices("SELECT * FROM shop.Orders o WHERE o")); // an alias is a choice of its own: typed again, it stays as typed
			Assert.Empty(Choices("SELECT * FROM shop.Orders WHERE Name = 'fro")); // nothing is completed in a string
			Assert.Contains("INT", Choices("CREATE TABLE dbo.t (Id INT")); // a type is a choice: typed whole, it stays (not INTERSECT)

			// After "o." the alias resolves to shop.Orders, so its columns are offered.
			Assert.Contains("CustomerId", Choices("SELECT * FROM shop.Orders o WHERE o."));
		}

		[Fact]
		public void Sql_file_opens_in_a_query_tab_saves_and_reopens_from_the_recent_files()
		{
			// The file name is a new GUID, so the file does not clash with another.
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sql");
			File.WriteAllText(path, "SELECT 1");
			try
			{
				Start();
				Call("OpenFile", path);
				var tabs = FormTest.Field<TabControl>(_form, "tcTabs");
				var queryUC = (QueryUC)tabs.SelectedTab.Controls[0];
				Assert.Equal("SELECT 1", queryUC.QueryBox.Text);
				// The tab's tooltip shows the file's path.
				Assert.Equal(path, queryUC.GetToolTipText());

				queryUC.QueryBox.Text = "SELECT 2";
				Assert.True(queryUC.Modified);
				// Save writes to the file the tab came from, with no dialog, and clears the
				// modified flag.
				Call("ProcessCommand_Save");
				Assert.Equal("SELECT 2", File.ReadAllText(path));
				Assert.False(queryUC.Modified);
				queryUC.ProcessCommand_Close();

				var recent = FormTest.Field<ToolStripMenuItem>(_form, "miFileRecentFiles");
				// The recent-files menu lists the saved path, and clicking it opens the file again
				// with the saved text.
				recent.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == path).PerformClick();
				Assert.Equal("SELECT 2", ((QueryUC)tabs.SelectedTab.Controls[0]).QueryBox.Text);
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void Grid_of_a_single_table_saves_an_edited_an_added_and_a_deleted_row()
		{
			var database = OpenDatabase();
			_db.Run("DELETE FROM shop.Orders; DELETE FROM shop.Customers; INSERT INTO shop.Customers (Name) VALUES (N'Ann'), (N'Bob')");
			var queryUC = NewQuery(database);
			// Customers is read with all its columns, so column 1 holds Name, and the grid is one
			// that saves to that table.
			var grid = RunForGrid(queryUC, "SELECT * FROM shop.Customers", 2);
			var results = FormTest.Field<TabControl>(queryUC, "tcResults");
			// Push raises the event that a finished cell edit raises, so the value reaches the
			// grid's store of edits.
			void Push(int column, int row, object value) => FormTest.Raise(grid, "OnCellValuePushed", new DataGridViewCellValueEventArgs(column, row) { Value = value });

			Push(1, 0, "Anna");
			// Row 2 is the grid's new row, so this adds a customer named Cy.
			Push(1, 2, "Cy");
			MouseClick(grid, -1, 1, MouseButtons.Left); // the first click on a row header makes the grid select rows by their headers
			MouseClick(grid, -1, 1, MouseButtons.Left);
			Assert.True(grid.Rows[1].Selected);
			// Delete on the selected row 1 removes Bob.
			FormTest.Raise(grid, "ProcessDataGridViewKey", new KeyEventArgs(Keys.Delete));
			var save = results.TabPages[0].Controls.OfType<SaveButtonUC>().Single();
			Assert.True(save.Enabled);
			// One save sends the edit, the insert and the delete together.
			FormTest.Raise(save.Controls.Cast<Control>().Single(c => c.Name == "btnSave"), "OnClick", EventArgs.Empty);

			var names = new System.Collections.Generic.List<string>();
			FormTest.WaitFor(() =>
			{
				names.Clear();
				// The names are read from the server again on each poll until the three changes
				// are there.
				_db.Editor.ExecuteReader(_db.Server, _db.Database, "SELECT Name FROM shop.Customers ORDER BY Name", r => { while (r.Read()) names.Add(r.GetString(0)); });
				return names.SequenceEqual(new[] { "Anna", "Cy" });
			});
		}

		[Fact]
		public void Generate_inserts_writes_an_insert_for_each_selected_row_and_rows_paste_into_the_new_row()
		{
			var database = OpenDatabase();
			_db.Run("DELETE FROM shop.Orders; DELETE FROM shop.Customers; INSERT INTO shop.Customers (Name) VALUES (N'Ann'), (N'Bob'), (N'Cy')");
			var queryUC = NewQuery(database);
			var grid = RunForGrid(queryUC, "SELECT * FROM shop.Customers", 3);
			grid.ClearSelection();
			// Only Ann and Cy are selected, so Bob must not get an INSERT.
			grid.Rows[0].Selected = grid.Rows[2].Selected = true;

			// the grid's menu opens on a right click; its Generate INSERTs drop-down is shared with Generate UPDATEs
			MouseClick(grid, 1, 0, MouseButtons.Right);
			Assert.True(FormTest.Field<ContextMenuStrip>(queryUC, "cmDgv").Visible);
			FormTest.Field<ToolStripMenuItem>(queryUC, "miGenerateInserts").ShowDropDown();
			FormTest.Field<ToolStripMenuItem>(FormTest.Field<ToolStripMenuItem>(queryUC, "miGenerateInserts").DropDown, "miClipboard").PerformClick();
			var script = Clipboard.GetText();

			// Splitting on "INSERT INTO" gives one part more than there are statements, so two
			// INSERTs give three parts.
			Assert.Equal(2, script.Split(new[] { "INSERT INTO" }, StringSplitOptions.None).Length - 1);
			Assert.Contains("'Ann'", script);
			Assert.Contains("'Cy'", script);
			Assert.DoesNotContain("'Bob'", script);
			Assert.Empty(FormTest.Field<System.Collections.IDictionary>(grid.Tag, "ModifiedRows")); // no row is marked for the grid's next save

			// copied rows paste (tab-separated) into the new row
			Clipboard.SetText("'Ann'\tDan\n'Cy'\tEve");
			grid.CurrentCell = grid[1, grid.RowCount - 1];
			FormTest.Raise(grid, "OnKeyDown", new KeyEventArgs(Keys.V | Keys.Control));
			Assert.Equal(new[] { "Dan", "Eve" }, new[] { grid[1, 3].Value, grid[1, 4].Value });
		}

		[Fact]
		public void Find_and_replace_work_on_the_query_text()
		{
			Start();
			var box = NewQuery(null).QueryBox;
			box.Text = "SELECT a FROM t\nWHERE a > 1";
			// Find starts from the caret, which is put at the start.
			box.Select(0, 0);
			Call("ProcessCommand_Find");
			var form = Application.OpenForms.OfType<FindReplaceForm>().Single();
			FormTest.Field<TextBox>(form, "tbFind").Text = "a";
			Call("ProcessCommand_FindNext");
			// The first "a" is at 7, in "SELECT a". The second is at 22, because "SELECT a FROM
			// t\n" takes 16 characters and "WHERE " another 6.
			Assert.Equal((7, "a"), (box.SelectionStart, box.SelectedText));
			Call("ProcessCommand_FindNext");
			Assert.Equal((22, "a"), (box.SelectionStart, box.SelectedText));
			Call("ProcessCommand_FindReverse");
			// FindReverse steps back from 22 to the match at 7.
			Assert.Equal(7, box.SelectionStart);

			FormTest.Field<TextBox>(form, "tbReplace").Text = "b";
			FormTest.Field<Button>(form, "btnReplaceAll").PerformClick();
			Assert.Equal("SELECT b FROM t\nWHERE b > 1", box.Text);
		}

		[Fact]
		public void Syntax_error_shows_the_servers_message_and_the_tab_stays_usable()
		{
			var queryUC = NewQuery(OpenDatabase());
			queryUC.QueryBox.Text = "SELEC 1";
			queryUC.ProcessCommand(Command.Query.Execute);
			// The server's error is expected in the messages box in the form "Error: #…".
			FormTest.WaitFor(() => new string(FormTest.Field<TextArea>(queryUC, "rtbMessages").Value.ToArray()).Contains("Error: #"));

			// The next query in the same tab still runs and shows its grid.
			Assert.Equal("1", RunForGrid(queryUC, "SELECT 1", 1)[0, 0].FormattedValue);
		}

		[Fact]
		public void Closing_a_modified_query_tab_asks_to_save_it_and_close_all_closes_every_tab()
		{
			Start();
			// the tabs' Close all closes every one
			for (var i = 0; i < 3; i++)
				NewQuery(null);
			Click("miTabsCloseAll");
			// Close all leaves the single page the window keeps.
			Assert.Single(FormTest.Field<TabControl>(_form, "tcTabs").TabPages);

			var queryUC = NewQuery(null);
			queryUC.QueryBox.Text = "SELECT 1";
			string question = null;
			// Answering No means the changes are not saved and the tab still closes.
			Answer(DialogResult.No, box => question = box.Text);

			queryUC.ProcessCommand_Close();

			// A question was asked because the tab's text changed.
			Assert.NotNull(question);
			Assert.Single(FormTest.Field<TabControl>(_form, "tcTabs").TabPages);
		}

		[Fact]
		public void Long_result_shows_its_first_page_and_load_to_end_the_rest()
		{
			var queryUC = NewQuery(OpenDatabase());
			// The cross join of sys.types with itself three times gives far more rows than TOP
			// keeps, so the result holds exactly 5000 rows.
			var grid = RunForGrid(queryUC, "SELECT TOP 5000 a.name FROM sys.types a CROSS JOIN sys.types b CROSS JOIN sys.types c", 1);
			// The test waits until the run has ended or until Load to end is offered, whichever
			// comes first.
			FormTest.WaitFor(() => !FormTest.Field<bool>(queryUC, "_executing") || FormTest.Field<ToolStripButton>(queryUC, "btnLoadToEnd").Available);
			// The grid is expected to show a first page of at least one row but fewer than all
			// 5000.
			Assert.InRange(grid.RowCount, 1, 4999);

			FormTest.Field<ToolStripButton>(queryUC, "btnLoadToEnd").PerformClick();

			FormTest.WaitFor(() => grid.RowCount >= 5000);
		}

		[Fact]
		public void New_schema_is_created_by_the_schema_editor()
		{
			var database = OpenDatabase();
			// Schemas sits under the database's own Security folder, not under the server's.
			ClickFor(Expand(Expand(database, "Security"), "Schemas"), "miSchemasNew");
			var schemaUC = (SchemaUC)FormTest.Field<TabControl>(_form, "tcTabs").SelectedTab.Controls[0];
			FormTest.Field<TextBox>(schemaUC, "tbName").Text = "sales";
			// ValidateChildren lets the typed name reach the schema object, which marks the tab as
			// modified.
			schemaUC.ValidateChildren();
			Assert.True(Modified(schemaUC));

			// Generate script and Save within the 49 x 23 its designer gives the save button
			var save = FormTest.Field<SaveButtonUC>(schemaUC, "ucSaveButton");
			Assert.All(save.Controls.Cast<Control>(), c => Assert.True(save.ClientRectangle.Contains(c.Bounds) && c.Width > 0, c.Name));
			FormTest.Raise(save.Controls["btnMore"], "OnClick", EventArgs.Empty);
			FormTest.Field<ContextMenuStrip>(save, "cmMore").Items["miGenerateScript"].PerformClick();
			// The script menu is a private field of UserControlBase, and miClipboard sends the
			// script there.
			FormTest.Field<ToolStripMenuItem>((ScriptToCM)typeof(UserControlBase).GetField("_cmScriptTo", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(schemaUC), "miClipboard").PerformClick();
			Assert.Equal("CREATE SCHEMA sales;", Clipboard.GetText().Trim());
			FormTest.Raise(save.Controls["btnSave"], "OnClick", EventArgs.Empty);

			Assert.Contains(_db.Editor.GetSchemas(_db.Server, _db.Database), s => s.Name == "sales");
			// After Save the tab's object matches the server again, so the flag is cleared.
			Assert.False(Modified(schemaUC));
		}

		/// <summary> Types into a cell of the table designer's grid as the user does: the cell made current, its editor given the text (a type picked from the list, a check box ticked), the edit ended. </summary>
		private static void TypeInto(DataGridView grid, int row, int column, string text)
		{
			// The cell is made current and put into edit mode so that it has the editor a user
			// would type into.
			grid.CurrentCell = grid[column, row];
			grid.BeginEdit(true);
			// A combo box gets the entry that matches the text exactly. A check-box cell has no
			// editing control, so its value is set through IDataGridViewEditingCell from the text
			// "True" or "False".
			if (grid.EditingControl is ComboBox combo)
				combo.SelectedIndex = combo.FindStringExact(text);
			else if (grid.EditingControl != null)
				grid.EditingControl.Text = text;
			else
				((IDataGridViewEditingCell)grid.CurrentCell).EditingCellFormattedValue = bool.Parse(text);
			// The cell is marked dirty so that EndEdit commits the new value.
			grid.NotifyCurrentCellDirty(true);
			grid.EndEdit();
		}

		[Fact]
		public void Table_designer_creates_a_new_table_from_what_is_typed_then_saves_its_edits()
		{
			var database = OpenDatabase();
			var tables = Expand(database, "Tables");
			ClickFor(tables, "miTablesNew");
			var tabs = FormTest.Field<TabControl>(_form, "tcTabs");
			var designer = (TableDesignerUC)tabs.SelectedTab.Controls[0];
			var uc = FormTest.Field<TableUC>(designer, "ucTable");
			var grid = FormTest.Field<DataGridView>(uc, "dgv");
			var name = FormTest.Field<TextBox>(uc, "tbName");
			name.Text = "Products";
			name.DataBindings[0].WriteValue(); // as leaving the box does
			// The grid's columns hold, in order, the name, type, length, nullable and default.
			// Name is given no nullable value, yet the save script below expects NOT NULL for it.
			foreach (var (row, cells) in new[] { (0, new[] { "Id", "int" }), (1, new[] { "Name", "nvarchar", "50" }), (2, new[] { "Price", "decimal", "10, 2", "False", "((0))" }) })
				for (int column = 0; column < cells.Length; column++)
					TypeInto(grid, row, column, cells[column]);
			var identity = FormTest.Field<ComboBox>(uc, "cbIdentityColumn");
			// The identity list is filled when it drops down, so it only holds the typed columns
			// after OnDropDown.
			FormTest.Raise(identity, "OnDropDown", EventArgs.Empty);
			identity.SelectedIndex = identity.FindStringExact("Id");
			grid.CurrentCell = grid[0, 3]; // the row for a new column, none selected: no column to key
			FormTest.Field<ToolStripMenuItem>(uc, "miPrimaryKeySet").PerformClick();
			grid.CurrentCell = grid[0, 0];
			FormTest.Field<ToolStripMenuItem>(uc, "miPrimaryKeySet").PerformClick();
			var table = uc.SelectedObject;
			// The index is added to the table object directly. EnsureIndexNames names it, and
			// after saving it is expected as IX_Products_Name.
			var ix = new Index { Style = IndexStyle.Generic, Type = IndexType.NonClusteredNonUnique, Table = table };
			ix.Columns.Add(new Index.IndexedColumn(table.Columns[1], Direction.Ascending));
			table.Indexes.Add(ix);
			TELLAVEL.GoodSql.Data.Helpers.IndexHelper.EnsureIndexNames(table);
			// GetSaveScript is private, so the script is read by reflection before saving.
			string Script() => (string)typeof(TableDesignerUC).GetMethod("GetSaveScript", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(designer, null);
			Assert.True(Modified(designer));
			var script = Script();
			// The identity takes start 1 and step 1, since none was typed.
			Assert.Contains("[Id] INT IDENTITY(1, 1) NOT NULL,", script);
			Assert.Contains("[Name] NVARCHAR(50) NOT NULL,", script);
			// The default is given a constraint named from the table and the column.
			Assert.Contains("[Price] DECIMAL(10, 2) NOT NULL CONSTRAINT [DF_Products_Price] DEFAULT ((0)),", script);
			Assert.Contains("PRIMARY KEY CLUSTERED ([Id])", script);

			// ProcessCommand_Save returns true once the table has been saved.
			Assert.True(designer.ProcessCommand_Save());
			var saved = _db.Editor.GetTable(_db.Server, _db.Database, new Table("Products", new Schema("dbo")));
			Assert.Equal(new[] { "Id", "Name", "Price" }, saved.Columns.Select(c => c.Name));
			Assert.Equal(new[] { "IX_Products_Name", "PK_Products" }, saved.Indexes.Select(i => i.Name).OrderBy(n => n));

			// opened from the tree: unmodified, its identity column selected
			designer.ProcessCommand_Close();
			Tree.SelectedNode = tables;
			// The Tables node is refreshed so that the new table is listed.
			Call("ProcessCommand_Refresh");
			FormTest.WaitFor(() => tables.Nodes.Cast<TreeNode>().Any(n => n.Text == "Products"));
			ClickFor(tables.Nodes.Cast<TreeNode>().Single(n => n.Text == "Products"), "miTableDesign");
			designer = (TableDesignerUC)tabs.SelectedTab.Controls[0];
			uc = FormTest.Field<TableUC>(designer, "ucTable");
			grid = FormTest.Field<DataGridView>(uc, "dgv");
			Assert.False(Modified(designer));
			Assert.Equal("Id", FormTest.Field<ComboBox>(uc, "cbIdentityColumn").Text);

			// edited: a column inserted before the last (its cell current, no row selected), a length changed, a foreign key added, a column removed
			grid.CurrentCell = grid[0, 2];
			FormTest.Field<ToolStripMenuItem>(uc, "miInsertBefore").PerformClick();
			// Inserting before row 2 moves Price down to row 3 and leaves an empty row 2 for the
			// new column.
			Assert.Equal(new object[] { "Name", null, "Price" }, new[] { 1, 2, 3 }.Select(row => grid[0, row].Value));
			// Column 3 is the nullable check box, so CustomerId is made nullable.
			foreach (var (column, text) in new[] { (0, "CustomerId"), (1, "int"), (3, "True") })
				TypeInto(grid, 2, column, text);
			// The length of Name is changed from 50 to 80.
			TypeInto(grid, 1, 2, "80");
			table = uc.SelectedObject;
			var customers = _db.Editor.GetTable(_db.Server, _db.Database, new Table("Customers", new Schema("shop")));
			// the foreign key is added in the constraints dialog while its list shows foreign keys only: the item edited is the new key
			WhenShown<CollectionForm>(form =>
			{
				MisaZo.Win.Forms.Events.EditPropertyEventArgs edited = null;
				// Only the first event with no Container is kept: the new foreign key itself.
				// Later events that edit its parts are ignored.
				form.EditProperty += (s, e) => edited = e.Container == null ? e : edited;
				T Own<T>(string name) => (T)typeof(CollectionFormBase).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
				Own<ComboBox>("cmbFilterTypes").SelectedItem = typeof(ForeignKeyConstraint);
				var types = Own<ContextMenuStrip>("cmType"); // Add's menu of types, clicked as the mouse does
				// Raising OnItemClicked with the ForeignKeyConstraint item adds a key as choosing
				// it from Add's menu would.
				FormTest.Raise(types, "OnItemClicked", new ToolStripItemClickedEventArgs(types.Items.Cast<ToolStripItem>().Single(i => i.Text == nameof(ForeignKeyConstraint))));
				var fk = Assert.IsType<ForeignKeyConstraint>(edited.Value);
				(fk.Name, fk.ReferencedTable) = ("FK_Products_Customers", customers);
				fk.ColumnPairs.Add(new ForeignKeyConstraint.ColumnPair { Local = table.Columns[2], Referenced = customers.Columns.First() });
				// The edited key is assigned back so that the form takes it, then OK closes the
				// dialog.
				edited.Value = fk;
				FormTest.Field<Button>(form, "btnOk").PerformClick();
			});
			FormTest.Field<Button>(uc, "btnConstraints").PerformClick();
			// The default on Price still holds its definition after the dialog, before Price is
			// removed.
			Assert.Equal("((0))", table.Constraints.OfType<DefaultConstraint>().Single().Definition);
			// The first click on a row header makes the grid select rows by their headers and the
			// second selects row 3, Price. Delete then removes that column.
			MouseClick(grid, -1, 3, MouseButtons.Left);
			MouseClick(grid, -1, 3, MouseButtons.Left);
			FormTest.Raise(grid, "ProcessDataGridViewKey", new KeyEventArgs(Keys.Delete));
			Assert.Equal(new[] { "Id", "Name", "CustomerId" }, uc.SelectedObject.Columns.Select(c => c.Name));
			Assert.True(Modified(designer));
			Assert.True(designer.ProcessCommand_Save());
			saved = _db.Editor.GetTable(_db.Server, _db.Database, new Table("Products", new Schema("dbo")));
			Assert.Equal(new[] { "Id", "Name", "CustomerId" }, saved.Columns.Select(c => c.Name));
			// The length of Name is 80, and CustomerId is nullable.
			Assert.Equal((80, true), (saved.Columns[1].TypeWithLength.MaxLength, saved.Columns[2].Nullable));
			Assert.Equal("Id", saved.Identity?.Column.Name);
			Assert.Equal("FK_Products_Customers", saved.Constraints.OfType<ForeignKeyConstraint>().Single().Name);

			// closing with unsaved changes asks
			TypeInto(grid, 1, 2, "90");
			string question = null;
			// Cancel keeps the tab open, so the window still has two pages: the page it always
			// keeps and the designer.
			Answer(DialogResult.Cancel, box => question = box.Text);
			designer.ProcessCommand_Close();
			Assert.Equal("Close", question);
			Assert.Equal(2, tabs.TabPages.Count);
			// The table is dropped so that it does not stay in the shared database for other
			// tests.
			_db.Run("DROP TABLE dbo.Products");
		}

		/// <summary> The rows of the tab's query, read back as the grid shows them. </summary>
		private static string[][] Rows(DataGridView grid, params string[] columns)
			=> grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => columns.Select(c => Convert.ToString(r.Cells[c].Value)).ToArray()).ToArray();

		[Fact]
		public void Job_saved_from_its_tab_runs_from_its_first_or_a_chosen_step_and_its_history_shows_each_steps_outcome()
		{
			// Step Two inserts into this table, so the number of its rows counts how often that
			// step ran.
			_db.Run("CREATE TABLE dbo.JobRuns (Step INT NOT NULL)");
			int Runs() { var n = 0; _db.Editor.ExecuteReader(_db.Server, _db.Database, "SELECT COUNT(*) FROM dbo.JobRuns", dr => { dr.Read(); n = Convert.ToInt32(dr[0]); }); return n; }
			var job = new Job { Name = "job_" + _db.Database.Name };
			try
			{
				OpenDatabase();
				var jobs = Expand(Expand(Tree.Nodes[0], "SQL Agent"), "Jobs");
				ClickFor(jobs, "miJobsNew");
				var jobUC = (JobUC)FormTest.Field<TabControl>(_form, "tcTabs").SelectedTab.Controls[0];
				// The job tab's private state holds the job being edited, which is filled here
				// directly instead of through the tab's controls.
				var edited = FormTest.Field<JobUC.State>(jobUC, "_state").Edited;
				edited.Name = job.Name;
				// Step One goes on to the next step when it succeeds; Two has no action set.
				edited.Steps.Add(new Job.Step { Name = "One", Text = "SELECT 1", Database = _db.Database, OnSuccessAction = Job.Step.ActionType.GoToNextStep });
				edited.Steps.Add(new Job.Step { Name = "Two", Text = "INSERT INTO dbo.JobRuns VALUES (2)", Database = _db.Database });
				edited.Schedules.Add(new Job.Schedule { Name = "Daily", Schedule_ = { Day = new MisaZo.Types.Schedule.Frequency<int>(1), Time = new MisaZo.Types.Schedule.Frequency<TimeSpan>(TimeSpan.Zero, new MisaZo.Types.Range<TimeSpan>(TimeSpan.FromHours(2))) } });
				typeof(JobUC).GetMethod("UpdateDisplay", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(jobUC, null); // the tab shows what the user entered
				Assert.True(jobUC.ProcessCommand_Save());

				// The Jobs node is marked for population again, and EnsurePopulated's task is
				// awaited through the message loop so that the new job is listed.
				jobs.GetTag().NeedsPopulation = true;
				var populated = (System.Threading.Tasks.Task)Call("EnsurePopulated", jobs);
				FormTest.WaitFor(() => populated.IsCompleted);
				var node = jobs.Nodes.Cast<TreeNode>().Single(n => n.Text == job.Name);
				ClickFor(node, "miJobStart");
				// One row means the job ran through to step Two once.
				FormTest.WaitFor(() => Runs() == 1);
				ClickFor(node, "miJobHistory");
				var historyTab = (QueryUC)FormTest.Field<TabControl>(_form, "tcTabs").SelectedTab.Controls[0];
				// The history tab's query text is kept so it can be run again while the test
				// waits.
				var history = historyTab.QueryBox.Text;
				DataGridView History(int rows) => RunForGrid(historyTab, history, rows);
				FormTest.WaitFor(() => Rows(History(3), "step_name").Length == 3);
				// The history is newest first: the job's outcome, then Two, then One, each with
				// run status 1.
				Assert.Equal(new[] { "(Job outcome)|1", "Two|1", "One|1" }, Rows(History(3), "step_name", "run_status").Select(r => string.Join("|", r)));

				// the job lists its steps, as does its Start from menu as it opens; started from the second, that one runs alone
				Assert.Equal(new[] { "One", "Two" }, Texts(Expand(node, null)));
				Call("ShowNodeContextMenu_Job", node);
				Assert.Equal(new[] { "One", "Two" }, FormTest.Field<ToolStripMenuItem>(_form, "miJobStartFrom").DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
				// Starting from a step shows a message box, which is answered OK.
				Answer(DialogResult.OK);
				ClickFor(node.Nodes[1], "miJobStepStart");
				// The history then has five rows: the three from before, plus an outcome and step
				// Two. Step One did not run again.
				FormTest.WaitFor(() => Runs() == 2 && Rows(History(5), "step_name").Length == 5);
				Assert.Equal(new[] { "(Job outcome)|1", "Two|1", "(Job outcome)|1" }, Rows(History(5), "step_name", "run_status").Take(3).Select(r => string.Join("|", r)));
				ScriptFor(node, "miClipboard", "miJobScript", "miJobScriptDrop", "miJobScriptByName");
				// The Drop script chosen By name deletes the job through msdb's procedure by its
				// name.
				Assert.Equal($"EXEC msdb.dbo.sp_delete_job @job_name = '{job.Name}';", Clipboard.GetText().Trim());

				// the menu's item names what it does to the job: an enabled job's reads Disable, then Enable
				var toggle = FormTest.Field<ToolStripMenuItem>(_form, "miJobEnableDisable");
				ClickFor(node, "miJobEnableDisable");
				// The menu was prepared while the job was enabled, so the item still reads Disable
				// after the click; & marks the access key.
				Assert.Equal("Disa&ble", toggle.Text);
				Call("ShowNodeContextMenu", node, Tree, System.Drawing.Point.Empty);
				// Opening the menu again for the disabled job prepares the item as Enable.
				Assert.Equal("Ena&ble", toggle.Text);
			}
			finally
			{
				_form?.Close();
				// The job is dropped by name even when the test failed part way through.
				_db.Run(_db.Editor.GetJobs().GetJobDropScript(job, JobReferenceMode.Name));
				_db.Run("DROP TABLE dbo.JobRuns");
			}
		}

		/// <summary> The query tab just opened, its text's placeholders filled in as the user does, then run. </summary>
		private QueryUC RunOpenedQuery(params (string Placeholder, string Value)[] values)
		{
			var queryUC = (QueryUC)FormTest.Field<TabControl>(_form, "tcTabs").SelectedTab.Controls[0];
			WaitConnected(queryUC);
			// Each placeholder in the opened script is replaced with its value before the script
			// is run.
			queryUC.QueryBox.Text = values.Aggregate(queryUC.QueryBox.Text, (text, v) => text.Replace(v.Placeholder, v.Value));
			queryUC.ProcessCommand(Command.Query.Execute);
			return queryUC;
		}

		[Fact]
		public void Database_is_created_from_its_form_and_backed_up_and_restored_as_another_with_the_same_tables()
		{
			// The names carry the fixture database's name so that they are its own. The backup
			// file gets a new GUID name in the temp folder.
			var created = "new_" + _db.Database.Name;
			var copy = "copy_" + _db.Database.Name;
			var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bak");
			try
			{
				var database = OpenDatabase();
				var databases = database.Parent;
				WhenObjectFormShown<Database>(d => d.Name = created);
				ClickFor(databases, "miDatabasesNew");
				// The new database appears under Databases and on the server.
				Assert.Contains(created, Texts(databases));
				Assert.Contains(_db.Editor.GetDatabases(_db.Server), d => d.Name == created);

				ClickFor(database, "miDatabaseBackup");
				// The Backup script's file placeholder is replaced with the temp path.
				var queryUC = RunOpenedQuery(("<Backup_File, nvarchar(260), Backup_File>", file));
				string Messages() => GoodSqlProgramTests.Messages(queryUC);
				FormTest.WaitFor(() => Messages().Contains("BACKUP DATABASE successfully processed"));
				ClickFor(databases, "miDatabasesRestore");
				// The Restore script takes the new database's name and the same file.
				queryUC = RunOpenedQuery(("<Database_Name, sysname, Database_Name>", copy), ("<Backup_File, nvarchar(260), Backup_File>", file));
				FormTest.WaitFor(() => Messages().Contains("RESTORE DATABASE successfully processed"));

				// The create script of each shop table is read from both databases and must be the
				// same in the copy.
				string Script(Database db, Table table) => _db.Editor.GetTableCreateScript(_db.Editor.GetTable(_db.Server, db, table), new TableCreateOptions());
				foreach (var table in _db.Editor.GetTables(_db.Server, _db.Database).Where(t => t.Schema.Name == "shop"))
					Assert.Equal(Script(_db.Database, table), Script(new Database(copy), table));

				// renamed and deleted from its node, on the server rather than inside the database
				var errors = Errors();
				var node = databases.Nodes.Cast<TreeNode>().Single(n => n.Text == created);
				// Renaming the database's node renames it on the server.
				FormTest.Raise(Tree, "OnAfterLabelEdit", new NodeLabelEditEventArgs(node, created + "_2"));
				Assert.Contains(_db.Editor.GetDatabases(_db.Server), d => d.Name == created + "_2");
				Answer(DialogResult.Yes);
				Tree.SelectedNode = node;
				// Delete is confirmed by the answer registered above, and the node leaves the tree
				// once the database is gone.
				ClickFor(node, "miDatabaseDelete");
				FormTest.WaitFor(() => node.TreeView == null);
				Assert.DoesNotContain(_db.Editor.GetDatabases(_db.Server), d => d.Name.StartsWith(created));
				Assert.Empty(errors);
			}
			finally
			{
				_form?.Close();
				System.Data.SqlClient.SqlConnection.ClearAllPools();
				foreach (var database in new[] { created, created + "_2", copy })
					_db.Editor.ExecuteReader(_db.Server, null, $"IF DB_ID('{database}') IS NOT NULL DROP DATABASE {database}");
				File.Delete(file);
			}
		}

		[Fact]
		public void Login_is_created_with_a_password_from_its_form_and_its_properties_change_its_default_database()
		{
			var login = "login_new_" + _db.Database.Name;
			try
			{
				OpenDatabase();
				var users = Expand(Expand(Tree.Nodes[0], "Security"), "Users");
				// The login is made with a password and master as its default database.
				WhenObjectFormShown<User>(u => (u.Name, u.AuthType, u.Password, u.DefaultDatabase) = (login, DatabaseAuthType.DBLogin, "Pw-1", new Database("master")));
				ClickFor(users, "miUsersNew");
				var node = users.Nodes.Cast<TreeNode>().Single(n => n.Text == login);
				// A connection as the new login runs a query, which fails if the login cannot sign
				// in.
				_db.Editor.ExecuteReader(new ConnectionString(_db.Server) { Username = login, Password = "Pw-1" }, null, "SELECT 1"); // it logs in

				WhenObjectFormShown<User>(u => u.DefaultDatabase = new Database(_db.Database.Name));
				ClickFor(node, "miUserProperties");
				// The login's default database is read back from the server.
				Assert.Equal(_db.Database.Name, _db.Editor.GetUser(_db.Server, _db.Editor.GetUsers(_db.Server).Single(u => u.Name == login)).DefaultDatabase.Name);
			}
			finally
			{
				// Pools are cleared so that no pooled session of the new login is still open when
				// it is dropped.
				System.Data.SqlClient.SqlConnection.ClearAllPools();
				_db.Run(_db.Editor.GetUserDropScript(new User { Name = login }));
			}
		}

		[Fact]
		public void Linked_server_is_created_from_its_form_and_scripted()
		{
			var name = "LINKED_" + _db.Database.Name;
			try
			{
				OpenDatabase();
				var linkedServers = Expand(Expand(Tree.Nodes[0], "Server Objects"), "Linked Servers");
				// The linked server's provider and data source are set in its form.
				WhenObjectFormShown<LinkedServer>(l => (l.Name, l.Provider, l.DataSource) = (name, "SQLNCLI", "127.0.0.1,14330"));
				ClickFor(linkedServers, "miLinkedServersNew");
				Assert.Contains(_db.Editor.GetLinkedServers(_db.Server), l => l.Name == name && l.DataSource == "127.0.0.1,14330");

				ScriptFor(linkedServers.Nodes.Cast<TreeNode>().Single(n => n.Text == name), "miQueryTab", "miLinkedServerScript", "miLinkedServerScriptCreate");
				// The create script names the linked server in its @server argument.
				Assert.Contains($"@server = '{name}'", ((QueryUC)FormTest.Field<TabControl>(_form, "tcTabs").SelectedTab.Controls[0]).QueryBox.Text);
			}
			finally
			{
				_db.Run(_db.Editor.GetLinkedServerDropScript(new LinkedServer(name)));
			}
		}

		[Fact]
		public void Schema_comparison_lists_the_differences_its_script_makes_the_right_side_like_the_left_and_it_reopens_from_its_file()
		{
			var left = new Database("left_" + _db.Database.Name);
			var right = new Database("right_" + _db.Database.Name);
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".gsqlsc");
			foreach (var database in new[] { left, right })
				_db.Editor.ExecuteReader(_db.Server, null, "CREATE DATABASE " + database.Name);
			try
			{
				void Run(Database database, string script) => _db.Editor.ExecuteReader(_db.Server, database, script);
				// A has a Note column only on the left, B is only on the left, C only on the
				// right, and V selects different columns, so A, D and V are expected to differ.
				Run(left, "CREATE TABLE A (Id INT NOT NULL, Name NVARCHAR(20) NULL, Note NVARCHAR(50) NULL)");
				foreach (var (database, columns) in new[] { (left, "Id INT NOT NULL, Note INT NULL, Name INT NULL"), (right, "Id INT NOT NULL, Name INT NULL") })
					Run(database, $"CREATE TABLE D ({columns}); CREATE INDEX IX_D_Name ON D (Name)"); // a column before another: D is made again, its new table and index renamed
				Run(left, "CREATE TABLE B (Id INT NOT NULL)");
				Run(left, "CREATE VIEW V AS SELECT Id FROM A");
				Run(right, "CREATE TABLE A (Id INT NOT NULL, Name NVARCHAR(20) NULL)");
				Run(right, "CREATE TABLE C (Id INT NOT NULL)");
				Run(right, "CREATE VIEW V AS SELECT Id, Name FROM A");
				SettingsProvider<Settings>.Settings.Items.Add(new Connection { Name = "stand-in", String = new ConnectionString(_db.Server) { Database = null } });
				Start();
				WhenShown<TELLAVEL.GoodSql.Forms.CompareSchemaForm>(form =>
				{
					FormTest.Field<ConnectionStringUC>(form, "_ucLeft").Value = new ConnectionString(_db.Server) { Database = left.Name };
					FormTest.Field<ConnectionStringUC>(form, "_ucRight").Value = new ConnectionString(_db.Server) { Database = right.Name };
					FormTest.Field<Button>(form, "btnOk").PerformClick();
				});
				Click("miNewSchemaComparison");
				var compare = (CompareSchemaUC)FormTest.Field<TabControl>(_form, "tcTabs").SelectedTab.Controls[0];
				// Each listed pair names its left object, or its right one when the left is
				// missing, sorted by name.
				string[] Listed(string list) => FormTest.Field<CompareSchemaObjectsUC>(compare, list).AllObjects.Select(o => ((ObjectBase)(o.Left ?? o.Right)).Name).OrderBy(n => n).ToArray();
				// The comparison runs on its own thread; it is done when that field is null and B
				// is listed as created.
				FormTest.WaitFor(() => FormTest.Field<System.Threading.Thread>(compare, "_compareThread") == null && Listed("ucCreated").Length == 1);

				Assert.Equal(new[] { "B" }, Listed("ucCreated"));
				Assert.Equal(new[] { "C" }, Listed("ucDeleted"));
				Assert.Equal(new[] { "A", "D", "V" }, Listed("ucDifferent"));

				foreach (var list in new[] { "ucCreated", "ucDeleted", "ucDifferent" })
					foreach (ListViewItem item in FormTest.Field<ListView>(FormTest.Field<CompareSchemaObjectsUC>(compare, list), "lv").Items)
						item.Checked = true;
				// Generate script > New query tab: the script's tab is on the right side's database, where F5 runs it
				var scriptTo = (ScriptToCM)typeof(UserControlBase).GetProperty("ScriptToCM", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(compare);
				FormTest.Field<ToolStripMenuItem>(scriptTo, "miQueryTab").PerformClick();
				// No placeholders are filled: the script tab is run as F5 would run it.
				var query = RunOpenedQuery();
				Assert.Equal(right.Name, query.ContextDatabase.Name);
				FormTest.WaitFor(() => !FormTest.Field<bool>(query, "_executing") && Messages(query).Length > 0);
				// The script is run on the right database and must report no error.
				Assert.DoesNotContain("Error", Messages(query));
				FormTest.Field<TabControl>(_form, "tcTabs").SelectedTab = (TabPage)compare.Parent;
				FormTest.Field<ToolStripButton>(compare, "btnReCompare").PerformClick();
				// Comparing again after the script leaves nothing created or different, and
				// nothing deleted either, since C has been dropped.
				FormTest.WaitFor(() => FormTest.Field<System.Threading.Thread>(compare, "_compareThread") == null && Listed("ucCreated").Length == 0 && Listed("ucDifferent").Length == 0);
				Assert.Empty(Listed("ucDeleted"));

				// saved as a file, closed and opened again: the same sides, compared again
				typeof(FileSavingManager<CompareSchemaUCState>).GetProperty("FilePath").SetValue(FormTest.Field<FileSavingManager<CompareSchemaUCState>>(compare, "_fileSavingManager"), path); // as the save dialog sets it
				Assert.True(compare.ProcessCommand_Save());
				compare.ProcessCommand_Close();
				WhenShown<TELLAVEL.GoodSql.Forms.CompareSchemaForm>(form =>
				{
					// The reopened file is expected to fill the comparison form with the saved
					// right side; OK is pressed.
					Assert.Equal(right.Name, FormTest.Field<ConnectionStringUC>(form, "_ucRight").Value.Database);
					FormTest.Field<Button>(form, "btnOk").PerformClick();
				});
				FormTest.Field<ToolStripMenuItem>(_form, "miFileRecentFiles").DropDownItems.Cast<ToolStripItem>().First(i => i.Text == path).PerformClick();
				compare = (CompareSchemaUC)FormTest.Field<TabControl>(_form, "tcTabs").SelectedTab.Controls[0];
				FormTest.WaitFor(() => FormTest.Field<System.Threading.Thread>(compare, "_compareThread") == null && Listed("ucIdentical").Length > 0);
				// Every object is now identical. Names of one letter keep only the tables and the
				// view made here.
				Assert.Equal(new[] { "A", "B", "D", "V" }, Listed("ucIdentical").Where(n => n.Length == 1));
			}
			finally
			{
				File.Delete(path);
				_form?.Close();
				// Pools are cleared so that no pooled session is left in the two databases when
				// they are dropped.
				System.Data.SqlClient.SqlConnection.ClearAllPools();
				foreach (var database in new[] { left, right })
					_db.Editor.ExecuteReader(_db.Server, null, "DROP DATABASE " + database.Name);
			}
		}
	}
}
