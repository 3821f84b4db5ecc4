/*
 * Hosts remote desktop sessions for the connections and folders in the user settings, which are
 * shown in a tree where each node's Tag is the settings object itself. Connecting from the tree or
 * its context menu either brings back the session already open for that Connection or sets up a
 * control from a pool, registers it in _rdpsByConnection and shows it in the right panel, where at
 * most one control is shown at a time. A disconnect removes the session and returns the control to
 * the pool for the next connect. Settings must be loaded before the tree and menu are bound. They
 * are saved again after a settings edit and when the form closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using AxMSTSCLib;
using MSTSCLib;
using TELLAVEL.RDPManager.Controls;
using TELLAVEL.RDPManager.Settings;
using MisaZo;
using MisaZo.Helpers;
using MisaZo.Types;
using MisaZo.Win.Forms.Controls;
using MisaZo.Win.Forms.Forms;
using MisaZo.Win.Helpers;
using MisaZo.Win.Settings;
using static System.Windows.Forms.AxHost;
using NetworkCredential = System.Net.NetworkCredential;
using TreeFolder = TELLAVEL.RDPManager.Settings.TreeFolder;

namespace TELLAVEL.RDPManager
{
    public partial class MainForm : FormBase
    {
        /// <summary>
        /// Open sessions keyed by their Connection object. Membership here is what
        /// UpdateNodeDisplay shows as an active node, and what the exit prompt counts.
        /// </summary>
        readonly Dictionary<Connection, ConnState> _rdpsByConnection = new Dictionary<Connection, ConnState>();

        /// <summary>
        /// Links a session's control, tree node, connection and credential. Connect stores it in
        /// the control's Tag, so handlers that receive only the control can reach its connection.
        /// </summary>
        private class ConnState
        {
            public RdpControl RdpControl;
            public TreeNode TreeNode;
            public Connection Connection;
            /// <summary>
            /// Set only when Connect resolved a credential. The Password send item does nothing
            /// while this is null.
            /// </summary>
            internal NetworkCredential Credential;
        }

        /// <summary>
        /// Controls released by r_OnDisconnected. Connect takes one from here before creating a new
        /// one through InitRdpControl.
        /// </summary>
        readonly Stack<RdpControl> _unusedRdps = new Stack<RdpControl>();

        public MainForm()
        {
            InitializeComponent();
        }

        SingleObjectForm _settingsForm;

        private SingleObjectForm SettingsForm => this.GetInitialized(ref _settingsForm);

        Connection _contextMenuConnection;

        /// <summary>
        /// Reads and replaces the settings object held by SettingsProvider. A set replaces it for
        /// every reader, not just this form.
        /// </summary>
        private UserSettings UserSettings
        {
            get { return SettingsProvider<UserSettings>.Settings; }
            set { SettingsProvider<UserSettings>.Settings = value; }
        }

        /// <summary>
        /// Assumes that Panel2's only child, if any, is an RdpControl. Display and r_OnDisconnected
        /// keep this true.
        /// </summary>
        private RdpControl CurrentRdpControl
        {
            get
            {
                if (sc.Panel2.Controls.Count > 0) return (RdpControl)sc.Panel2.Controls[0];
                else return null;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Must run before the binds below, since both read UserSettings.Items and
            // ActionDefinitions.
            SettingsProvider.Load(SettingsStorageMode.ConfigFile);
            BindTreeView();
            BindActionDefinitions();
            this.LoadSettings(UserSettings.MainForm);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
        }

        /// <summary>
        /// Rebuilds the connection menu: the three fixed items, then one separator per connection
        /// type tagged with that type, each followed by items tagged with their ActionDefinition.
        /// For example, definitions of types A, B, A give: separator A, two items, separator B, one
        /// item. ShowItemContextMenu uses these tags to hide what does not apply.
        /// </summary>
        private void BindActionDefinitions()
        {
            cmConnection.Items.Clear();
            cmConnection.Items.Add(miConnectionConnect);
            cmConnection.Items.Add(miConnectionConnectAdmin);
            cmConnection.Items.Add(miConnectAs);
            foreach (IGrouping<Connection.Type, ActionDefinition> ads in UserSettings.ActionDefinitions.GroupBy(d => d.ConnectionType))
            {
                cmConnection.Items.Add(new ToolStripSeparator() { Tag = ads.Key });
                foreach (ActionDefinition ad in ads)
                {
                    ToolStripMenuItem mi = new ToolStripMenuItem() { Text = ad.Name, Tag = ad };
                    mi.Click += miAction_Click;
                    cmConnection.Items.Add(mi);
                }
            }
        }

        private void BindTreeView()
        {
            BindTreeView_Recursive(UserSettings.Items, tv.Nodes);
        }

        /// <summary>
        /// Clears the target collection first, so rebinding after a settings edit does not
        /// duplicate nodes.
        /// </summary>
        private void BindTreeView_Recursive(IEnumerable<TreeItemBase> items, TreeNodeCollection nodes)
        {
            nodes.Clear();
            foreach (TreeItemBase item in items)
            {
                TreeNode tn = new TreeNode() { Tag = item };
                // The node is added before UpdateNodeDisplay runs, because that method reads the
                // node's TreeView font.
                nodes.Add(tn);

                if (item is Connection connection)
                {
                    tn.Text = connection.Name + " (" + connection.Server + ")";
                    tn.ImageKey = tn.SelectedImageKey = "IconConnection.bmp";
                    UpdateNodeDisplay(tn);
                }
                else if (item is TreeFolder folder)
                {
                    tn.Text = folder.Name;
                    tn.ImageKey = tn.SelectedImageKey = "IconFolder.bmp";
                    // Folders recurse into their own items, so the tree mirrors the nesting in the
                    // settings.
                    BindTreeView_Recursive(folder.Items, tn.Nodes);
                }
            }
        }

        /// <summary>
        /// Runs once per newly created control; controls taken from the pool already carry these
        /// handlers. Anchoring on all sides keeps the control filling Panel2.
        /// </summary>
        private void InitRdpControl(RdpControl rdp)
        {
            rdp.Location = new Point(0, 0);
            rdp.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            rdp.OnDisconnected += r_OnDisconnected;
            rdp.SizeChanged += r_SizeChanged;
            rdp.Leave += rdp_Leave;
        }

        /// <summary>
        /// Swaps the shown control only when a different one is requested. The new control is sized
        /// to Panel2 and the title is set from its connection. Focus is posted with BeginInvoke so
        /// it runs after the control change is processed.
        /// </summary>
        private void Display(RdpControl rdp)
        {
            RdpControl curRdp = sc.Panel2.SelectRecursive().OfType<RdpControl>().FirstOrDefault();
            if (curRdp != rdp)
            {
                if (curRdp != null)
                {
                    sc.Panel2.Controls.Remove(curRdp);
                }
                sc.Panel2.Controls.Add(rdp);
                rdp.Size = sc.Panel2.ClientSize;
                // Relies on Connect having set the Tag before calling Display.
                ConnState cs = (ConnState)rdp.Tag;
                Text = "TELLAVEL RDP Manager - " + cs.Connection.Name + " (" + cs.Connection.Server + ")";
                BeginInvoke(new Action(() =>
                {
                    rdp.Focus();
                }));
            }
        }

        /// <summary>
        /// Bold on light green for a connection with an open session, regular on white otherwise.
        /// Nodes that are not connections are left unchanged.
        /// </summary>
        private void UpdateNodeDisplay(TreeNode treeNode)
        {
            if (treeNode.Tag is Connection c)
            {
                if (_rdpsByConnection.ContainsKey(c))
                {
                    treeNode.NodeFont = new Font(treeNode.TreeView.Font, FontStyle.Bold);
                    treeNode.BackColor = Color.FromArgb(200, 255, 200);
                }
                else
                {
                    treeNode.NodeFont = new Font(treeNode.TreeView.Font, FontStyle.Regular);
                    treeNode.BackColor = Color.FromArgb(255, 255, 255);
                }
            }
        }

        private void TogglePanel()
        {
            sc.Panel1Collapsed = !sc.Panel1Collapsed;
            UpdateToggleButtonDisplay();
        }

        private void UpdateToggleButtonDisplay()
        {
            if (sc.Panel1Collapsed)
            {
                // Flips every arrow in the multi-line button text, so it shows ">" while the tree
                // panel is collapsed and "<" while it is visible.
                btnToggle.Text = btnToggle.Text.Replace("<", ">");
            }
            else
            {
                btnToggle.Text = btnToggle.Text.Replace(">", "<");
            }
        }

        /// <summary>
        /// Focuses the shown session and pumps messages so focus has taken effect before the keys
        /// go out. It needs a session to be shown, which btnSend2_Click checks before it opens the
        /// menu.
        /// </summary>
        private void SendKeys(Action<RdpControl> action)
        {
            RdpControl rdp = CurrentRdpControl;
            rdp.Focus();
            Application.DoEvents();
            action(rdp);
        }

        private enum SizeMode { Panel, Window, Screen }

        /// <summary>
        /// For an already open session it only brings that session to the front. Otherwise the
        /// session is registered and displayed before it is configured, so Display can read the
        /// Tag. After connecting, the node and the toggle button are refreshed.
        /// </summary>
        private void Connect(TreeNode node, Connection connection, NetworkCredential credential, bool admin)
        {
            if (_rdpsByConnection.TryGetValue(connection, out ConnState cs))
            {
                Display(cs.RdpControl);
                cs.RdpControl.Focus();
            }
            else
            {
                RdpControl rdp = _unusedRdps.PopOrCreate(InitRdpControl);
                cs = new ConnState() { TreeNode = node, Connection = connection, RdpControl = rdp };
                rdp.Tag = cs;
                _rdpsByConnection[connection] = cs;
                Display(rdp);

                // The size is the whole split container, not just Panel2. SmartSizing then scales
                // the remote desktop to the control. For example, a 1262x857 container gives a
                // 1262x857 desktop.
                Size size = Connect_GetSize(SizeMode.Window);

                rdp.DesktopWidth = size.Width;
                rdp.DesktopHeight = size.Height;
                rdp.Server = connection.Server;
                rdp.AdvancedSettings8.EnableCredSspSupport = true;
                rdp.AdvancedSettings8.SmartSizing = true;
                if (!String.IsNullOrEmpty(connection.Gateway))
                {
                    Connect_Gateway(connection, rdp);
                }
                else rdp.TransportSettings3.GatewayUsageMethod = 0; // a reused control may hold the gateway of its last session
                // if host credential is null try to find it walking up the tree.
                if (credential == null)
                {
                    // Takes the first non-null credential in this order: the connection's own,
                    // then each ancestor folder from the nearest upward (Skip(1) drops the node
                    // itself), then the default. For example, a connection with no credentials
                    // inside a folder that has one uses the folder's.
                    credential = connection.LoginCredentials.Concat(node.SelectUpTree(n => n.Parent).Skip(1).SelectMany(n => n.Tag.CastTo<TreeFolder>().LoginCredentials)).Concat(new NetworkCredential[] { UserSettings.DefaultCredentials }).FirstOrDefault(nc => nc != null);
                }
                if (credential != null)
                {
                    cs.Credential = credential;
                    rdp.Domain = credential.Domain;
                    rdp.UserName = credential.UserName;
                    // The password is set through the non-scriptable interface of the underlying
                    // ActiveX object.
                    IMsTscNonScriptable secured = (IMsTscNonScriptable)rdp.GetOcx();
                    secured.ClearTextPassword = credential.Password;
                }
                ((IMsRdpClientAdvancedSettings6)rdp.AdvancedSettings).ConnectToAdministerServer = admin;
                rdp.Connect();
                UpdateNodeDisplay(node);
                UpdateToggleButtonDisplay();
            }
        }

        /// <summary>
        /// Panel gives Panel2's client area, Window gives the split container's, and Screen gives
        /// the primary screen's bounds.
        /// </summary>
        private Size Connect_GetSize(SizeMode sizeMode)
        {
            Size result;
            switch (sizeMode)
            {
                case SizeMode.Panel: result = sc.Panel2.ClientSize; break;
                case SizeMode.Window: result = sc.ClientSize; break;
                case SizeMode.Screen: result = Screen.PrimaryScreen.Bounds.Size; break;
                default: throw new ArgumentOutOfRangeException(nameof(sizeMode));
            }
            return result;
        }

        /// <summary>
        /// Reads GatewayCredential unconditionally, so a connection with a gateway needs a gateway
        /// credential.
        /// </summary>
        private void Connect_Gateway(Connection connection, RdpControl rdp)
        {
            rdp.TransportSettings3.GatewayHostname = connection.Gateway;
            rdp.TransportSettings3.GatewayUsageMethod = 1;
            rdp.TransportSettings3.GatewayCredsSource = 0;
            rdp.TransportSettings3.GatewayProfileUsageMethod = 1;
            rdp.TransportSettings3.GatewayUsername = connection.GatewayCredential.UserName;
            rdp.TransportSettings3.GatewayPassword = connection.GatewayCredential.Password;
            rdp.TransportSettings3.GatewayDomain = connection.GatewayCredential.Domain;
        }

        /// <summary>
        /// Hides separators and action items whose connection type the connection lacks. The fixed
        /// items carry no such Tag and stay visible. It then rebuilds the connect-as list and
        /// remembers the connection for miAction_Click.
        /// </summary>
        private void ShowItemContextMenu(TreeNode treeNode, Connection connection, Point point)
        {
            // Show / hide connection types.
            foreach (ToolStripItem toolStripItem in cmConnection.Items)
            {
                if (toolStripItem is ToolStripSeparator sep)
                {
                    sep.Visible = connection.Types.Contains((Connection.Type)sep.Tag);
                }
                else if(toolStripItem is ToolStripMenuItem mi)
                {
                    if(mi.Tag is ActionDefinition ad)
                    {
                        mi.Visible = connection.Types.Contains(ad.ConnectionType);
                    }
                }
            }

            miConnectAs.DropDown.Items.Clear();
            // Uses the same lookup chain as Connect, but keeps every non-null credential.
            IEnumerable<NetworkCredential> networkCredentials = connection.LoginCredentials.Concat(treeNode.SelectUpTree(x => x.Parent).Skip(1).Select(n => n.Tag.CastTo<TreeFolder>()).SelectMany(tf => tf.LoginCredentials)).Concat(new NetworkCredential[] { UserSettings.DefaultCredentials }).Where(nc => nc != null);
            var grouped = networkCredentials.GroupBy(nc => nc.Domain + "\\" + nc.UserName);
            // Keeps only the first credential per Domain\UserName, which is the one nearest the
            // node. If both the connection and its folder hold CORP\bob, only the connection's
            // entry appears.
            var distinctCredentials = grouped.Select(g => g.First());
            foreach (NetworkCredential item in distinctCredentials)
            {
                ToolStripMenuItem tsmi = new ToolStripMenuItem(item.Domain + "\\" + item.UserName);
                tsmi.Tag = item;
                tsmi.Click += miConnectAsChild_Click;
                miConnectAs.DropDownItems.Add(tsmi);
            }

            _contextMenuConnection = connection;
            cmConnection.Show(tv, point);
        }

        private void tv_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Node.Tag is Connection connection)
            {
                switch (e.Button)
                {
                    // A left click only switches to a session that is already open; it never
                    // starts one.
                    case MouseButtons.Left:
                        if (_rdpsByConnection.TryGetValue(connection, out ConnState cs))
                        {
                            Display(cs.RdpControl);
                        }
                        break;
                    case MouseButtons.Right:
                        // Selecting the node first matters, because the menu handlers read
                        // tv.SelectedNode rather than the clicked node.
                        tv.SelectedNode = e.Node;
                        ShowItemContextMenu(e.Node, connection, e.Location);
                        break;
                }
            }
        }

        private void tv_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Holding Shift on double-click connects in admin mode.
            bool admin = KeyboardHelper.GetKeyState(Keys.Shift).IsPressed;
            if (e.Node.Tag is Connection connection)
            {
                TogglePanel();
                Connect(e.Node, connection, null, admin);
            }
        }

        private void tv_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Apps:
                    if (tv.SelectedNode != null && tv.SelectedNode.Tag is Connection connection)
                    {
                        // Opens the menu at the bottom-right corner of the selected node's bounds.
                        ShowItemContextMenu(tv.SelectedNode, connection, tv.SelectedNode.Bounds.Location + tv.SelectedNode.Bounds.Size);
                    }
                    break;
                case Keys.Enter:
                    if (tv.SelectedNode != null && tv.SelectedNode.Tag is Connection c)
                    {
                        Connect(tv.SelectedNode, c, null, false);
                    }
                    break;
            }
        }

        /// <summary>
        /// Relies on SelectedNode still being the node the menu was opened for; the right-click and
        /// Apps-key paths both set it.
        /// </summary>
        private void miConnectAsChild_Click(object sender, EventArgs e)
        {
            // Get context menu item node.
            TreeNode node = tv.SelectedNode;
            ToolStripMenuItem tsmi = sender.CastTo<ToolStripMenuItem>();
            NetworkCredential credential = tsmi.Tag.CastTo<NetworkCredential>();
            Connect(node, (Connection)node.Tag, credential, false);
        }

        private void miConnectionConnect_Click(object sender, EventArgs e)
        {
            TreeNode node = tv.SelectedNode;
            Connect(node, (Connection)node.Tag, null, false);
        }

        private void miConnectionConnectAdmin_Click(object sender, EventArgs e)
        {
            TreeNode node = tv.SelectedNode;
            Connect(node, (Connection)node.Tag, null, true);
        }

        private void miAction_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem tsmi = (ToolStripMenuItem)sender;
            var actionDefinition = (ActionDefinition)tsmi.Tag;
            // Runs the command off the UI thread. Placeholders in the command line and arguments
            // are filled from the connection the menu was opened for. Failures are shown back on
            // the UI thread.
            Async.Call(() =>
            {
                try
                {
                    ShellHelper.Run(new FormattedString(actionDefinition.CommandLine, _contextMenuConnection).ToString(), new ProcessStartInfo(), actionDefinition.Arguments.Select(a => new FormattedString(a, _contextMenuConnection).ToString()).ToArray());
                }
                catch (Exception ex)
                {
                    BeginInvoke(new Action(() =>
                    {
                        ExceptionForm.Show(ex, "Error occurred while performing '" + actionDefinition.Name + "' for '" + _contextMenuConnection.Name + "'.");
                    }));
                }
            });
        }

        private void r_SizeChanged(object sender, EventArgs e)
        {
        }

        private void r_OnDisconnected(object sender, IMsTscAxEvents_OnDisconnectedEvent e)
        {
            // Frees the session: it leaves the dictionary and its control returns to the pool.
            // Every node tagged with the same Connection object is restyled.
            RdpControl rdp = (RdpControl)sender;
            _rdpsByConnection.Remove(((ConnState)rdp.Tag).Connection);
            _unusedRdps.Push(rdp);
            tv.Nodes.ForEachRecursive(node =>
            {
                if (node.Tag == ((ConnState)rdp.Tag).Connection)
                {
                    UpdateNodeDisplay(node);
                }
            });
            // Only a control that is currently shown has a parent to detach from, and only then is
            // the title reset.
            if (rdp.Parent != null)
            {
                rdp.Parent.Controls.Remove(rdp);
                Text = "TELLAVEL RDP Manager";
            }
        }

        private void rdp_Leave(object sender, EventArgs e)
        {
        }

        private void btnSettings_Click(object sender, EventArgs e)
        {
            object data = UserSettings;
            // On OK the edited object replaces the settings, is saved, and the tree and menu are
            // rebuilt. Open sessions remain in the dictionary.
            if (SettingsForm.Edit(ref data, typeof(UserSettings)))
            {
                UserSettings = (UserSettings)data;
                SettingsProvider.Save(SettingsStorageMode.ConfigFile);
                BindTreeView();
                BindActionDefinitions();
            }
        }

        private void tmrFocus_Tick(object sender, EventArgs e)
        {
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
        }

        private void btnSend2_Click(object sender, EventArgs e)
        {
            if (sc.Panel2.Controls.Count > 0)
            {
                // Opens the send menu just under the button, and only while a session is shown.
                cmSend.Show(btnSend2.Parent, btnSend2.Location + new Size(0, btnDisconnect.Height));
            }
        }

        private void miSendPassword_Click(object sender, EventArgs e)
        {
            SendKeys(rdp =>
            {
                ConnState cs = rdp.Tag.CastTo<ConnState>();
                if (cs.Credential == null) return;
                // Types the password as characters and then presses Enter.
                rdp.SendChars(cs.Credential.Password.ToCharArray());
                rdp.SendKeys(Keys.Return);
            });
        }

        private void miSendCtrlAltDel_Click(object sender, EventArgs e)
        {
            SendKeys(rdp =>
            {
                // Presses Ctrl, Alt and Delete, then releases them in reverse order. Each pair
                // holds a key and a flag that is false for the press and true for the release.
                rdp.SendKeys(Tuple.Create(Keys.ControlKey, false), Tuple.Create(Keys.Menu, false), Tuple.Create(Keys.Delete, false), Tuple.Create(Keys.Delete, true), Tuple.Create(Keys.Menu, true), Tuple.Create(Keys.ControlKey, true));
            });
        }

        private void miSendPrtScn_Click(object sender, EventArgs e)
        {
            SendKeys(rdp =>
            {
                rdp.SendKeys(Keys.Snapshot);
            });
        }

        private void miAltPrtScn_Click(object sender, EventArgs e)
        {
            SendKeys(rdp =>
            {
                // Same press-and-release pattern for Alt and Print Screen.
                rdp.SendKeys(Tuple.Create(Keys.Menu, false), Tuple.Create(Keys.Snapshot, false), Tuple.Create(Keys.Snapshot, true), Tuple.Create(Keys.Menu, true));
            });
        }

        private void btnToggle_Click(object sender, EventArgs e)
        {
            TogglePanel();
        }

        private void btnDisconnect_Click(object sender, EventArgs e)
        {
            if (this.CurrentRdpControl != null) this.CurrentRdpControl.Disconnect();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Only closes started by the user with sessions open ask for confirmation; choosing No
            // cancels the close.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                if (_rdpsByConnection.Count > 0)
                {
                    switch (MessageBox.Show(this, "There are open connections. Are you sure you want to exit?", "TELLAVEL RDP Manager exit", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1))
                    {
                        case DialogResult.Yes:
                            break;
                        case DialogResult.No:
                            e.Cancel = true;
                            break;
                    }
                }
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // Persists the settings when the form closes.
            SettingsProvider.Save(SettingsStorageMode.ConfigFile);
        }

        protected override void OnActivated(EventArgs e)
        {
            // Returns keyboard focus to the shown session whenever the window is activated.
            base.OnActivated(e);
            RdpControl rdp;
            if (sc.Panel2.Controls.Count > 0 && (rdp = sc.Panel2.Controls[0] as RdpControl) != null)
            {
                rdp.Focus();
            }
        }

        /// <summary>
        /// Reconnects the shown session at the new window size. It skips the reconnect when
        /// minimized, when nothing is connected, or when both dimensions change by less than 10
        /// pixels. For example, going from 1262x857 to 1270x860 is skipped, while going to 1400x857
        /// reconnects.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (WindowState == FormWindowState.Minimized) return;

            RdpControl rdp = this.CurrentRdpControl;
            if (rdp == null || rdp.Connected <= 0) return;
            // Size rdp to window client area.
            Size newRdpSize = Connect_GetSize(SizeMode.Window);
            if (Math.Abs(newRdpSize.Width - rdp.DesktopWidth) < 10 && Math.Abs(newRdpSize.Height - rdp.DesktopHeight) < 10) return;
            // Unhooked so this deliberate disconnect does not free the session and pool the
            // control.
            rdp.OnDisconnected -= r_OnDisconnected;
            rdp.Disconnect();
            // Polls every 100 ms while pumping messages until the control reports it is
            // disconnected, and only then reattaches the handler and reconnects.
            while (rdp.Connected != 0)
            {
                Thread.Sleep(100);
                Application.DoEvents();
            }
            Application.DoEvents();
            rdp.OnDisconnected += r_OnDisconnected;
            rdp.DesktopWidth = newRdpSize.Width;
            rdp.DesktopHeight = newRdpSize.Height;
            rdp.Connect();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
        }

    }
}
