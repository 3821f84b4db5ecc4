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
using MisaZo.Win.Settings;
using TELLAVEL.GoodSql;
using Xunit;

namespace Tests
{
	/// <summary> GoodSql's main window as the program opens it, against the SQL Server stand-in: connections, folders, options, restart. </summary>
	public class GoodSqlProgramTests : IDisposable
	{
		private static readonly string Password = Environment.GetEnvironmentVariable("GOODSQL_SA_PASSWORD") ?? "GoodSql.Stand-in1";
		private MainForm _form;

		public GoodSqlProgramTests()
		{
			SqlServerHelper.BrowserAddresses = new[] { "127.0.0.1" };
			SettingsProvider.Load(SettingsStorageMode.AppDataFolder);
			File.Delete(SettingsProvider.GetFilePath(typeof(Settings)));
			SettingsProvider.Load(SettingsStorageMode.AppDataFolder);
		}

		public void Dispose()
		{
			if (_form != null && !_form.IsDisposed)
				_form.Dispose();
			File.Delete(SettingsProvider.GetFilePath(typeof(Settings)));
		}

		private MainForm Start()
		{
			// as under Application.Run, the window's awaits come back on its thread
			System.Threading.SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
			_form = new MainForm();
			_form.Show();
			Application.DoEvents();
			return _form;
		}

		private TreeView Tree => FormTest.Field<TreeView>(_form, "tvConnections");
		private TreeNode Node(string text) => Tree.Nodes.Cast<TreeNode>().SelectRecursive(n => n.Nodes.Cast<TreeNode>()).First(n => n.Text.StartsWith(text));
		private void Click(string menuItem) => FormTest.Field<ToolStripMenuItem>(_form, menuItem).PerformClick();
		private object Call(string method, params object[] args) => _form.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_form, args);

		/// <summary> Clicks a node's context menu item, as the menu shown for the node does. </summary>
		private void ClickFor(TreeNode node, string menuItem)
		{
			typeof(MainForm).GetField("_contextMenuNode", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(_form, node);
			Click(menuItem);
		}

		/// <summary> Acts on the next dialog of type T as soon as it is shown. </summary>
		private static void WhenShown<T>(Action<T> act) where T : Form
		{
			var timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				if (Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible) is not T form)
					return;
				timer.Dispose();
				act(form);
			};
			timer.Start();
		}

		/// <summary> Fills the connect dialog as a user does: the server picked from the list, the instance, the SQL login. </summary>
		private static void FillConnectForm(ConnectForm form, string password)
		{
			var uc = FormTest.Field<ConnectionStringUC>(form, "uc");
			var server = FormTest.Field<SqlServerComboBox>(uc, "cmbServer");
			FormTest.Raise(server, "OnDropDown", EventArgs.Empty);
			FormTest.WaitFor(() => server.Items.Contains("127.0.0.1"));
			server.Text = "127.0.0.1";
			FormTest.Field<SqlInstanceComboBox>(uc, "cmbInstance").Text = "STANDIN";
			FormTest.Field<TextBox>(uc, "txtUsername").Text = "sa";
			FormTest.Field<PasswordUC>(uc, "ucPassword").Value = password;
			uc.ValidateChildren();
		}

		/// <summary> Answers the next message box. </summary>
		private static void Answer(DialogResult result, Action<Form> check = null)
		{
			var timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				if (Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == "MessageBoxForm") is not Form box)
					return;
				timer.Dispose();
				check?.Invoke(box);
				box.DialogResult = result;
			};
			timer.Start();
		}

		private void NewConnection(Action<ConnectForm> fill, Action create)
		{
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
				types = FormTest.Field<Panel>(form, "pnlType").Controls.Cast<RadioButton>().Select(r => r.Text).ToArray();
				FillConnectForm(form, Password);
				name = FormTest.Field<TextBox>(form, "tbName").Text;
			}, () => Click("miNewConnection"));

			Assert.Equal(new[] { "SqlServer" }, types);
			Assert.Equal("127.0.0.1", name);
			var connection = (Connection)SettingsProvider<Settings>.Settings.Items.Single();
			Assert.Equal((DatabaseAuthType.DBLogin, "STANDIN", "sa"), (connection.String.AuthType, connection.String.Instance, connection.String.Username));
			var node = Node("127.0.0.1 (127.0.0.1)");
			FormTest.WaitFor(() => node.Nodes.Count == 6);
			Assert.Equal(new[] { "Databases", "Security", "Server Objects", "Replication", "Management", "SQL Agent" }, node.Nodes.Cast<TreeNode>().Select(n => n.Text));
			FormTest.WaitFor(() => node.Nodes[0].Nodes.Cast<TreeNode>().Any(n => n.Text == "System"));
		}

		[Fact]
		public void Folders_hold_connections_that_are_renamed_moved_edited_and_deleted()
		{
			Start();
			Click("miTreeViewNewFolder");
			var folder = Node("New folder");
			FormTest.Raise(Tree, "OnAfterLabelEdit", new NodeLabelEditEventArgs(folder, "Lab"));
			NewConnection(form => FillConnectForm(form, Password), () => ClickFor(folder, "miFolderNewConnection"));
			NewConnection(form => FillConnectForm(form, Password), () => Click("miNewConnection"));
			var settings = SettingsProvider<Settings>.Settings;
			var lab = (TreeFolder)settings.Items[0];
			Assert.Equal(("Lab", 1), (lab.Name, lab.Items.Count));

			// F2 and the menu start a rename; the new name goes to the settings
			var top = Tree.Nodes[1];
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
			top.EndEdit(true);

			// dragged into the folder
			var info = Activator.CreateInstance(typeof(MainForm).GetNestedType("DraggedNodeInfo", BindingFlags.NonPublic));
			info.GetType().GetField("Item").SetValue(info, settings.Items[1]);
			info.GetType().GetField("IndexPath").SetValue(info, new[] { 1 });
			var at = Tree.GetLocationRelativeTo(null) + new System.Drawing.Size(folder.Bounds.Location) + new System.Drawing.Size(2, 2);
			Call("tvConnections_DragDrop", Tree, new DragEventArgs(new DataObject(info.GetType().FullName, info), 0, at.X, at.Y, DragDropEffects.Move, DragDropEffects.Move));
			Assert.Equal((1, 2), (settings.Items.Count, lab.Items.Count));
			Assert.Equal(2, folder.Nodes.Cast<TreeNode>().Count(n => n.Text.EndsWith("(127.0.0.1)")));

			// edited through the connect dialog
			var moved = folder.Nodes.Cast<TreeNode>().Single(n => n.Text.StartsWith("prod"));
			NewConnection(form => FormTest.Field<TextBox>(form, "tbName").Text = "production", () => ClickFor(moved, "miConnectionProperties"));
			Assert.Equal("production (127.0.0.1)", moved.Text);

			// deleted after a question
			string question = null;
			Answer(DialogResult.Yes, box => question = box.Text);
			Tree.SelectedNode = moved;
			Tree.Focus();
			ClickFor(moved, "miConnectionDelete");
			FormTest.WaitFor(() => lab.Items.Count == 1);
			Assert.Equal("Delete", question);
			Assert.Single(folder.Nodes);
		}

		[Fact]
		public void Options_edit_the_settings_and_save_them()
		{
			Start();
			WhenShown<SingleObjectForm>(form =>
			{
				((Settings)form.CurrentObject).TextCompareFilePath = "/usr/bin/diff";
				FormTest.Field<Button>(form, "btnOk").PerformClick();
			});
			Click("miOptions");

			Assert.Equal("/usr/bin/diff", SettingsProvider<Settings>.Settings.TextCompareFilePath);
			Assert.Contains("/usr/bin/diff", File.ReadAllText(SettingsProvider.GetFilePath(typeof(Settings))));
		}

		[Fact]
		public void Restart_brings_back_the_tree_the_window_and_the_keyboard()
		{
			var settings = SettingsProvider<Settings>.Settings;
			var folder = new TreeFolder { Name = "Lab" };
			folder.Items.Add(new Connection { Name = "stand-in", String = new ConnectionString { Server = "127.0.0.1", Instance = "STANDIN", AuthType = DatabaseAuthType.DBLogin, Username = "sa", Password = Password } });
			settings.Items.Add(folder);
			Start();
			_form.Location = new System.Drawing.Point(30, 40);
			_form.Size = new System.Drawing.Size(900, 600);
			_form.Close();
			SettingsProvider.Load(SettingsStorageMode.AppDataFolder);

			Start();

			Assert.Equal((new System.Drawing.Point(30, 40), new System.Drawing.Size(900, 600)), (_form.Location, _form.Size));
			Assert.Equal("Lab", Tree.Nodes[0].Text);
			Assert.Equal("stand-in (127.0.0.1)", Tree.Nodes[0].Nodes[0].Text);
			Assert.Contains(SettingsProvider<Settings>.Settings.Keyboard2[Keyboard.Category.Objects], c => Equals(c.Command, Command.Objects.Rename) && c.Keys.SequenceEqual(new[] { Keys.F2 }));
		}

		[Fact]
		public void Wrong_password_shows_the_login_error_when_the_connection_is_expanded()
		{
			SettingsProvider<Settings>.Settings.Items.Add(new Connection { Name = "bad", String = new ConnectionString { Server = "127.0.0.1", Instance = "STANDIN", AuthType = DatabaseAuthType.DBLogin, Username = "sa", Password = "wrong" } });
			var errors = new System.Collections.Generic.List<string>();
			using var timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				if (Application.OpenForms.OfType<ExceptionForm>().FirstOrDefault(f => f.Visible) is ExceptionForm form)
				{
					errors.Add(form.Message);
					form.DialogResult = DialogResult.OK;
				}
			};
			timer.Start();
			Start();

			Node("bad").Expand();

			FormTest.WaitFor(() => errors.Count != 0);
			Assert.All(errors, error => Assert.Contains("Login failed for user 'sa'", error));
		}
	}
}
