/*
 * Context-menu, keyboard and drag-and-drop handlers for the main window, covering tabs and every
 * kind of node in the connections tree. Tab pages that are closed are pooled per control type in
 * _unusedTabs, and AddTab reuses them. Before the window closes, tab state is saved into
 * UserSettings; the settings are then written after it has closed. Most node handlers call
 * PerformForContextMenuNode with a lambda that either runs a script against the node, opens a
 * query tab with a template, or hands the work to ProcessCommand. For the "script to" menus,
 * DropDownOpened stores the open submenu in a menu's Tag, and miScriptTo_Item_Click then uses
 * reflection to find a handler named after that submenu, which is why those handlers take a
 * ScriptTo instead of event arguments.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using TELLAVEL.Databases.Objects;
using TELLAVEL.Entities;
using TELLAVEL.GoodSql.Controls;
using TELLAVEL.GoodSql.Enums;
using TELLAVEL.GoodSql.Objects;
using TELLAVEL.GoodSql.Win.Forms.Sql.Controls;
using MisaZo;
using MisaZo.Delegates;
using MisaZo.Events;
using MisaZo.Types;
using MisaZo.Win;
using MisaZo.Win.Forms;
using MisaZo.Win.Forms.Controls;
using MisaZo.Win.Forms.Forms;
using MisaZo.Win.Settings;
using Trigger = TELLAVEL.GoodSql.Objects.Trigger;
using View = TELLAVEL.GoodSql.Objects.View;

namespace TELLAVEL.GoodSql
{
    public partial class MainForm : FormBase
    {
        /// <summary>
        /// Returns a control of type TControl inside a tab page that is added and selected. If a
        /// page hosting that control type was closed earlier, the page is reused; otherwise a new
        /// page and control are built and wired up.
        /// </summary>
        internal TControl AddTab<TControl>()
            where TControl : Control, new()
        {
            TabPage tabPage;
            TControl uc;
            // This is the pool of closed pages for this control type, which CloseTab pushes onto.
            // Pop takes the page that was closed most recently.
            var unusedTabs = _unusedTabs.GetByKeyOrAdd(typeof(TControl));
            if (unusedTabs.Count > 0)
            {
                tabPage = unusedTabs.Pop();
                // AddTab puts the control in as the page's first child, so Controls[0] is that
                // control. A reused control keeps the event wiring it got when it was created, so
                // nothing is subscribed a second time.
                uc = (TControl) tabPage.Controls[0];
            }
            else
            {
                tabPage = new TabPage {TabStop = false};
                uc = new TControl {Dock = DockStyle.Fill};
                // Every control in the new control's tree accepts drops and routes them to
                // child_DragOver and child_DragDrop. This lets a file dropped anywhere inside a
                // tab be handled.
                foreach (var c in uc.SelectRecursive())
                {
                    c.AllowDrop = true;
                    c.DragOver += child_DragOver;
                    c.DragDrop += child_DragDrop;
                }
                tabPage.Controls.Add(uc);

                // Only controls derived from FileObjectUserControlBase raise
                // RecentFilePathsChanged, so only those get the extra subscription.
                if (uc is FileObjectUserControlBase fileObjectUserControl)
                {
                    fileObjectUserControl.RecentFilePathsChanged += fileObjectUserControl_RecentFilePathsChanged;
                }
            }
            // A reused page was taken out of TabPages by CloseTab, so it has to be added again,
            // just as a new page is.
            tcTabs.TabPages.Add(tabPage);
            tcTabs.SelectedTab = tabPage;
            return uc;
        }

        /// <summary>
        /// Pushes the page back into its type's pool rather than disposing it, so AddTab can reuse
        /// both the page and its control. The tab to the left is selected while the page is still
        /// in the list, and only then is the page removed.
        /// </summary>
        internal void CloseTab(TabPage tabPage)
        {
            _unusedTabs.GetByKeyOrAdd(tabPage.Controls[0].GetType()).Push(tabPage);
            tcTabs.SelectedIndex = tcTabs.TabPages.IndexOf(tabPage) - 1;
            tcTabs.TabPages.Remove(tabPage);
        }

        /// <summary>
        /// Closes the given tabs after one combined prompt about the modified ones. Yes saves each
        /// modified tab in turn; No discards the changes; Cancel leaves every tab open. Closing
        /// itself is done by each tab's own control.
        /// </summary>
        private void CloseTabs(IEnumerable<TabPage> tabs)
        {
            var modifiedTabs = tabs.Where(tp => tp.GetUserControl().Modified);
            if (modifiedTabs.Any())
            {
                var sb = new StringBuilder();
                sb.AppendLine("Some tabs' contents has been modified and the modifications will be lost. Do you want to save the contents (Yes), to close them without saving (No), or keep the tabs open (Cancel)?");
                sb.AppendLine();
                sb.AppendLine("Tabs with modified content:");
                sb.Append(modifiedTabs.ToDelimitedString(Environment.NewLine, false, t => t.Text));
                // Button3 makes Cancel the default, so pressing Enter keeps the tabs open.
                switch (MessageBox.Show(sb.ToString(), "Close", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button3))
                {
                    case DialogResult.Yes:
                        foreach (var tab in modifiedTabs)
                        {
                            // If one save fails, the method returns before the close loop runs, so
                            // no tab is closed, including tabs that were saved successfully.
                            if (!tab.GetUserControl().ProcessCommand_Save())
                            {
                                return;
                            }
                        }
                        break;
                    case DialogResult.No:
                        break;
                    case DialogResult.Cancel:
                        return;
                }
            }
            foreach (var tab in tabs.ToList()) // closing a tab removes it from the tabs listed
            {
                tab.GetUserControl().Close();
            }
        }

        /// <summary>
        /// Records when the last key was pressed. While no label edit is active, the key is offered
        /// in order to the global keyboard processor, then to the objects processor (only when lv
        /// or one of the tree views has focus), then to ProcessKeyboard subscribers. The first one
        /// that handles the key ends the chain by returning true; returning false lets the key go
        /// on to normal handling.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            _lastKeyPress = DateTime.Now;

            if (!_labelEditActive)
            {
                // Separates the key from its modifiers. For example, Ctrl+S arrives as Keys.S |
                // Keys.Control and gives key S with modifiers Control.
                var key = keyData & Keys.KeyCode;
                var modifiers = keyData & Keys.Modifiers;
                if ((_keyboardProcessorGlobal!).ProcessKeyDown(key, modifiers)) return true;

                if (lv.ContainsFocus || tvConnections.ContainsFocus || tvServer.ContainsFocus)
                {
                    if ((_keyboardProcessorObjects!).ProcessKeyDown(key, modifiers)) return true;
                }

                // Subscribers receive the pair (key, modifiers) and set Handled to claim the key.
                var processKeyboardArgs = new ParameterEventArgs<Tuple<Keys, Keys>>(Tuple.Create(key, modifiers));
                ProcessKeyboard?.Invoke(this, processKeyboardArgs);
                if (processKeyboardArgs.Handled) return true;
            }
            return false;
        }

        /// <summary>
        /// Tab state and the splitter distance are stored in settings before the tabs are closed.
        /// Closing a tab removes it from AllTabs, so saving afterwards would lose their state.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);

            SaveTabsState();
            SettingsProvider<Settings>.Settings.SplitterDistance = sc.SplitterDistance;

            foreach (var tabPage in AllTabs.ToList()) // closing a tab removes it
            {
                tabPage.GetUserControl().Close();
            }
            if (_findReplaceForm != null)
            {
                _findReplaceForm.Dispose();
            }
        }

        /// <summary>
        /// Builds a dictionary keyed by control type name, where each list holds a clone of each
        /// tab's state in tab order; tabs whose state is null are skipped. For example, two QueryUC
        /// tabs and one JobUC tab give {"QueryUC": [s1, s2], "JobUC": [s3]}. UserSettings.TabsState
        /// is replaced only when ObjectComparer finds the two unequal, and the return value reports
        /// whether it was replaced.
        /// </summary>
        private bool SaveTabsState()
        {
            var tabsState = new Dictionary<string, IList<ICloneable>>();
            foreach (var tabPage in AllTabs)
            {
                var uc = tabPage.GetUserControl();
                var ucState = uc.GetState();
                if (ucState != null)
                {
                    var tabState = tabsState.GetByKeyOrAdd(uc.GetType().Name, () => new List<ICloneable>());
                    // What gets stored is the clone, not the state object that the control
                    // returned.
                    var clone = (ICloneable) ucState.Clone();
                    tabState.Add(clone);
                }
            }
            bool stateSaved;
            if (!new ObjectComparer<IDictionary<string, IList<ICloneable>>>().Compare(UserSettings.TabsState, tabsState))
            {
                UserSettings.TabsState = tabsState;
                stateSaved = true;
            }
            else
            {
                stateSaved = false;
            }
            return stateSaved;
        }

        /// <summary>
        /// Runs after OnFormClosing has written tab state and the splitter distance into settings,
        /// so the save here includes them.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            SettingsProvider.Save();
        }

        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            base.OnDragEnter(drgevent);
        }

        /// <summary>
        /// The "FileNameW" data holds the dropped file paths as a string array, and each path is
        /// opened in turn through OpenFile.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            base.OnDragDrop(drgevent);
            if (drgevent.Data.GetFormats().Contains("FileNameW"))
            {
                var paths = (string[]) drgevent.Data!.GetData("FileNameW");
                foreach (var path in paths)
                {
                    OpenFile(path);
                }
            }
        }

        protected override void OnDragLeave(EventArgs e)
        {
            base.OnDragLeave(e);
        }

        protected override void OnDragOver(DragEventArgs drgevent)
        {
            base.OnDragOver(drgevent);
            // Only file drops get the Copy effect. Any other data keeps the default effect, so the
            // drop is not accepted.
            if (drgevent.Data.GetFormats().Contains("FileNameW"))
            {
                drgevent.Effect = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Creates a folder at the root: it is added both to UserSettings.Items and to the
        /// top-level tree nodes.
        /// </summary>
        private async void miTreeViewNewFolder_Click(object sender, EventArgs e)
        {
            await AddNewFolder(UserSettings.Items!, tvConnections.Nodes);
        }

        private void miTreeViewNewConnection_Click(object sender, EventArgs e)
        {
            // A new connection from the tree's own menu goes at the root, the same way as a new
            // folder.
            ShowNewConnectionForm(UserSettings.Items!, tvConnections.Nodes);
        }

        private async void miFolderNewFolder_Click(object sender, EventArgs e)
        {
            // The context node's tag data must be a TreeFolder. The new folder is added to that
            // folder's Items and to the node's children.
            PerformForContextMenuNode(async node =>
                await AddNewFolder(((TreeFolder) node.GetTag().Data).Items, node.Nodes));
        }

        private async void miFolderRename_Click(object sender, EventArgs e)
        {
            await ProcessCommand(Command.Objects.Rename);
        }

        private async void miFolderDelete_Click(object sender, EventArgs e)
        {
            await ProcessCommand(Command.Objects.Delete);
        }

        private void cmScriptTo_QueryTab(object sender, EventArgs e)
        {
            // cmScriptTo.Tag holds the submenu recorded by miAnyScript_Item_DropDownOpened. That
            // submenu decides which script handler runs.
            miScriptTo_Item_Click((ToolStripMenuItem) cmScriptTo.Tag, Enums.ScriptTo.QueryTab);
        }

        private void cmScriptTo_Clipboard(object sender, EventArgs e)
        {
            miScriptTo_Item_Click((ToolStripMenuItem) cmScriptTo.Tag, Enums.ScriptTo.Clipboard);
        }

        /// <summary>
        /// Builds the handler name from the submenu name. For example, miViewScriptDrop becomes
        /// miViewScriptDrop_Click, which is then invoked with scriptTo. Renaming such a handler or
        /// its menu item breaks the link without any compile error, and the NotImplementedException
        /// only shows up when the item is clicked.
        /// </summary>
        private void miScriptTo_Item_Click(ToolStripMenuItem menuItem, ScriptTo scriptTo)
        {
            var method = GetType().GetMethod(menuItem.Name + "_Click", BindingFlags.NonPublic | BindingFlags.Instance);
            if (method != null) method.Invoke(this, new object[] {scriptTo});
            else throw new NotImplementedException();
        }

        private void miViewList_Click(object sender, EventArgs e)
        {
        }

        private void miViewDetails_Click(object sender, EventArgs e)
        {
        }

        private void miTabsClose_Click(object sender, EventArgs e)
        {
            // Acts on the control stored in _tabsContextMenuUC, meaning the tab whose context menu
            // is open.
            _tabsContextMenuUC.ProcessCommand_Close();
        }

        private void miTabsCloseAllButThis_Click(object sender, EventArgs e)
        {
            // Every tab except the one whose menu was opened goes through CloseTabs, so modified
            // tabs still prompt.
            CloseTabs(AllTabs.Where(tp => tp.GetUserControl() != _tabsContextMenuUC));
        }

        private void miTabsCloseAll_Click(object sender, EventArgs e)
        {
            CloseTabs(AllTabs);
        }

        /// <summary>
        /// Adds a folder named "New folder" to the data list and the tree, selects its node, then
        /// issues Rename so the user can type a name straight away.
        /// </summary>
        private async Task AddNewFolder(IList<TreeItemBase> items, TreeNodeCollection nodes)
        {
            var folder = new TreeFolder {Name = "New folder"};
            items.Add(folder);
            var node = CreateNode(folder);
            nodes.Add(node);
            tvConnections.SelectedNode = node;
            await ProcessCommand(Command.Objects.Rename);
        }

        private void miAgentStartStop_Click(object sender, EventArgs e)
        {
            // Asks the jobs editor whether the agent on this connection is running, then stops it
            // if so and starts it otherwise.
            PerformForContextMenuNode(node =>
            {
                var connection = GetNodeConnection(node);
                var editor = GetDatabaseEditor(connection.Type).GetJobs();
                if (editor.IsAgentRunning(connection.String)) editor.AgentStop(connection.String);
                else editor.AgentStart(connection.String);
            });
        }

        private void miJobsNew_Click(object sender, EventArgs e)
        {
            // Passing null as the job opens JobUC for a new job on the node's connection.
            PerformForContextMenuNode(node => AddTab<JobUC>().Edit(GetNodeConnection(node), null));
        }

        private void miJobStart_Click(object sender, EventArgs e)
        {
            // Runs the job's start script against the node's connection.
            PerformForContextMenuNode(node => RunScript(node, GetNodeDatabaseEditor(node).GetJobs().GetJobStartScript(GetNodeJob(node))));
        }

        private void miJobStop_Click(object sender, EventArgs e)
        {
            PerformForContextMenuNode(node => RunScript(node, GetNodeDatabaseEditor(node).GetJobs().GetJobStopScript(GetNodeObject<Job>(node))));
        }

        private void miJobEnableDisable_Click(object sender, EventArgs e)
        {
            PerformForContextMenuNode(node =>
            {
                var job = GetNodeObject<Job>(node);
                // The save script compares the job with a copy whose Enabled value is flipped, so
                // it changes only that setting. The local job is flipped after the script runs,
                // which keeps the node's data and the menu text set in ShowNodeContextMenu_Job in
                // line with the server.
                RunScript(node, GetNodeDatabaseEditor(node).GetJobs().GetJobSaveScript(job, new Job(job) { Enabled = !job.Enabled }, new JobCompareOptions()));
                job.Enabled = !job.Enabled;
            });
        }

        private void miJobHistory_Click(object sender, EventArgs e)
        {
            PerformForContextMenuNode(node =>
            {
                // Reuses the selected tab when it is a QueryUC and otherwise opens a new one. It
                // then connects to msdb and loads a query on the job's history, ordered by
                // instance_id descending so the newest rows come first.
                var currentQueryTab = tcTabs.SelectedTab.GetUserControl() as QueryUC;
                var queryTab = currentQueryTab ?? AddTab<QueryUC>();
                queryTab.Connect(GetNodeConnection(node), new Database("msdb"));
                queryTab.Edit($"-- History: {node.Text}{Environment.NewLine}SELECT * FROM msdb.dbo.sysjobhistory WHERE job_id = '{GetNodeObject<Job>(node).Id}' ORDER BY instance_id DESC;");
            });
        }

        private async void miJobRename_Click(object sender, EventArgs e)
        {
            await ProcessCommand(Command.Objects.Rename);
        }

        private async void miJobDelete_Click(object sender, EventArgs e)
        {
            await ProcessCommand(Command.Objects.Delete);
        }

        private void miJobProperties_Click(object sender, EventArgs e)
        {
            PerformForContextMenuNode(node => AddTab<JobUC>().Edit(GetNodeConnection(node), GetNodeJob(node)));
        }

        private void miJobStartStep_Click(object sender, EventArgs e)
        {
            PerformForContextMenuNode(node =>
            {
                var step = ((ToolStripItem) sender).Tag as Job.Step ?? GetNodeObject<Job.Step>(node); // from the job's "Start from" list or a step node
                var job = step.Job;
                RunScript(node, GetNodeDatabaseEditor(node).GetJobs().GetJobStartScript(job, step));
                // The message is shown once RunScript has returned.
                MessageBox.Show(this, $"Job '{job.Name}' started at step '{step.Name}'.", "Start job");
            });
        }

        /// <summary> Lists the job's steps under "Start from", as the job's menu opens. </summary>
        private void ShowNodeContextMenu_Job(TreeNode node)
        {
            miJobEnableDisable.Text = GetNodeObject<Job>(node).Enabled ? "Disa&ble" : "Ena&ble"; // what the item does to the job
            // The list is cleared every time the menu opens, so it shows the current job's steps
            // and items do not pile up. Each item's Tag holds its step for miJobStartStep_Click to
            // read.
            miJobStartFrom.DropDownItems.Clear();
            foreach (var step in GetNodeJob(node).Steps)
                miJobStartFrom.DropDownItems.Add(new ToolStripMenuItem(step.Name, null, miJobStartStep_Click) { Tag = step });
        }

        private void miJobScriptCreate_Click(ScriptTo scriptTo)
        {
            // The create script refers to the job by ID or by name, according to the submenu
            // recorded in cmJobScript.Tag.
            PerformForContextMenuNode(node =>
                DoOutputScriptTo(GetNodeDatabaseEditor(node).GetJobs().GetJobCreateScript(GetNodeJob(node), new JobCompareOptions { JobReferenceMode = JobScriptReferenceMode }), scriptTo, node));
        }

        private void miJobScriptDrop_Click(ScriptTo scriptTo)
        {
            PerformForContextMenuNode(node =>
                DoOutputScriptTo(GetNodeDatabaseEditor(node).GetJobs().GetJobDropScript(GetNodeObject<Job>(node), JobScriptReferenceMode), scriptTo, node));
        }

        /// <summary>
        /// Joins the drop script and the create script into one text, each ending with a line
        /// break, and sends it to the chosen target.
        /// </summary>
        private void miJobScriptDropCreate_Click(ScriptTo scriptTo)
        {
            PerformForContextMenuNode(node =>
            {
                var jobs = GetNodeDatabaseEditor(node).GetJobs();
                var job = GetNodeJob(node);
                var s = new StringBuilder();
                s.AppendLine(jobs.GetJobDropScript(job, JobScriptReferenceMode));
                s.AppendLine(jobs.GetJobCreateScript(job, new JobCompareOptions { JobReferenceMode = JobScriptReferenceMode }));
                DoOutputScriptTo(s.ToString(), scriptTo, node);
            });
        }

        /// <summary> Whether the job script menu chosen is "By ID" or "By Name". </summary>
        private JobReferenceMode JobScriptReferenceMode => cmJobScript.Tag == miJobScriptByName ? JobReferenceMode.Name : JobReferenceMode.Id;

        /// <summary>
        /// Records whether the "By ID" or the "By Name" job script submenu was opened.
        /// JobScriptReferenceMode treats anything other than miJobScriptByName as ID.
        /// </summary>
        private void miAnyJobScript_Item_DropDownOpened(object sender, EventArgs e)
        {
            cmJobScript.Tag = sender;
        }

        private async void miConnectionRename_Click(object sender, EventArgs e)
        {
            await ProcessCommand(Command.Objects.Rename);
        }

        private async void miConnectionDelete_Click(object sender, EventArgs e)
        {
            await ProcessCommand(Command.Objects.Delete);
        }

        private async void miConnectionProperties_Click(object sender, EventArgs e)
        {
            // Settings are saved and the node text refreshed only when the edit dialog is
            // confirmed. The lambda awaits a completed task only to satisfy the async signature.
            await PerformForContextMenuNodeAsync(async node =>
            {
                var connection = GetNodeConnection(node);
                if (ConnectForm.Edit(connection))
                {
                    SettingsProvider.Save();
                    node.Text = GetNodeText(connection);
                }
                await Task.CompletedTask;
            });
        }

        private void miDatabasesNew_Click(object sender, EventArgs e)
        {
            PerformForContextMenuNode(node =>
            {
                // OptionsForm.Edit starts from null, and on confirmation the result is cast to
                // Database. A closing bracket in the name is doubled before it goes inside
                // brackets, so a]b becomes [a]]b].
                object database = null;
                if (OptionsForm.Edit(ref database, typeof(Database)))
                {
                    RunScript(node, $"CREATE DATABASE [{((Database) database).Name.Replace("]", "]]")}];");
                    node.Nodes.Add(CreateNode((Database) database));
                }
            });
        }

        private void miDatabasesRestore_Click(object sender, EventArgs e)
        {
            // Opens a query tab with a restore template whose placeholders are left for the user
            // to fill in; nothing is run.
            PerformForContextMenuNode(node => AddQueryTab(node).Edit("RESTORE DATABASE <Database_Name, sysname, Database_Name> FROM DISK = N'<Backup_File, nvarchar(260), Backup_File>' WITH REPLACE;"));
        }

        private void miDatabaseBackup_Click(object sender, EventArgs e)
        {
            // Opens a backup template that uses the node text as the database name and leaves the
            // file path as a placeholder.
            PerformForContextMenuNode(node =>
                AddQueryTab(node).Edit($"BACKUP DATABASE [{node.Text}] TO DISK = N'<Backup_File, nvarchar(260), Backup_File>' WITH INIT;"));
        }

        private async void miDatabaseRename_Click(object sender, EventArgs e)
        {
            await ProcessCommand(Command.Objects.Rename);
        }

        private async void miDatabaseDelete_Click(object sender, EventArgs e)
        {
            await ProcessCommand(Command.Objects.Delete);
        }

        private void miDatabaseProperties_Click(object sender, EventArgs e)
        {
            // The rename script runs against the parent node, and only when the dialog is
            // confirmed and the name differs from the original's. The database object and the node
            // text then both take the new name.
            PerformForContextMenuNode(node =>
            {
                var original = GetNodeObject<Database>(node);
                object edited = original;
                if (OptionsForm.Edit(ref edited, typeof(Database)) && ((Database) edited).Name != original.Name)
                {
                    RunScript(node.Parent, GetDatabaseRenameScript(original, ((Database) edited).Name));
                    original.Name = node.Text = ((Database) edited).Name;
                }
            });
        }

        private void miDatabaseScriptCreate_Click(ScriptTo scriptTo)
        {
            PerformForContextMenuNode(node =>
                DoOutputScriptTo($"CREATE DATABASE [{GetNodeObject<Database>(node).Name.Replace("]", "]]")}];", scriptTo, node));
        }

        private void miDatabaseScriptDrop_Click(ScriptTo scriptTo)
        {
            PerformForContextMenuNode(node =>
                DoOutputScriptTo($"DROP DATABASE [{GetNodeObject<Database>(node).Name.Replace("]", "]]")}];", scriptTo, node));
        }

        /// <summary>
        /// The name is escaped once and used in both statements, which are separated by a GO batch
        /// line.
        /// </summary>
        private void miDatabaseScriptDropCreate_Click(ScriptTo scriptTo)
        {
            PerformForContextMenuNode(node =>
            {
                var name = GetNodeObject<Database>(node).Name.Replace("]", "]]");
                DoOutputScriptTo($"DROP DATABASE [{name}];{Environment.NewLine}GO{Environment.NewLine}CREATE DATABASE [{name}];", scriptTo, node);
            });
        }

        private void miSchemasNew_Click(object sender, EventArgs e)
        {
            // Passing null as the schema opens SchemaUC for a new schema in the node's database.
            PerformForContextMenuNode(node => AddTab<SchemaUC>().Edit(GetNodeConnection(node), GetNodeDatabase(node), null));
        }

        private async void miSchemaDelete_Click(object sender, EventArgs e)
        {
            await ProcessCommand(Command.Objects.Delete);
        }

        private void miUsersNew_Click(object sender, EventArgs e)
        {
            // After the create script runs, the users are read back from the server and the one
            // with the same name is added as the node. First throws if no user of that name comes
            // back.
            PerformForContextMenuNode(node =>
            {
                object user = null;
                if (OptionsForm.Edit(ref user, typeof(User)))
                {
                    var editor = GetNodeDatabaseEditor(node);
                    RunScript(node, editor.GetUserCreateScript((User) user, true));
                    node.Nodes.Add(CreateNode(editor.GetUsers(GetNodeConnection(node).String).First(u => u.Name == ((User) user).Name))); // with its id, as the server gave it
                }
            });
        }

        private async void miUserRename_Click(object sender, EventArgs e)
        {
            await ProcessCommand(Command.Objects.Rename);
        }

        private async void miUserDelete_Click(object sender, EventArgs e)
        {
            await ProcessCommand(Command.Objects.Delete);
        }

        private void miUserProperties_Click(object sender, EventArgs e)
        {
            // Reads the user again from the server before editing. The save script then compares
            // that fresh copy with the edited one. The node itself is not updated here.
            PerformForContextMenuNode(node =>
            {
                var connection = GetNodeConnection(node);
                var editor = GetDatabaseEditor(connection.Type);
                var original = editor.GetUser(connection.String, GetNodeObject<User>(node));
                object edited = original;
                if (OptionsForm.Edit(ref edited, typeof(User)))
                    RunScript(node, editor.GetUserSaveScript(original, (User) edited));
            });
        }

        private void miLinkedServersNew_Click(object sender, EventArgs e)
        {
            // The linked server entered in the dialog is created on the server and then added as a
            // child node.
            PerformForContextMenuNode(node =>
            {
                object linkedServer = null;
                if (OptionsForm.Edit(ref linkedServer, typeof(LinkedServer)))
                {
                    RunScript(node, GetNodeDatabaseEditor(node).GetLinkedServerCreateScript((LinkedServer) linkedServer));
                    node.Nodes.Add(CreateNode((LinkedServer) linkedServer));
                }
            });
        }

        private void miLinkedServerScriptCreate_Click(ScriptTo scriptTo)
        {
            PerformForContextMenuNode(node =>
                DoOutputScriptTo(GetNodeDatabaseEditor(node).GetLinkedServerCreateScript(GetNodeObject<LinkedServer>(node)), scriptTo, node));
        }

        private void miLinkedServerScriptDrop_Click(ScriptTo scriptTo)
        {
            PerformForContextMenuNode(node =>
                DoOutputScriptTo(GetNodeDatabaseEditor(node).GetLinkedServerDropScript(GetNodeObject<LinkedServer>(node)), scriptTo, node));
        }

        /// <summary>
        /// Drop and create scripts are joined line by line into one text, the same way as for jobs.
        /// </summary>
        private void miLinkedServerScriptDropCreate_Click(ScriptTo scriptTo)
        {
            PerformForContextMenuNode(node =>
            {
                var editor = GetNodeDatabaseEditor(node);
                var linkedServer = GetNodeObject<LinkedServer>(node);
                var s = new StringBuilder();
                s.AppendLine(editor.GetLinkedServerDropScript(linkedServer));
                s.AppendLine(editor.GetLinkedServerCreateScript(linkedServer));
                DoOutputScriptTo(s.ToString(), scriptTo, node);
            });
        }

        private void miLinkedServerProperties_Click(object sender, EventArgs e)
        {
            // Applies the edit as a drop of the original followed by a create of the edited linked
            // server in one script. The node's tag data and text then switch to the edited object.
            PerformForContextMenuNode(node =>
            {
                var editor = GetNodeDatabaseEditor(node);
                var original = GetNodeObject<LinkedServer>(node);
                object edited = original;
                if (OptionsForm.Edit(ref edited, typeof(LinkedServer)))
                {
                    RunScript(node, editor.GetLinkedServerDropScript(original) + Environment.NewLine + editor.GetLinkedServerCreateScript((LinkedServer) edited));
                    node.GetTag().Data = edited;
                    node.Text = ((LinkedServer) edited).Name;
                }
            });
        }

        private void miAnyScript_Item_DropDownOpened(object sender, EventArgs e)
        {
            // Records which "script to" submenu opened, for cmScriptTo_QueryTab and
            // cmScriptTo_Clipboard to forward.
            cmScriptTo.Tag = sender;
        }

        private void miTriggersNew_Click(object sender, EventArgs e)
        {
            // Opens a query tab on the node with a trigger template. Its angle-bracket
            // placeholders are left for the user to fill in.
            PerformForContextMenuNode(node =>
            {
                var queryTab = AddQueryTab(node);
                queryTab.Edit(@"
-- =============================================
-- Author:		<Author,,Name>
-- Create date: <Create Date,,>
-- Description:	<Description,,>
-- =============================================
CREATE TRIGGER <Schema_Name, sysname, , Schema_Name>.<Trigger_Name, sysname, Trigger_Name>
   ON  <Schema_Name, sysname, , Schema_Name>.<Table_Name, sysname, , Table_Name>
   AFTER <Event_Type, , INSERT,DELETE,UPDATE>
AS
BEGIN
	-- SET NOCOUNT ON added to prevent extra result sets from
	-- interfering with SELECT statements.
	SET NOCOUNT ON;

    -- Insert statements for trigger here

END
GO
");
            });
        }

        private async void miTriggerRename_Click(object sender, EventArgs e)
        {
            await ProcessCommand(Command.Objects.Rename);
        }

        private async void miTriggerDelete_Click(object sender, EventArgs e)
        {
            await ProcessCommand(Command.Objects.Delete);
        }

        private void miTriggerModify_Click(object sender, EventArgs e)
        {
            // The clicked menu item is passed to ModifyProgObject, typed by the object kind.
            this.ModifyProgObject<Trigger>((ToolStripItem) sender);
        }

        private void miTriggerScriptCreate_Click(ScriptTo scriptTo)
        {
            // Trigger scripting forwards to the generic handlers below, typed as Trigger.
            this.miProgObjectScriptCreate_Click<Trigger>(scriptTo);
        }

        private void miTriggerScriptDrop_Click(ScriptTo scriptTo)
        {
            this.miProgObjectScriptDrop_Click<Trigger>(scriptTo);
        }

        private void miTriggerScriptDropCreate_Click(ScriptTo scriptTo)
        {
            this.miProgObjectScriptDropCreate_Click<Trigger>(scriptTo);
        }

        private void miViewsNew_Click(object sender, EventArgs e)
        {
            // Opens a query tab with a view template whose name, columns and source are
            // placeholders.
            PerformForContextMenuNode(node =>
            {
                var queryTab = AddQueryTab(node);
                queryTab.Edit(@"
-- =============================================
-- Author:		<Author,,Name>
-- Create date: <Create Date,,>
-- Description:	<Description,,>
-- =============================================
CREATE VIEW <Name>
AS
SELECT <Columns>
	FROM <Source>;
");
            });
        }

        private void miViewEdit_Click(object sender, EventArgs e)
        {
            // Loads the view's stored text, after a leading line break, into a new query tab on
            // the node.
            PerformForContextMenuNode(node =>
            {
                var queryTab = AddQueryTab(node);
                queryTab.Edit($@"
{GetNodeProgObject<View>(node).Text}");
            });
        }

        private async void miViewRename_Click(object sender, EventArgs e)
        {
            await ProcessCommand(Command.Objects.Rename);
        }

        private async void miViewDelete_Click(object sender, EventArgs e)
        {
            await ProcessCommand(Command.Objects.Delete);
        }

        private void miViewModify_Click(object sender, EventArgs e)
        {
            this.ModifyProgObject<View>((ToolStripItem) sender);
        }

        private void miViewScriptCreate_Click(ScriptTo scriptTo)
        {
            // View scripting uses the same generic handlers, typed as View.
            this.miProgObjectScriptCreate_Click<View>(scriptTo);
        }

        private void miViewScriptDrop_Click(ScriptTo scriptTo)
        {
            this.miProgObjectScriptDrop_Click<View>(scriptTo);
        }

        private void miViewScriptDropCreate_Click(ScriptTo scriptTo)
        {
            this.miProgObjectScriptDropCreate_Click<View>(scriptTo);
        }

        private async void miSynonymRename_Click(object sender, EventArgs e)
        {
            await ProcessCommand(Command.Objects.Rename);
        }

        private async void miSynonymDelete_Click(object sender, EventArgs e)
        {
            await ProcessCommand(Command.Objects.Delete);
        }

        private void miSynonymModify_Click(object sender, EventArgs e)
        {
            // Synonyms offer rename, delete and modify only; there are no script handlers for
            // them.
            this.ModifyProgObject<Synonym>((ToolStripItem) sender);
        }

        private void miStoredProcsNew_Click(object sender, EventArgs e)
        {
            // Opens a stored procedure template with two parameter placeholders and a body that
            // returns 0.
            PerformForContextMenuNode(node =>
            {
                var queryTab = AddQueryTab(node);
                queryTab.Edit(@"
-- =============================================
-- Author:		<Author>
-- Create date: <Create Date>
-- Description:	<Description>
-- =============================================
CREATE PROCEDURE <Name> 
	-- Add the parameters for the stored procedure here
	<@Param1, sysname, @p1> <Datatype_For_Param1, , int> = <Default_Value_For_Param1, , 0>, 
	<@Param2, sysname, @p2> <Datatype_For_Param2, , int> = <Default_Value_For_Param2, , 0>
AS
BEGIN
	RETURN 0;
END
");
            });
        }

        private async void miStoredProcExecute_Click(object sender, EventArgs e)
        {
            // Execute is handed to ProcessCommand, the same as rename and delete.
            await ProcessCommand(Command.Objects.Execute);
        }

        private async void miStoredProcRename_Click(object sender, EventArgs e)
        {
            await ProcessCommand(Command.Objects.Rename);
        }

        private async void miStoredProcDelete_Click(object sender, EventArgs e)
        {
            await ProcessCommand(Command.Objects.Delete);
        }

        private void miStoredProcModify_Click(object sender, EventArgs e)
        {
            this.ModifyProgObject<StoredProc>((ToolStripItem) sender);
        }

        private void miStoredProcScriptCreate_Click(ScriptTo scriptTo)
        {
            // Stored procedure scripting forwards to the generic handlers, typed as StoredProc.
            this.miProgObjectScriptCreate_Click<StoredProc>(scriptTo);
        }

        private void miStoredProcScriptDrop_Click(ScriptTo scriptTo)
        {
            this.miProgObjectScriptDrop_Click<StoredProc>(scriptTo);
        }

        private void miStoredProcScriptDropCreate_Click(ScriptTo scriptTo)
        {
            this.miProgObjectScriptDropCreate_Click<StoredProc>(scriptTo);
        }

        private void miFunctionsScalarNew_Click(object sender, EventArgs e)
        {
            // Opens a scalar function template that returns INT, with two parameter placeholders.
            PerformForContextMenuNode(node =>
            {
                var queryTab = AddQueryTab(node);
                queryTab.Edit(@"
CREATE FUNCTION <Name> 
(
	<@Param1, sysname, @p1> <Datatype_For_Param1, , int> = <Default_Value_For_Param1, , 0>, 
	<@Param2, sysname, @p2> <Datatype_For_Param2, , int> = <Default_Value_For_Param2, , 0>
)
RETURNS INT
AS
BEGIN
	RETURN 0;
END
");
            });
        }

        private void miFunctionsTableNewInline_Click(object sender, EventArgs e)
        {
            // Opens an inline table-valued function template that returns the result of a single
            // SELECT.
            PerformForContextMenuNode(node =>
            {
                var queryTab = AddQueryTab(node);
                queryTab.Edit(@"
CREATE FUNCTION <Name>
(	
	<@param1, sysname, @p1> <Data_Type_For_Param1, , int>, 
	<@param2, sysname, @p2> <Data_Type_For_Param2, , char>
)
RETURNS TABLE 
AS
RETURN 
(
	SELECT 0
)
GO
");
            });
        }

        /// <summary>
        /// Opens a multi-statement table-valued function template that declares a table variable
        /// with two placeholder columns.
        /// </summary>
        private void miFunctionsTableNewMultiStatement_Click(object sender, EventArgs e)
        {
            PerformForContextMenuNode(node =>
            {
                var queryTab = AddQueryTab(node);
                queryTab.Edit(@"
-- =============================================
-- Author:		<Author>
-- Create date: <Create Date>
-- Description:	<Description>
-- =============================================
CREATE FUNCTION <Name>
(	
	<@param1, sysname, @p1> <Data_Type_For_Param1, , int>, 
	<@param2, sysname, @p2> <Data_Type_For_Param2, , char>
)
RETURNS 
<@Table_Variable_Name, sysname, @Table_Var> TABLE 
(
	<Column_1, sysname, c1> <Data_Type_For_Column1, , int>, 
	<Column_2, sysname, c2> <Data_Type_For_Column2, , int>
)
AS
BEGIN
	
	RETURN 
END");
            });
        }

        private async void miFunctionScalarExecute_Click(object sender, EventArgs e)
        {
            await ProcessCommand(Command.Objects.Execute);
        }

        private async void miFunctionScalarRename_Click(object sender, EventArgs e)
        {
            await ProcessCommand(Command.Objects.Rename);
        }

        private async void miFunctionScalarDelete_Click(object sender, EventArgs e)
        {
            await ProcessCommand(Command.Objects.Delete);
        }

        private void miFunctionScalarModify_Click(object sender, EventArgs e)
        {
            // Scalar and table functions both use the Function type, so their modify and script
            // handlers are identical.
            this.ModifyProgObject<Function>((ToolStripItem) sender);
        }

        private void miFunctionScalarScriptCreate_Click(ScriptTo scriptTo)
        {
            this.miProgObjectScriptCreate_Click<Function>(scriptTo);
        }

        private void miFunctionScalarScriptDrop_Click(ScriptTo scriptTo)
        {
            this.miProgObjectScriptDrop_Click<Function>(scriptTo);
        }

        private void miFunctionScalarScriptDropCreate_Click(ScriptTo scriptTo)
        {
            this.miProgObjectScriptDropCreate_Click<Function>(scriptTo);
        }

        /// <summary>
        /// Builds a SELECT that calls the function by its schema-qualified name from the database
        /// editor, with an empty argument list.
        /// </summary>
        private void miFunctionScalarScriptSelect_Click(ScriptTo scriptTo)
        {
            PerformForContextMenuNode(node =>
                DoOutputScriptTo($"SELECT {GetNodeDatabaseEditor(node).GetSchemaQualifiedName(GetNodeObject<Function>(node))}()", scriptTo, node));
        }

        private async void miFunctionTableExecute_Click(object sender, EventArgs e)
        {
            await ProcessCommand(Command.Objects.Execute);
        }

        private async void miFunctionTableRename_Click(object sender, EventArgs e)
        {
            await ProcessCommand(Command.Objects.Rename);
        }

        private async void miFunctionTableDelete_Click(object sender, EventArgs e)
        {
            await ProcessCommand(Command.Objects.Delete);
        }

        /// <summary>
        /// The table function handlers repeat the scalar ones, with Function as the type.
        /// </summary>
        private void miFunctionTableModify_Click(object sender, EventArgs e)
        {
            this.ModifyProgObject<Function>((ToolStripItem) sender);
        }

        private void miFunctionTableScriptCreate_Click(ScriptTo scriptTo)
        {
            this.miProgObjectScriptCreate_Click<Function>(scriptTo);
        }

        private void miFunctionTableScriptDrop_Click(ScriptTo scriptTo)
        {
            this.miProgObjectScriptDrop_Click<Function>(scriptTo);
        }

        private void miFunctionTableScriptDropCreate_Click(ScriptTo scriptTo)
        {
            this.miProgObjectScriptDropCreate_Click<Function>(scriptTo);
        }

        /// <summary>
        /// The create script is the object's stored Text, sent as it is to the chosen target.
        /// </summary>
        private void miProgObjectScriptCreate_Click<T>(ScriptTo scriptTo)
            where T : ProgObjectBase, new()
        {
            PerformForContextMenuNode(node => DoOutputScriptTo(GetNodeProgObject<T>(node).Text, scriptTo, node));
        }

        /// <summary>
        /// The drop script comes from the node's database editor for the object of type T.
        /// </summary>
        private void miProgObjectScriptDrop_Click<T>(ScriptTo scriptTo)
            where T : ProgObjectBase, new()
        {
            PerformForContextMenuNode(node => DoOutputScriptTo(GetNodeDatabaseEditor(node).GetProgObjectDropScript(GetNodeObject<T>(node)), scriptTo, node));
        }
    }
}
