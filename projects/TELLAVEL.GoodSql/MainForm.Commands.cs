/*
 * Runs the main window's commands: global ones (tabs, files, find) go through
 * FlowHelper.CallEnumMethod to the ProcessCommand_ methods, and object commands (rename, delete,
 * refresh, navigate, execute) act on the node picked in the connections tree, the server tree or
 * the Objects list view. Each tree node carries a tag whose data is either a settings item (a
 * folder or connection) or a server object. Helpers walk up the tree to find a node's connection
 * and database, and changes on the server run as scripts built by the database editor for the
 * connection's type. Context menu commands read the node that ShowNodeContextMenu stored in
 * _contextMenuNode and clear it afterwards. The list view mirrors the children of the current
 * _objectsHistory node, filtered by that entry's search text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Security;
using System.Threading.Tasks;
using System.Windows.Forms;
using TELLAVEL.GoodSql.Controls;
using TELLAVEL.GoodSql.Data;
using TELLAVEL.GoodSql.Enums;
using TELLAVEL.GoodSql.Objects;
using TELLAVEL.GoodSql.Win.Forms;
using MisaZo;
using MisaZo.Delegates;
using MisaZo.Win.Forms;
using MisaZo.Win.Forms.Controls;
using MisaZo.Win.Forms.Forms;
using MisaZo.Win.Settings;
using MisaZo.Helpers;
using MisaZo.Types;
using MisaZo.Win.Helpers;
using ColumnHeader = System.Windows.Forms.ColumnHeader;
using TextBox = System.Windows.Forms.TextBox;
using MisaZo.Win.Forms.Settings;
using TELLAVEL.Databases.Objects;
using TELLAVEL.Databases.Interfaces;

namespace TELLAVEL.GoodSql
{
    public partial class MainForm : FormBase
    {
        /// <summary>
        /// True only while a label edit that HandleBeforeLabelEdit let go ahead is open;
        /// HandleAfterLabelEdit clears it first thing.
        /// </summary>
        private bool _labelEditActive;
        /// <summary>
        /// Null until the first ObjectsGoto, which creates it; the children of its Current node
        /// fill the list view.
        /// </summary>
        private HistoryPath<History> _objectsHistory;
        /// <summary>
        /// Set by ShowNodeContextMenu just before a menu opens. PerformForContextMenuNode and its
        /// async twin read it and reset it to null, so each menu command acts on that node once.
        /// </summary>
        private TreeNode _contextMenuNode;
        private ConnectForm _connectForm;
        private FindReplaceForm _findReplaceForm;
        private OpenFileDialog _ofd;

        private DateTime _lastKeyPress;
        private DateTime _lastStateSave;
        /// <summary>
        /// Cleared by RefreshListViewContents each time it rebuilds the list.
        /// </summary>
        private bool _listViewContentsStale;
        private ConnectionString _currentServer;
        private int? _currentTooltipTabIndex;

        TELLAVEL.GoodSql.Controls.UserControlBase _tabsContextMenuUC;
        SingleObjectForm _sofOptions;

        private readonly KeyboardProcessor<Command.Global> _keyboardProcessorGlobal;
        private readonly KeyboardProcessor<Command.Objects> _keyboardProcessorObjects;

        private SplitContainer sc;
        private TreeViewEx tvConnections;
        private ListViewEx lv;
        private ColumnHeader chName;
        private ColumnHeader chSchema;
        private MenuStripEx menuMain;
        private TabControlEx tcTabs;
        private TabPage tpObjects;
        private ContextMenuStrip cmConnection;
        private ToolStripMenuItem miConnectionProperties;
        private ToolStripMenuItem miConnectionDelete;
        private ContextMenuStrip cmTable;
        private ToolStripMenuItem miTableDesign;
        private ToolStripMenuItem miTableEdit;
        private ToolStripMenuItem miTableScript;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem miTableRename;
        private ToolStripMenuItem miTableDelete;
        private ImageList ilIcons;
        private ContextMenuStrip cmStoredProc;
        private ToolStripMenuItem miStoredProcModify;
        private ContextMenuStrip cmFunctionScalar;
        private ToolStripMenuItem miFunctionScalarModify;
        private ContextMenuStrip cmFunctionTable;
        private ToolStripMenuItem miFunctionTableModify;
        private ToolStripMenuItem miOptions;
        private ContextMenuStrip cmStoredProcs;
        private ToolStripMenuItem miStoredProcsNew;
        private ToolStripEx tsObjects;
        private ToolStripButton btnBack;
        private ToolStripButton btnForward;
        private ToolStripButton btnUp;
        private ToolStripDropDownButton ddbView;
        private ContextMenuStrip cmObjectsView;
        private ToolStripMenuItem miViewList;
        private ToolStripMenuItem miViewDetails;
        private ToolStripButton btnRefresh;
        private ContextMenuStrip cmDatabases;
        private ToolStripMenuItem miDatabasesNew;
        private ContextMenuStrip cmTables;
        private ToolStripMenuItem miTablesNew;
        private ToolStripMenuItem miTableScriptCreate;
        private ToolStripMenuItem miTableScriptSelect;
        private ToolStripMenuItem miTableScriptInsert;
        private ToolStripMenuItem miTableScriptDrop;
        private ToolStripMenuItem miTableScriptDropCreate;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem miTableScriptUpdate;
        private ToolStripMenuItem miTableScriptDelete;
        private ToolStripMenuItem miStoredProcDelete;
        private ContextMenuStrip cmUsers;
        private ToolStripMenuItem miUsersNew;
        private ScriptToCM cmScriptTo;
        private ToolStripMenuItem miStoredProcExecute;
        private ToolStripTextBox tbSearch;
        private ToolStripSeparator toolStripSeparator4;
        private ContextMenuStrip cmUser;
        private ToolStripMenuItem miUserRename;
        private ToolStripMenuItem miUserDelete;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem miUserProperties;
        private ToolStripMenuItem miUserScript;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripMenuItem miStoredProcRename;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripMenuItem miCreate;
        private ToolStripMenuItem miDrop;
        private ToolStripMenuItem miDropAndCreate;
        private ContextMenuStrip cmDatabase;
        private ToolStripMenuItem miDatabaseScript;
        private ToolStripMenuItem miDatabaseScriptCreate;
        private ToolStripMenuItem miDatabaseScriptDrop;
        private ToolStripMenuItem miDatabaseScriptDropCreate;
        private ToolStripSeparator toolStripSeparator9;
        private ToolStripMenuItem miDatabaseRename;
        private ToolStripMenuItem miDatabaseDelete;
        private ToolStripSeparator toolStripSeparator10;
        private ToolStripMenuItem miDatabaseProperties;
        private ToolStripMenuItem miDatabaseBackup;
        private ToolStripSeparator toolStripSeparator11;
        private ToolStripMenuItem miDatabasesRestore;
        private ContextMenuStrip cmTrigger;
        private ToolStripMenuItem miTriggerRename;
        private ToolStripMenuItem miTriggerDelete;
        private ToolStripSeparator toolStripSeparator12;
        private ToolStripMenuItem miTriggerModify;
        private ContextMenuStrip cmView;
        private ToolStripMenuItem miViewRename;
        private ToolStripMenuItem miViewDelete;
        private ToolStripSeparator toolStripSeparator8;
        private ToolStripMenuItem miViewScript;
        private ToolStripMenuItem miViewScriptCreate;
        private ToolStripMenuItem miViewScriptDrop;
        private ToolStripMenuItem miViewScriptDropCreate;
        private ToolStripSeparator toolStripSeparator26;
        private ToolStripMenuItem miViewModify;
        private ContextMenuStrip cmSynonym;
        private ToolStripMenuItem miSynonymRename;
        private ToolStripMenuItem miSynonymDelete;
        private ToolStripSeparator toolStripSeparator13;
        private ToolStripMenuItem miSynonymModify;
        private ContextMenuStrip cmViews;
        private ToolStripMenuItem miViewsNew;
        private ContextMenuStrip cmSchema;
        private ToolStripMenuItem miSchemaDelete;
        private ContextMenuStrip cmTreeView;
        private ToolStripMenuItem miTreeViewNewFolder;
        private ToolStripMenuItem miTreeViewNewConnection;
        private ToolStripMenuItem miConnectionRename;
        private ToolStripSeparator toolStripSeparator15;
        private ContextMenuStrip cmFolder;
        private ToolStripMenuItem miFolderNewFolder;
        private ToolStripMenuItem miFolderNewConnection;
        private ToolStripSeparator toolStripSeparator14;
        private ToolStripMenuItem miFolderRename;
        private ToolStripMenuItem miFolderDelete;
        private ContextMenuStrip cmAny;
        private ToolStripSeparator sepStartRenameDelete;
        private ToolStripSeparator sepStartProperties;
        private ContextMenuStrip cmSchemas;
        private ToolStripMenuItem miSchemasNew;
        private ToolStripMenuItem miFunctionTableExecute;
        private ToolStripSeparator toolStripSeparator16;
        private ToolStripMenuItem miFunctionTableRename;
        private ToolStripMenuItem miFunctionTableDelete;
        private ToolStripSeparator toolStripSeparator17;
        private ContextMenuStrip cmFunctionsScalar;
        private ToolStripMenuItem miFunctionsScalarNew;
        private ContextMenuStrip cmFunctionsTable;
        private ToolStripMenuItem miFunctionsTableNewMultiStatement;
        private ToolStripMenuItem miFunctionsTableNewInline;
        private ToolStripMenuItem miFunctionScalarExecute;
        private ToolStripSeparator toolStripSeparator18;
        private ToolStripMenuItem miFunctionScalarRename;
        private ToolStripMenuItem miFunctionScalarDelete;
        private ToolStripSeparator toolStripSeparator19;
        private System.Windows.Forms.Timer tmrAutoSave;
        private ToolStripMenuItem miFile;
        private ToolStripMenuItem miFileOpen;
        private ToolStripMenuItem miFileSave;
        private ToolStripMenuItem miFileSaveAs;
        private ToolStripMenuItem miFileSaveAll;
        private ToolStripMenuItem miFileRecentFiles;
        private ToolStripMenuItem miNew;
        private ToolStripMenuItem miNewConnection;
        private ToolStripMenuItem miNewSchemaComparison;
        private ToolStripMenuItem miNewDataComparison;
        private ContextMenuStrip cmTabs;
        private ToolStripMenuItem miTabsClose;
        private ToolStripMenuItem miTabsCloseAllButThis;
        private ToolStripMenuItem miTabsCloseAll;
        private ToolStripMenuItem miViewEdit;
        private ToolStripSeparator toolStripSeparator20;
        private ContextMenuStrip cmJob;
        private ToolStripMenuItem miJobProperties;
        private ToolStripMenuItem miJobStartFrom;
        private ToolStripMenuItem miJobStop;
        private ToolStripMenuItem miJobEnableDisable;
        private ToolStripMenuItem miJobScript;
        private ToolStripSeparator toolStripSeparator21;
        private ToolStripMenuItem miJobRename;
        private ToolStripMenuItem miJobDelete;
        private ToolStripSeparator toolStripSeparator22;
        private ToolStripMenuItem miJobHistory;
        private ToolStripMenuItem miJobScriptDropCreate;
        private ToolStripMenuItem miJobScriptCreate;
        private ToolStripMenuItem miJobScriptDrop;
        private ContextMenuStrip cmAgent;
        private ToolStripMenuItem miAgentStartStop;
        private TabControl tcTree;
        private TabPage tpConnections;
        private TabPage tpServer;
        private TreeViewEx tvServer;
        private ToolStripMenuItem miFunctionTableScript;
        private ToolStripMenuItem miFunctionTableScriptCreate;
        private ToolStripMenuItem miFunctionTableScriptDrop;
        private ToolStripMenuItem miFunctionTableScriptDropCreate;
        private ToolStripSeparator toolStripSeparator23;
        private ToolStripMenuItem miFunctionScalarScriptSelect;
        private ToolStripMenuItem miFunctionScalarScript;
        private ToolStripMenuItem miFunctionScalarScriptCreate;
        private ToolStripMenuItem miFunctionScalarScriptDrop;
        private ToolStripMenuItem miFunctionScalarScriptDropCreate;
        private ToolStripSeparator toolStripSeparator24;
        private ToolStripMenuItem miStoredProcScript;
        private ToolStripMenuItem miStoredProcScriptCreate;
        private ToolStripMenuItem miStoredProcScriptDrop;
        private ToolStripMenuItem miStoredProcScriptDropCreate;
        private ToolStripSeparator toolStripSeparator25;
        private ToolStripMenuItem miTriggerScriptDropCreate;
        private ToolStripMenuItem miTriggerScript;
        private ToolStripMenuItem miTriggerScriptCreate;
        private ToolStripMenuItem miTriggerScriptDrop;
        private ToolStripSeparator toolStripSeparator27;
        private ContextMenuStrip cmJobs;
        private ToolStripMenuItem miJobsNew;
        private ContextMenuStrip cmJobStep;
        private ToolStripMenuItem miJobStepStart;
        private ContextMenuStrip cmJobScript;
        private ToolStripMenuItem miJobScriptById;
        private ToolStripMenuItem miJobScriptByName;
        private ToolStripMenuItem miJobStart;
        private ColumnHeader chCreateDT;
        private ColumnHeader chAlterDT;
        private ContextMenuStrip cmTriggers;
        private ToolStripMenuItem miTriggersNew;
        private ContextMenuStrip cmLinkedServer;
        private ToolStripMenuItem miLinkedServerRename;
        private ToolStripMenuItem miLinkedServerDelete;
        private ToolStripSeparator toolStripSeparator29;
        private ToolStripMenuItem miLinkedServerScript;
        private ToolStripMenuItem miLinkedServerScriptCreate;
        private ToolStripMenuItem miLinkedServerScriptDrop;
        private ToolStripMenuItem miLinkedServerScriptDropCreate;
        private ToolStripMenuItem miLinkedServerProperties;
        private ContextMenuStrip cmLinkedServers;
        private ToolStripMenuItem miLinkedServersNew;

        /// <summary>
        /// Passes the prefix "ProcessCommand_" and the command to FlowHelper.CallEnumMethod, whose
        /// callback invokes the Action it resolves. The methods in the region below carry that
        /// prefix followed by a command's name, such as ProcessCommand_SaveAll.
        /// </summary>
        void ProcessCommand(Command.Global command) => FlowHelper.CallEnumMethod<MainForm, Command.Global, Action>(this, "ProcessCommand_", command, action => action(), null);

        #region ProcessCommand_...
        void ProcessCommand_NewQuery()
        {
            // With no node, AddQueryTab connects to the connection of the connections tree's
            // selected node, if there is one, before the new file starts.
            AddQueryTab().NewFile();
        }

        void ProcessCommand_CloseTab()
        {
            // Does nothing when no user control tab is selected.
            SelectedUserControl?.ProcessCommand_Close();
        }

        void ProcessCommand_NextTab()
        {
            // Wraps past the last tab: with 4 tabs and index 3, (3 + 1) % 4 = 0.
            tcTabs.SelectedIndex = (tcTabs.SelectedIndex + 1) % tcTabs.TabPages.Count;
        }

        void ProcessCommand_PreviousTab()
        {
            // Adding Count before subtracting 1 keeps the operand non-negative: from index 0 with
            // 4 tabs, (0 + 4 - 1) % 4 = 3.
            tcTabs.SelectedIndex = ((tcTabs.SelectedIndex + tcTabs.TabPages.Count - 1) % tcTabs.TabPages.Count);
        }

        void ProcessCommand_Save()
        {
            SelectedUserControl?.ProcessCommand_Save();
        }

        void ProcessCommand_SaveAs()
        {
            SelectedUserControl?.ProcessCommand_SaveAs();
        }

        void ProcessCommand_SaveAll()
        {
            // Only modified tabs are saved, each through its own user control's save command.
            foreach (var userControl in ModifiedTabs.Select(tab => tab.GetUserControl()))
            {
                userControl.ProcessCommand_Save();
            }
        }

        void ProcessCommand_OpenFocusTreeViewConnections()
        {
            // The tab page is selected first because a control on a hidden page cannot take the
            // focus.
            tcTree.SelectedTab = tpConnections;
            tvConnections.Focus();
        }

        void ProcessCommand_OpenFocusTreeViewServer()
        {
            tcTree.SelectedTab = tpServer;
            tvServer.Focus();
        }

        void ProcessCommand_OpenFocusListView()
        {
            // Index 0 is taken to be the page that holds the list view.
            tcTabs.SelectedIndex = 0;
            lv.Focus();
        }

        void ProcessCommand_OpenFile()
        {
            // for some stupid reason this property isn't set in the dialogue itself, so set it here
            if (!string.IsNullOrEmpty(OpenFileDialog.FileName))
            {
                // Opens the dialog in the folder of the file picked last time and clears the name
                // box.
                OpenFileDialog.InitialDirectory = Path.GetDirectoryName(OpenFileDialog.FileName);
                OpenFileDialog.FileName = "";
            }
            if (OpenFileDialog.ShowDialog() == DialogResult.OK)
            {
                // The folder of the first chosen file is stored in the settings and saved at once.
                // Every chosen file is then opened in turn, and because OpenFile catches its own
                // errors, one bad file does not stop the rest.
                SettingsProvider<Settings>.Settings.LastFileFolderPath = Path.GetDirectoryName(OpenFileDialog.FileNames[0]);
                SettingsProvider.Save(SettingsStorageMode.Default);
                foreach (var fileName in OpenFileDialog.FileNames) OpenFile(fileName);
            }
        }

        private void OpenFile(string filePath)
        {
            try
            {
                // The extension is lowercased, so ".SQL" matches as well. Other extensions match
                // no case, and nothing opens and no message appears.
                switch (Path.GetExtension(filePath).ToLower())
                {
                    case ".sql":
                        AddQueryTab().EditFile(filePath);
                        break;
                    case ".gsqlsc":
                        // A ".gsqlsc" file opens in a schema comparison tab.
                        var compareSchemaUC = AddTab<CompareSchemaUC>();
                        compareSchemaUC.Edit(filePath);
                        break;
                }
            }
            catch (Exception ex)
            {
                // The error is reported here and not rethrown, so the caller's loop continues.
                ExceptionForm.One.ShowDialog(ex, "Error occurred while opening file.");
            }
        }

        void ProcessCommand_Close()
        {
            Close();
        }

        void ProcessCommand_Find()
        {
            // Prefills the search text only when the selected tab is a QueryUC whose query box has
            // the focus and whose selection is a single line (no "\n"); in every other case it
            // passes null.
            var textToFind = (SelectedUserControl as QueryUC) is { } queryUC && !queryUC.QueryBox.SelectedText.Contains("\n") && queryUC.QueryBox.Focused ? queryUC.QueryBox.SelectedText : null;
            FindReplaceForm.Show(textToFind, this);
        }

        void ProcessCommand_FindNext()
        {
            // The form is passed as owner so the search acts on this window's tabs.
            FindReplaceForm.FindNext(this);
        }

        void ProcessCommand_FindReverse()
        {
            FindReplaceForm.FindReverse(this);
        }
        #endregion

        /// <summary>
        /// Refresh is awaited because it loads the node's children; the other object commands run
        /// synchronously.
        /// </summary>
        async Task ProcessCommand(Command.Objects command)
        {
            switch (command)
            {
                case Command.Objects.Rename:
                    ProcessCommand_Rename();
                    break;
                case Command.Objects.Delete:
                    ProcessCommand_Delete();
                    break;
                case Command.Objects.Refresh:
                    await ProcessCommand_Refresh();
                    break;
                case Command.Objects.GoUp:
                    ProcessCommand_GoUp();
                    break;
                case Command.Objects.GoBack:
                    ProcessCommand_GoBack();
                    break;
                case Command.Objects.GoForward:
                    ProcessCommand_GoForward();
                    break;
                case Command.Objects.Execute:
                    ProcessCommand_Execute();
                    break;
            }
        }

        #region ProcessCommand_...
        private void ProcessCommand_Rename()
        {
            TreeNode node;
            Object selectedObject;
            // The target is found by focus, in order: the connections tree, then the server tree,
            // then the list view, where the first selected item is used and an empty selection
            // ends the command.
            if (tvConnections.ContainsFocus)
            {
                node = tvConnections.SelectedNode;
                selectedObject = node;
            }
            else if (tvServer.ContainsFocus)
            {
                node = tvServer.SelectedNode;
                selectedObject = node;
            }
            else
            {
                if (lv.SelectedItems.Count == 0) return;
                var listViewItem = lv.SelectedItems[0];
                node = listViewItem.GetNode();
                selectedObject = listViewItem;
            }
            NodeTag tag = node.GetTag();
            // Only starts the in-place edit; HandleAfterLabelEdit, which accepts either a tree
            // node or a list view item, applies the typed name.
            if (selectedObject is TreeNode) ((TreeNode)selectedObject).BeginEdit();
            else ((ListViewItem)selectedObject).BeginEdit();
        }

        private async Task ProcessCommand_Refresh()
        {
            TreeNode node;
            
            // Takes the focused tree's selected node, otherwise the node shown in the Objects
            // list; before any ObjectsGoto that is null and the command ends.
            if (tvConnections.ContainsFocus)
            {
                node = tvConnections.SelectedNode;
            }
            else if (tvServer.ContainsFocus)
            {
                node = tvServer.SelectedNode;
            }
            else
            {
                node = _objectsHistory?.Current.Node;
            }
            if (node == null) return;
            NodeTag tag = node.GetTag();
            // Marks the node for population again, so EnsurePopulated treats it as not yet loaded
            // even if its children are already there.
            tag.NeedsPopulation = true;
            try
            {
                await EnsurePopulated(node);
                // The list is rebuilt only when the refreshed node is the one it shows. Its top
                // row and selection are saved first because RefreshListViewContents clears every
                // item.
                if (_objectsHistory?.Current.Node == node)
                {
                    int saveTopItemIndex = lv.TopItem != null ? lv.TopItem.Index : -1;
                    var saveSelectedItemTexts = new HashSet<string>(lv.SelectedItems.Cast<ListViewItem>().Select(lvi => lvi.Text));
                    RefreshListViewContents();
                    foreach (ListViewItem lvi in lv.Items)
                    {
                        // Selection is matched by text: if "A" and "C" were selected and "C" no
                        // longer exists after the reload, only "A" is selected again.
                        if (saveSelectedItemTexts.Contains(lvi.Text))
                        {
                            lvi.Selected = true;
                        }
                    }
                    // The scroll position returns only if that index still exists: a top row of 40
                    // with 30 rows left keeps the list's default position.
                    if (saveTopItemIndex != -1 && saveTopItemIndex < lv.Items.Count) lv.TopItem = lv.Items[saveTopItemIndex];
                }
            }
            catch (Exception ex)
            {
                // Load failures are shown here, and the list keeps whatever the failed step left
                // in it.
                ExceptionForm.One.ShowDialog(ex, "Error refreshing");
            }
        }

        void ProcessCommand_GoUp()
        {
            // At a top-level node Parent is null and nothing happens; otherwise the parent becomes
            // a new history entry.
            if (_objectsHistory.Current.Node.Parent != null) ObjectsGoto(_objectsHistory.Current.Node.Parent);
        }

        void ProcessCommand_GoBack()
        {
            // Moves back in the history and discards the out value; any view update is left to the
            // CurrentChanged subscription made in ObjectsGoto.
            _objectsHistory.Back(out _);
        }

        void ProcessCommand_GoForward()
        {
            _objectsHistory.Forward(out _, null);
        }
        #endregion
        #region Utility
        private void UpdateFilesMRU()
        {
            // Rebuilds the Recent Files submenu from the saved paths, and each item's Tag carries
            // its path for the shared click handler.
            miFileRecentFiles.DropDownItems.Clear();
            foreach (string filePath in SettingsProvider<FileSavingManagerUserSettings>.Settings.RecentFilePaths)
            {
                ToolStripMenuItem toolStripMenuItem = new ToolStripMenuItem(filePath) { Tag = filePath };
                toolStripMenuItem.Click += new EventHandler(miFileRecentFilesItem_Click);
                miFileRecentFiles.DropDownItems.Add(toolStripMenuItem);
            }
        }

        private void ShowNewConnectionForm(IList<TreeItemBase> items, TreeNodeCollection nodes)
        {
            // A null result means the form was cancelled, and nothing changes.
            Connection connection = ConnectForm.New();
            if (connection != null)
            {
                // The connection is added to the item list and the settings are saved before its
                // node is created, so the tree never shows a connection the settings lack.
                items.Add(connection);
                SettingsProvider.Save(SettingsStorageMode.Default);
                TreeNode node = CreateNode(connection, true);
                nodes.Add(node);
                node.Expand();
            }
        }

        private void ModifyProgObject<TObject>(ToolStripItem toolStripMenuItem) where TObject : ProgObjectBase, new()
        {
            // Opens a query tab on the node's server and database with the object read again
            // together with its text.
            PerformForContextMenuNode(node => AddQueryTab(node).Edit(GetNodeProgObject<TObject>(node)));
        }

        private void ObjectsGoto(TreeNode node)
        {
            // The first call creates the history with this node as its only entry and subscribes
            // to CurrentChanged. Because the constructor does not go through Goto, the handler is
            // called once by hand so the view shows that first node. Later calls add an entry
            // through Goto.
            if (_objectsHistory == null)
            {
                _objectsHistory = new HistoryPath<History>(new History { Node = node });
                _objectsHistory.CurrentChanged += new EventHandler(_objectsHistory_CurrentChanged);
                _objectsHistory_CurrentChanged(_objectsHistory, EventArgs.Empty);
            }
            else
            {
                _objectsHistory.Goto(new History { Node = node });
            }
        }

        private void DoOutputScriptTo(string script, ScriptTo scriptTo, TreeNode node)
        {
            switch (scriptTo)
            {
                case ScriptTo.Clipboard:
                    // Stored as Unicode text so pasting keeps any non-ASCII names.
                    Clipboard.SetData(DataFormats.UnicodeText, script);
                    break;
                case ScriptTo.QueryTab:
                    // When a node is given, or the tab has no context connection string, the
                    // script goes to a query tab on the node's server or the selected connection.
                    var context = node == null ? SelectedUserControl : null; // a tab's script (a comparison's, a query's INSERTs) goes to that tab's server and database
                    QueryUC queryUC;
                    if (context?.ContextConnectionString is ConnectionString connectionString)
                    {
                        queryUC = AddTab<QueryUC>();
                        // The tab's own editor, connection string and database are reused, so the
                        // script runs where its source tab points.
                        queryUC.Connect(context.DatabaseEditor, connectionString, context.ContextDatabase);
                    }
                    else
                        queryUC = AddQueryTab(node);
                    queryUC.Edit(script);
                    break;
            }
        }

        private void ShowNodeContextMenu(TreeNode node, Control container, Point location)
        {
            if (node.GetTag() is NodeTag tag)
            {
                // Finds, by reflection over non-public instance fields, the field named "cm" plus
                // the node type, e.g. NodeType.Table gives cmTable. A type with no such field
                // shows no menu.
                if (GetType().GetField($"cm{tag.Type}", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(this) is ContextMenuStrip contextMenuStrip)
                {
                    // Calls the per-type ShowNodeContextMenu_ method with the node, for that
                    // type's menu items, before the menu appears.
                    FlowHelper.CallEnumMethod<MainForm, NodeType, Action<TreeNode>>(this, "ShowNodeContextMenu_", tag.Type, action => action(node), n => { });
                    _contextMenuNode = node; // available as needed for menu items
                    // The click point is relative to the container, so the container's offset
                    // within the form is added to place the menu at the form's coordinates.
                    contextMenuStrip.Show(this, container.GetLocationRelativeTo(this) + new Size(location));
                }
            }
        }

        private void PerformForContextMenuNode(Action<TreeNode> action)
        {
            // Does nothing when no menu node is stored.
            if (_contextMenuNode == null) return;
            try
            {
                // Any failure is shown in the error form instead of escaping the menu click.
                action(_contextMenuNode);
            }
            catch (Exception ex)
            {
                ExceptionForm.Show(ex, " while performing a command.");
            }
            finally
            {
                // Clearing in finally keeps a later command from acting on a stale node, even
                // after a failure.
                _contextMenuNode = null;
            }
        }

        async Task PerformForContextMenuNodeAsync(ActionAsync<TreeNode> action)
        {
            if (_contextMenuNode == null) return;
            try
            {
                // Awaiting inside the try keeps the node set until the async work ends and routes
                // its exceptions to the error form.
                await action(_contextMenuNode);
            }
            catch (Exception ex)
            {
                ExceptionForm.Show(ex, " while performing a command.");
            }
            finally
            {
                _contextMenuNode = null;
            }
        }
        #endregion

        #region Nodes

        /// <summary> The connection of the node's server: its own, or its nearest ancestor's. </summary>
        private static Connection GetNodeConnection(TreeNode node)
            => node?.SelectUpTree(n => n.Parent).Select(n => n.GetTag()?.Data).OfType<Connection>().FirstOrDefault();

        /// <summary> The database the node stands in, if any. </summary>
        private static Database GetNodeDatabase(TreeNode node)
            => node?.SelectUpTree(n => n.Parent).Select(n => n.GetTag()?.Data).OfType<Database>().FirstOrDefault();

        /// <summary> The object the node stands for. </summary>
        private static T GetNodeObject<T>(TreeNode node) => (T)node.GetTag().Data;

        /// <summary> The database editor of the node's server. </summary>
        private static TELLAVEL.GoodSql.Data.Interfaces.IDatabaseEditor GetNodeDatabaseEditor(TreeNode node) => GetDatabaseEditor(GetNodeConnection(node).Type);

        /// <summary> The node's programmable object, read again with its text. </summary>
        private static T GetNodeProgObject<T>(TreeNode node) where T : ProgObjectBase, new()
            => GetNodeDatabaseEditor(node).GetProgObject(GetNodeConnection(node).String, GetNodeDatabase(node), GetNodeObject<T>(node));

        /// <summary> The node's job, read again with its steps and schedules. </summary>
        private static Job GetNodeJob(TreeNode node)
            => GetNodeDatabaseEditor(node).GetJobs().GetJob(GetNodeConnection(node).String, GetNodeObject<Job>(node));

        /// <summary> The node's table, read again with its columns, keys, indexes and constraints. </summary>
        private static Table GetNodeTable(TreeNode node)
            => GetNodeDatabaseEditor(node).GetTable(GetNodeConnection(node).String, GetNodeDatabase(node), GetNodeObject<Table>(node));

        /// <summary> The items of the folder node, or of the tree's top when the node is null. </summary>
        private IList<TreeItemBase> GetFolderItems(TreeNode folderNode) => folderNode == null ? UserSettings.Items : ((TreeFolder)folderNode.GetTag().Data).Items;

        /// <summary> The node the object commands act on: the list view's selected item where it has the focus, else the focused tree's selected node. </summary>
        private TreeNode GetCommandNode()
            => lv.ContainsFocus ? (lv.SelectedItems.Count == 1 ? lv.SelectedItems[0].GetNode() : null) : tvServer.ContainsFocus ? tvServer.SelectedNode : tvConnections.SelectedNode;

        /// <summary> Runs the script on the node's server, in the node's database. </summary>
        private void RunScript(TreeNode node, string script)
        {
            var connection = GetNodeConnection(node);
            // The database is null for a node with no Database at or above it, e.g. a server node,
            // and then the script runs without one. The reader's result is not used.
            GetDatabaseEditor(connection.Type).ExecuteReader(connection.String, GetNodeDatabase(node), script);
        }

        /// <summary> A new query tab, on the server and database of the node (of the selected connection when no node is given). </summary>
        private QueryUC AddQueryTab(TreeNode node = null)
        {
            // The tab is added even when no connection is found and is then left unconnected.
            var queryUC = AddTab<QueryUC>();
            node ??= tvConnections.SelectedNode;
            // GetNodeConnection returns null for a null node or one with no Connection up its
            // chain, such as a folder.
            if (GetNodeConnection(node) is Connection connection)
                queryUC.Connect(connection, GetNodeDatabase(node));
            return queryUC;
        }

        /// <summary> Shows the children of the Objects tab's node that contain the search text. </summary>
        private void RefreshListViewContents()
        {
            // Items are cleared and refilled between BeginUpdate and EndUpdate, so the list
            // repaints once.
            _listViewContentsStale = false;
            lv.BeginUpdate();
            lv.Items.Clear();
            var node = _objectsHistory?.Current.Node;
            if (node != null)
            {
                // A null search becomes "", which every name contains, so all children show. A
                // search of "ord" shows "Orders" and "dbo.Reorder" because case is ignored.
                var search = _objectsHistory.Current.Search ?? "";
                foreach (TreeNode child in node.Nodes)
                    if (child.Text.IndexOf(search, StringComparison.InvariantCultureIgnoreCase) >= 0)
                        lv.Items.Add(new ListViewItem(child.Text) { Tag = child, ImageKey = child.ImageKey });
            }
            lv.EndUpdate();
        }

        private void HandleBeforeLabelEdit(TreeNode node, ref bool cancel)
        {
            // Cancels unless the node has a tag and its type allows renaming; the flag is raised
            // only for edits that go ahead.
            cancel = node?.GetTag() is not NodeTag tag || !tag.Type.CanBeRenamed();
            _labelEditActive = !cancel;
        }

        /// <summary> Renames what the node (or list view item) stands for: a folder or connection in the settings, a server object by its rename script. </summary>
        private void HandleAfterLabelEdit(object item, string label, bool cancel)
        {
            _labelEditActive = false;
            var listViewItem = item as ListViewItem;
            // A list view item is mapped to its node; otherwise the item is the tree node itself.
            var node = listViewItem?.GetNode() ?? (TreeNode)item;
            var tag = node.GetTag();
            // A cancelled, empty or unchanged label runs no script and saves nothing.
            if (cancel || string.IsNullOrEmpty(label) || label == node.Text)
            {
                HandleAfterLabelEdit_Cancel(node, listViewItem, tag);
                return;
            }
            try
            {
                switch (tag.Data)
                {
                    // This case must stay before TreeItemBase, which a Connection also is, since
                    // connections are kept in TreeItemBase lists.
                    case Connection connection:
                        connection.Name = label;
                        SettingsProvider.Save();
                        // Queued because the tree applies the typed label after this handler
                        // returns and would overwrite an immediate change. The node then shows
                        // GetNodeText's form of the name, not the raw label set below.
                        BeginInvoke(new Action(() => node.Text = GetNodeText(connection)));
                        break;
                    case TreeItemBase treeItem:
                        // Folders and other settings items only change in the settings, with no
                        // script.
                        treeItem.Name = label;
                        SettingsProvider.Save();
                        break;
                    case Job job:
                        // The save script is built by comparing the job with a copy that carries
                        // only the new name. The in-memory name changes only after the script
                        // succeeds.
                        RunScript(node, GetDatabaseEditor(GetNodeConnection(node).Type).GetJobs().GetJobSaveScript(job, new Job(job) { Name = label }, new JobCompareOptions()));
                        job.Name = label;
                        break;
                    case Database database:
                        // Run from the parent node: passing the database node would make
                        // GetNodeDatabase find that database and run the script inside it.
                        RunScript(node.Parent, GetDatabaseRenameScript(database, label)); // on the server: a database in use cannot be renamed
                        database.Name = label;
                        break;
                    case User user:
                        // As with the other server objects, the script runs first, so a failure
                        // leaves the object's name unchanged.
                        RunScript(node, GetDatabaseEditor(GetNodeConnection(node).Type).GetRenameScript(user, label));
                        user.Name = label;
                        break;
                    case SecureObjectBase obj:
                        RunScript(node, GetDatabaseEditor(GetNodeConnection(node).Type).GetRenameScript(obj, label));
                        obj.Name = label;
                        break;
                }
                // Reached only when nothing above threw; the node and the list row both take the
                // new name.
                node.Text = label;
                if (listViewItem != null)
                    listViewItem.Text = label;
            }
            catch (Exception ex)
            {
                // the name before the edit comes back once the tree has taken the typed one, that is after this returns (the error form's own loop would come first)
                var text = tag.Data is Connection c ? GetNodeText(c) : node.Text;
                BeginInvoke(new Action(() =>
                {
                    if (listViewItem != null)
                        listViewItem.Text = text;
                    else
                        node.Text = text;
                    ExceptionForm.Show(ex, " while renaming.");
                }));
            }
        }

        private static string GetDatabaseRenameScript(Database database, string newName)
            => $"EXEC sp_rename N'{database.Name.Replace("'", "''")}', N'{newName.Replace("'", "''")}', 'DATABASE';";

        /// <summary> Deletes what the selected node stands for, after asking: a folder or connection from the settings, a server object by its drop script. </summary>
        private void ProcessCommand_Delete()
        {
            // In the list view exactly one selected item is needed; otherwise GetCommandNode gives
            // null and the command ends.
            var node = GetCommandNode();
            if (node?.GetTag() is not NodeTag tag || !tag.Type.CanBeDeleted())
                return;
            // No is the default button, so pressing Enter declines the delete.
            if (MessageBox.Show(this, $"Delete {tag.Type} '{node.Text}'?", "Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                return;
            try
            {
                if (tag.Data is TreeItemBase item)
                {
                    // A folder or connection is removed from its parent folder's list, or from the
                    // top list when the node has no parent, and the settings are saved.
                    GetFolderItems(node.Parent).Remove(item);
                    SettingsProvider.Save();
                }
                else
                {
                    var editor = GetDatabaseEditor(GetNodeConnection(node).Type);
                    // A database is dropped from its server's node and every other object from its
                    // own node. The switch picks the drop script by the data's type, and any other
                    // type throws, which the catch below reports.
                    RunScript(tag.Data is Database ? node.Parent : node, tag.Data switch
                    {
                        Table table => editor.GetTableDropScript(table),
                        ProgObjectBase progObject => editor.GetProgObjectDropScript(progObject),
                        Schema schema => editor.GetSchemaDropScript(schema),
                        User user => editor.GetUserDropScript(user),
                        LinkedServer linkedServer => editor.GetLinkedServerDropScript(linkedServer),
                        Job job => editor.GetJobs().GetJobDropScript(job, JobReferenceMode.Id),
                        Database database => $"DROP DATABASE [{database.Name.Replace("]", "]]")}];",
                        _ => throw new NotSupportedException($"{tag.Type} cannot be deleted."),
                    });
                }
                // The node goes only after the script or the settings save succeeded. The list is
                // rebuilt because the deleted node may have been one of its rows.
                node.Remove();
                if (_objectsHistory != null)
                    RefreshListViewContents();
            }
            catch (Exception ex)
            {
                ExceptionForm.Show(ex, " while deleting.");
            }
        }

        /// <summary> Opens a query tab that executes the selected procedure or function, with a placeholder for each parameter its header declares. </summary>
        private void ProcessCommand_Execute()
        {
            var node = GetCommandNode();
            if (node?.GetTag() is not NodeTag tag || !tag.Type.CanBeExecuted())
                return;
            var name = GetDatabaseEditor(GetNodeConnection(node).Type).GetSchemaQualifiedName((SecureObjectBase)tag.Data);
            // The object is read again from the server to get its current text.
            var text = tag.Type == NodeType.StoredProc ? GetNodeProgObject<StoredProc>(node).Text : GetNodeProgObject<Function>(node).Text;
            // The header is the text before the first whole-word AS or RETURNS, ignoring case, so
            // variables in the body are not taken as parameters.
            var header = System.Text.RegularExpressions.Regex.Split(text ?? "", @"\bAS\b|\bRETURNS\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase)[0];
            // Each match is "@name type", with an optional parenthesised size. For "CREATE
            // PROCEDURE dbo.P @Id int, @Name nvarchar(50) AS ..." it yields Id with "<Id, int,>"
            // and Name with "<Name, nvarchar(50),>".
            var parameters = System.Text.RegularExpressions.Regex.Matches(header, @"@(\w+)\s+(\w+(?:\s*\([^)]*\))?)").Cast<System.Text.RegularExpressions.Match>()
                .Select(m => (Name: m.Groups[1].Value, Value: $"<{m.Groups[1].Value}, {m.Groups[2].Value},>")).ToList();
            // With the example above a procedure gives "EXEC name @Id = <Id, int,>, @Name = <Name,
            // nvarchar(50),>". A table function gives "SELECT * FROM name(...)", and any other
            // executable type gives a scalar "SELECT name(...)".
            AddQueryTab(node).Edit(tag.Type switch
            {
                NodeType.StoredProc => $"EXEC {name} {string.Join(", ", parameters.Select(p => $"@{p.Name} = {p.Value}"))}",
                NodeType.FunctionTable => $"SELECT * FROM {name}({string.Join(", ", parameters.Select(p => p.Value))})",
                _ => $"SELECT {name}({string.Join(", ", parameters.Select(p => p.Value))})",
            });
        }

        private void miFolderNewConnection_Click(object sender, EventArgs e)
        {
            // The new connection goes into the clicked folder's item list and under that folder's
            // node.
            PerformForContextMenuNode(node => ShowNewConnectionForm(GetFolderItems(node), node.Nodes));
        }

        private void tvConnections_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // Only folders and connections can be dragged. The data carries the settings item and
            // the node's index path from the tree's roots.
            if (e.Item is TreeNode node && node.GetTag()?.Data is TreeItemBase item)
                tvConnections.DoDragDrop(new DataObject(typeof(DraggedNodeInfo).FullName, new DraggedNodeInfo { Item = item, IndexPath = node.GetIndexPath() }), DragDropEffects.Move | DragDropEffects.Copy);
        }

        /// <summary> Moves (or, with Ctrl, copies) the dragged folder or connection into the folder dropped on, or to the top; the settings follow. </summary>
        private void tvConnections_DragDrop(object sender, DragEventArgs e)
        {
            // Data that is not a dragged node, such as dropped files, goes to the form's
            // OnDragDrop.
            if (e.Data.GetData(typeof(DraggedNodeInfo).FullName) is not DraggedNodeInfo info)
            {
                OnDragDrop(e);
                return;
            }
            // The drop point is moved into the tree's coordinates by subtracting the tree's
            // location; a null target means the top level.
            var target = tvConnections.GetNodeAt(new Point(e.X, e.Y) - new Size(tvConnections.GetLocationRelativeTo(null)));
            // Walks the index path from the roots: [1, 0] gives the first child of the second root
            // node.
            var source = info.IndexPath.Aggregate((TreeNode)null, (n, i) => (n?.Nodes ?? tvConnections.Nodes)[i]);
            // Refuses a drop onto a non-folder, and onto the source or any node below it, which
            // would put a folder inside itself.
            if (target != null && target.GetTag().Type != NodeType.Folder || target != null && target.SelectUpTree(n => n.Parent).Contains(source))
                return;
            if (e.Effect == DragDropEffects.Copy)
            {
                // A copy clones the item, adds it to the target's list and builds its nodes
                // recursively, so a folder's contents come too; the source stays where it was.
                var copy = (TreeItemBase)info.Item.Clone();
                GetFolderItems(target).Add(copy);
                OnLoad_CreateNodes_Recursive(new[] { copy }, target?.Nodes ?? tvConnections.Nodes);
            }
            else
            {
                // A move takes the item out of its old list and the node out of the tree before
                // adding both at the target. The same node object is re-parented, so its children
                // move with it.
                GetFolderItems(source.Parent).Remove(info.Item);
                source.Remove();
                GetFolderItems(target).Add(info.Item);
                (target?.Nodes ?? tvConnections.Nodes).Add(source);
            }
            // The settings are saved after either a copy or a move, so the stored layout matches
            // the tree.
            SettingsProvider.Save();
        }

        #endregion
    }
}
