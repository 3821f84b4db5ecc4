using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading.Tasks;
using System.Windows.Forms;
using TELLAVEL.GoodSql.Controls;
using TELLAVEL.GoodSql.Data;
using TELLAVEL.GoodSql.Enums;
using TELLAVEL.GoodSql.Helpers;
using TELLAVEL.GoodSql.Objects;
using TELLAVEL.GoodSql.Win.Controls;
using TELLAVEL.GoodSql.Win.Forms;
using TELLAVEL.GoodSql.Win.Helpers;
using TELLAVEL.GoodSql.Win.Settings;
using TELLAVEL.GoodSql.Win.Utility;
using MisaZo;
using MisaZo.Delegates;
using MisaZo.Win.Objects;
using MisaZo.Win.Forms;
using MisaZo.Win.Forms.Controls;
using MisaZo.Win.Forms.Forms;
using MisaZo.Win.Settings;
using MisaZo.Extensions;
using MisaZo.Helpers;
using MisaZo.Types;
using MisaZo.Win.Extensions;
using MisaZo.Win.Helpers;
using MisaZo.Win.Utility;
using ColumnHeader = System.Windows.Forms.ColumnHeader;
using TextBox = System.Windows.Forms.TextBox;
using TELLAVEL.GoodSql.Controls.Sql;
using MisaZo.Win.Forms.Settings;
using TELLAVEL.Databases.Objects;
using TELLAVEL.Databases.Interfaces;

namespace TELLAVEL.GoodSql
{
    public partial class MainForm : FormBase
    {
        private bool _labelEditActive;
        private HistoryPath<History> _objectsHistory;
        private TreeNode _contextMenuNode;
        private ConnectForm _connectForm;
        private FindReplaceForm _findReplaceForm;
        private OpenFileDialog _ofd;

        private DateTime _lastKeyPress;
        private DateTime _lastStateSave;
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

        void ProcessCommand(Command.Global command) => FlowHelper.CallEnumMethod<MainForm, Command.Global, Action>(this, "ProcessCommand_", command, action => action(), null);

        #region ProcessCommand_...
        void ProcessCommand_NewQuery()
        {
            AddQueryTab().Edit();
        }

        void ProcessCommand_CloseTab()
        {
            SelectedUserControl?.ProcessCommand_Close();
        }

        void ProcessCommand_NextTab()
        {
            tcTabs.SelectedIndex = (tcTabs.SelectedIndex + 1) % tcTabs.TabPages.Count;
        }

        void ProcessCommand_PreviousTab()
        {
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
            foreach (var userControl in ModifiedTabs.Select(tab => tab.GetUserControl()))
            {
                userControl.ProcessCommand_Save();
            }
        }

        void ProcessCommand_OpenFocusTreeViewConnections()
        {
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
            tcTabs.SelectedIndex = 0;
            lv.Focus();
        }

        void ProcessCommand_OpenFile()
        {
            // for some stupid reason this property isn't set in the dialogue itself, so set it here
            if (!string.IsNullOrEmpty(OpenFileDialog.FileName))
            {
                OpenFileDialog.InitialDirectory = Path.GetDirectoryName(OpenFileDialog.FileName);
                OpenFileDialog.FileName = "";
            }
            if (OpenFileDialog.ShowDialog() == DialogResult.OK)
            {
                SettingsProvider<Settings>.Settings.LastFileFolderPath = Path.GetDirectoryName(OpenFileDialog.FileNames[0]);
                SettingsProvider.Save(SettingsStorageMode.Default);
                foreach (var fileName in OpenFileDialog.FileNames) OpenFile(fileName);
            }
        }

        private void OpenFile(string filePath)
        {
            try
            {
                switch (Path.GetExtension(filePath).ToLower())
                {
                    case ".sql":
                        AddQueryTab().EditFile(filePath);
                        break;
                    case ".gsqlsc":
                        var compareSchemaUC = AddTab<CompareSchemaUC>();
                        compareSchemaUC.Edit(filePath);
                        break;
                }
            }
            catch (Exception ex)
            {
                ExceptionForm.One.ShowDialog(ex, "Error occurred while opening file.");
            }
        }

        void ProcessCommand_Close()
        {
            Close();
        }

        void ProcessCommand_Find()
        {
            var textToFind = (SelectedUserControl as QueryUC) is { } queryUC && !queryUC.QueryBox.SelectedText.Contains("\n") && queryUC.QueryBox.Focused ? queryUC.QueryBox.SelectedText : null;
            FindReplaceForm.Show(textToFind, this);
        }

        void ProcessCommand_FindNext()
        {
            FindReplaceForm.FindNext(this);
        }

        void ProcessCommand_FindReverse()
        {
            FindReplaceForm.FindReverse(this);
        }
        #endregion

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
                var listViewItem = lv.SelectedItems[0];
                node = listViewItem.GetNode();
                selectedObject = listViewItem;
            }
            NodeTag tag = node.GetTag();
            if (selectedObject is TreeNode) ((TreeNode)selectedObject).BeginEdit();
            else ((ListViewItem)selectedObject).BeginEdit();
        }

        private async Task ProcessCommand_Refresh()
        {
            TreeNode node;
            
            if (tvConnections.ContainsFocus)
            {
                node = tvConnections.SelectedNode;
            }
            else
            {
                node = _objectsHistory.Current.Node;
            }
            NodeTag tag = node.GetTag();
            tag.NeedsPopulation = true;
            try
            {
                await EnsurePopulated(node);
                if (_objectsHistory.Current.Node == node)
                {
                    int saveTopItemIndex = lv.TopItem != null ? lv.TopItem.Index : -1;
                    var saveSelectedItemTexts = new HashSet<string>(lv.SelectedItems.Cast<ListViewItem>().Select(lvi => lvi.Text));
                    RefreshListViewContents();
                    foreach (ListViewItem lvi in lv.Items)
                    {
                        if (saveSelectedItemTexts.Contains(lvi.Text))
                        {
                            lvi.Selected = true;
                        }
                    }
                    if (saveTopItemIndex != -1 && saveTopItemIndex < lv.Items.Count) lv.TopItem = lv.Items[saveTopItemIndex];
                }
            }
            catch (Exception ex)
            {
                ExceptionForm.One.ShowDialog(ex, "Error refreshing");
            }
        }

        void ProcessCommand_GoUp()
        {
            if (_objectsHistory.Current.Node.Parent != null) ObjectsGoto(_objectsHistory.Current.Node.Parent);
        }

        void ProcessCommand_GoBack()
        {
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
            Connection connection = ConnectForm.New();
            if (connection != null)
            {
                items.Add(connection);
                SettingsProvider.Save(SettingsStorageMode.Default);
                TreeNode node = CreateNode(connection);
                node.Expand();
                nodes.Add(node);
            }
        }

        private void ModifyProgObject<TObject>(ToolStripItem toolStripMenuItem) where TObject : ProgObjectBase
        {
            PerformForContextMenuNode(fc<TObject>);
        }

        private void ObjectsGoto(TreeNode node)
        {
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
                    Clipboard.SetData(DataFormats.UnicodeText, script);
                    break;
                case ScriptTo.QueryTab:
                    QueryUC queryUC = AddQueryTab(node);
                    queryUC.Edit(script);
                    break;
            }
        }

        private void ShowNodeContextMenu(TreeNode node, Control container, Point location)
        {
            if (node.GetTag() is NodeTag tag)
            {
                if (components.Components.OfType<ContextMenuStrip>().FirstOrDefault(c =>
                    c.Name == $"cm{tag.Type}") is { } contextMenuStrip)
                {
                    FlowHelper.CallEnumMethod<MainForm, NodeType, Action<TreeNode>>(this, "ShowNodeContextMenu_", tag.Type, action => action(node), n => { });
                    _contextMenuNode = node; // available as needed for menu items
                    contextMenuStrip.Show(this, container.GetLocationRelativeTo(this) + new Size(location));
                }
            }
        }

        private void PerformForContextMenuNode(Action<TreeNode> action)
        {
            if (_contextMenuNode == null) return;
            try
            {
                action(_contextMenuNode);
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

        async Task PerformForContextMenuNodeAsync(ActionAsync<TreeNode> action)
        {
            if (_contextMenuNode == null) return;
            try
            {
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
    }
}
