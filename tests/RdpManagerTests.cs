/*
 * Drives the remote desktop manager's main form end to end, reaching private controls and handlers
 * through the FormTest reflection helpers. The constructor builds one settings tree: a folder with
 * two connections, default credentials and two action definitions. Most facts pass this tree to
 * Start, which saves it to the config file and opens the form, so the form loads it as it would at
 * program start. Dispose removes the settings file and the action output, so the facts stay
 * independent. Assertions read the connection control in the split container's second panel, whose
 * SessionText, Connected count and received keys record what each session got.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using MisaZo.Win.Settings;
using TELLAVEL.RDPManager;
using TELLAVEL.RDPManager.Controls;
using TELLAVEL.RDPManager.Settings;
using Xunit;

namespace Tests
{
	public class RdpManagerTests : IDisposable
	{
		/// <summary>
		/// A unique temporary file that the Note server action writes to.
		/// </summary>
		private readonly string _actionOutput = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
		private readonly UserSettings _settings = new UserSettings();
		private readonly TreeFolder _folder;
		private readonly Connection _web, _db;
		private MainForm _form;

		public RdpManagerTests()
		{
			_folder = new TreeFolder { Name = "Lab" };
			_folder.LoginCredentials.Add(new NetworkCredential("admin", "Pa1!", "LAB"));
			_web = new Connection { Name = "web1", Server = "10.0.0.5" };
			// db1 has its own credential and a gateway, while web1 has neither and must fall back
			// to the folder's credential.
			_db = new Connection { Name = "db1", Server = "10.0.0.6", Gateway = "gw.lab", GatewayCredential = new NetworkCredential("gwuser", "gwpass", "GW") };
			_db.LoginCredentials.Add(new NetworkCredential("sa", "x", "DB"));
			_db.Types = new List<Connection.Type> { Connection.Type.SqlServer };
			_folder.Items.Add(_web);
			_folder.Items.Add(_db);
			_settings.Items.Add(_folder);
			_settings.DefaultCredentials = new NetworkCredential("guest", "g", "WORK");
			// This action exists only for the Windows type; the shell writes the {Server}
			// placeholder's value into the output file.
			_settings.ActionDefinitions.Add(new ActionDefinition { Name = "Note server", ConnectionType = Connection.Type.Windows, CommandLine = "sh", Arguments = { "-c", "echo {Server} > " + _actionOutput } });
			// A SqlServer-type action, which must stay hidden for web1.
			_settings.ActionDefinitions.Add(new ActionDefinition { Name = "Query", ConnectionType = Connection.Type.SqlServer, CommandLine = "true" });
		}

		public void Dispose()
		{
			if (_form != null && !_form.IsDisposed)
			{
				_form.Dispose();
			}
			// All facts share the settings file path, so the file is deleted after each one.
			File.Delete(SettingsProvider.GetFilePath(typeof(UserSettings)));
			File.Delete(_actionOutput);
		}

		/// <summary> Writes the settings file and opens the main form, as a start of the program does. </summary>
		private MainForm Start(UserSettings settings = null)
		{
			// Without settings, the form loads whatever file an earlier Start saved; the restart
			// fact relies on this.
			if (settings != null)
			{
				// Load is called first so the assignment and Save use config-file storage, which
				// is where the new form reads from.
				SettingsProvider.Load(SettingsStorageMode.ConfigFile);
				SettingsProvider<UserSettings>.Settings = settings;
				SettingsProvider.Save(SettingsStorageMode.ConfigFile);
			}
			_form = new MainForm();
			_form.Show();
			// Runs pending window messages, such as load and layout, before any assertion.
			Application.DoEvents();
			return _form;
		}

		private TreeView Tree => FormTest.Field<TreeView>(_form, "tv");
		private TreeNode Node(string name) => Tree.Nodes.Cast<TreeNode>().SelectRecursive(n => n.Nodes.Cast<TreeNode>()).Single(n => n.Text.StartsWith(name));
		private RdpControl Shown => FormTest.Field<SplitContainer>(_form, "sc").Panel2.Controls.OfType<RdpControl>().SingleOrDefault();

		/// <summary>
		/// Raises the protected handler directly with a click count of 2, the way a real
		/// double-click would.
		/// </summary>
		private void DoubleClick(TreeNode node) => FormTest.Raise(Tree, "OnNodeMouseDoubleClick", new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 2, 0, 0));
		private void RightClick(TreeNode node) => FormTest.Raise(Tree, "OnNodeMouseClick", new TreeNodeMouseClickEventArgs(node, MouseButtons.Right, 1, 0, 0));
		private void Click(string menuItem) => FormTest.Field<ToolStripMenuItem>(_form, menuItem).PerformClick();

		[Fact]
		public void Tree_shows_the_folders_and_connections_of_the_settings()
		{
			Start(_settings);

			var lab = Tree.Nodes.Cast<TreeNode>().Single();
			Assert.Equal("Lab", lab.Text);
			Assert.Equal(new[] { "web1 (10.0.0.5)", "db1 (10.0.0.6)" }, lab.Nodes.Cast<TreeNode>().Select(n => n.Text));
		}

		[Fact]
		public void Double_click_connects_with_the_folder_credential_and_the_window_size()
		{
			Start(_settings);

			DoubleClick(Node("web1"));

			var rdp = Shown;
			Assert.NotNull(rdp);
			Assert.Equal(1, rdp.Connected);
			var size = FormTest.Field<SplitContainer>(_form, "sc").ClientSize;
			// The desktop size must equal the split container's client size. The credential is
			// LAB\admin because web1 has none of its own and takes the folder's.
			Assert.Equal($"10.0.0.5 as LAB\\admin {size.Width}x{size.Height}", rdp.SessionText);
			Assert.True(rdp.HasPassword);
			Assert.Equal("TELLAVEL RDP Manager - web1 (10.0.0.5)", _form.Text);
			// A connected node is drawn in bold.
			Assert.True(Node("web1").NodeFont.Bold);
		}

		[Fact]
		public void Credential_comes_from_the_connection_then_the_folders_then_the_defaults()
		{
			var loose = new Connection { Name = "loose", Server = "10.0.0.9" };
			_settings.Items.Add(loose);
			Start(_settings);

			// db1 uses its own credential, while loose, which sits outside any folder, falls back
			// to the default credentials.
			DoubleClick(Node("db1"));
			Assert.StartsWith("10.0.0.6 as DB\\sa", Shown.SessionText);
			DoubleClick(Node("loose"));
			Assert.StartsWith("10.0.0.9 as WORK\\guest", Shown.SessionText);
		}

		[Fact]
		public void Gateway_and_admin_connections_pass_their_settings()
		{
			Start(_settings);
			Tree.SelectedNode = Node("db1");

			Click("miConnectionConnectAdmin");

			Assert.EndsWith(" admin via gw.lab as GW\\gwuser", Shown.SessionText);

			// the disconnected control is reused, without the gateway of its last session
			FormTest.Field<Button>(_form, "btnDisconnect").PerformClick();
			DoubleClick(Node("web1"));
			Assert.DoesNotContain(" via ", Shown.SessionText);
		}

		[Fact]
		public void Context_menu_offers_the_credentials_to_connect_as_and_the_actions_of_the_connection_type()
		{
			Start(_settings);

			RightClick(Node("web1"));

			var connectAs = FormTest.Field<ToolStripMenuItem>(_form, "miConnectAs");
			// The Connect as menu lists the folder credential first, then the defaults.
			Assert.Equal(new[] { "LAB\\admin", "WORK\\guest" }, connectAs.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
			var menu = FormTest.Field<ContextMenuStrip>(_form, "cmConnection");
			// web1 has no types set, yet the Windows action must be available and the SqlServer
			// action must not.
			Assert.True(menu.Items.Cast<ToolStripItem>().Single(i => i.Text == "Note server").Available);
			Assert.False(menu.Items.Cast<ToolStripItem>().Single(i => i.Text == "Query").Available);

			connectAs.DropDownItems[1].PerformClick();
			Assert.StartsWith("10.0.0.5 as WORK\\guest", Shown.SessionText);
		}

		[Fact]
		public void Action_runs_its_command_line_with_the_connection_placeholders()
		{
			Start(_settings);
			RightClick(Node("web1"));

			FormTest.Field<ContextMenuStrip>(_form, "cmConnection").Items.Cast<ToolStripItem>().Single(i => i.Text == "Note server").PerformClick();

			var end = DateTime.UtcNow.AddSeconds(10);
			// The action runs as a separate process, so the test polls for up to ten seconds for
			// the file, then waits briefly for the write to complete.
			while (!File.Exists(_actionOutput) && DateTime.UtcNow < end)
				Thread.Sleep(20);
			Thread.Sleep(100);
			Assert.Equal("10.0.0.5", File.ReadAllText(_actionOutput).Trim());
		}

		[Fact]
		public void Send_menu_delivers_the_password_and_key_combinations_as_scan_codes()
		{
			Start(_settings);
			DoubleClick(Node("web1"));

			Click("miSendPassword");
			// The expected codes are compared exactly, each press and release in order.
			Assert.Equal(new[] { "0x2A down", "0x19 down", "0x19 up", "0x2A up", "0x1E down", "0x1E up", "0x02 down", "0x02 up",
				"0x2A down", "0x02 down", "0x02 up", "0x2A up", "0x1C down", "0x1C up" }, Shown.ReceivedKeys);

			// Connect is called again between sends, and each assertion expects only the codes of
			// the send that follows.
			Shown.Connect();
			Click("miSendCtrlAltDel");
			Assert.Equal(new[] { "0x1D down", "0x38 down", "0x53 down", "0x53 up", "0x38 up", "0x1D up" }, Shown.ReceivedKeys);

			Shown.Connect();
			Click("miSendPrtScn");
			Assert.Equal(new[] { "0x54 down", "0x54 up" }, Shown.ReceivedKeys);
		}

		[Fact]
		public void Disconnect_clears_the_panel_the_title_and_the_node()
		{
			Start(_settings);
			DoubleClick(Node("web1"));
			// Connecting collapses the tree panel.
			Assert.True(FormTest.Field<SplitContainer>(_form, "sc").Panel1Collapsed);

			FormTest.Field<Button>(_form, "btnToggle").PerformClick();
			FormTest.Field<Button>(_form, "btnDisconnect").PerformClick();

			Assert.Null(Shown);
			Assert.Equal("TELLAVEL RDP Manager", _form.Text);
			Assert.False(Node("web1").NodeFont.Bold);
		}

		[Fact]
		public void Resizing_the_window_reconnects_with_the_new_desktop_size()
		{
			Start(_settings);
			DoubleClick(Node("web1"));
			var rdp = Shown;

			// Growing the form must give the session the new client size as its desktop, while
			// Connected stays 1.
			_form.Size = new Size(_form.Width + 100, _form.Height + 60);

			var size = FormTest.Field<SplitContainer>(_form, "sc").ClientSize;
			Assert.Equal((size.Width, size.Height), (rdp.DesktopWidth, rdp.DesktopHeight));
			Assert.Equal(1, rdp.Connected);
		}

		[Fact]
		public void Restart_brings_back_the_tree_and_the_window()
		{
			Start(_settings);
			_form.Location = new Point(30, 40);
			_form.Size = new Size(900, 600);
			// Closing must persist the location, size and tree, so that a Start without settings
			// brings them back.
			_form.Close();

			Start();

			Assert.Equal(new Point(30, 40), _form.Location);
			Assert.Equal(new Size(900, 600), _form.Size);
			Assert.Equal("Lab", Tree.Nodes[0].Text);
		}

		[Fact]
		public void Closing_with_an_open_session_asks_first()
		{
			Start(_settings);
			DoubleClick(Node("web1"));
			string question = null;
			// The exit question blocks inside Close, so a WinForms timer on the same message loop
			// finds the other open form, records its title and answers No.
			var timer = new System.Windows.Forms.Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != _form);
				if (box == null) return;
				timer.Stop();
				question = box.Text;
				box.DialogResult = DialogResult.No;
			};
			timer.Start();

			_form.Close();

			Assert.Equal("TELLAVEL RDP Manager exit", question);
			// Answering No keeps the form open.
			Assert.True(_form.Visible);
		}
	}
}
