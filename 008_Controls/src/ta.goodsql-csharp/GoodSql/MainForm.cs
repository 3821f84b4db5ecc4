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
using TELLAVEL.Entities.Sql;
using TELLAVEL.GoodSql.Business;
using TELLAVEL.GoodSql.Controls;
using TELLAVEL.GoodSql.Dialogs;
using TELLAVEL.GoodSql.Enums;
using TELLAVEL.GoodSql.Helpers;
using TELLAVEL.GoodSql.Objects;
using TELLAVEL.GoodSql.Win.Forms.Sql.Controls;
using MisaZo;
using MisaZo.Data;
using MisaZo.Delegates;
using MisaZo.Events;
using MisaZo.Types;
using MisaZo.Win;
using MisaZo.Win.Forms;
using MisaZo.Win.Forms.Controls;
using MisaZo.Win.Forms.Forms;
using MisaZo.Win.Settings;
using MisaZo.Win.Utility;
using Trigger = TELLAVEL.GoodSql.Objects.Trigger;
using View = TELLAVEL.GoodSql.Objects.View;

namespace TELLAVEL.GoodSql
{
    public partial class MainForm : FormBase
    {
        internal TControl AddTab<TControl>()
            where TControl : Control, new()
        {
            TabPage tabPage;
            TControl uc;
            var unusedTabs = _unusedTabs.GetByKeyOrAdd(typeof(TControl));
            if (unusedTabs.Count > 0)
            {
                tabPage = unusedTabs.Pop();
                uc = (TControl) tabPage.Controls[0];
            }
            else
            {
                tabPage = new TabPage {TabStop = false};
                uc = new TControl {Dock = DockStyle.Fill};
                foreach (var c in uc.SelectRecursive())
                {
                    c.AllowDrop = true;
                    c.DragOver += child_DragOver;
                    c.DragDrop += child_DragDrop;
                }
                tabPage.Controls.Add(uc);

                if (uc is FileObjectUserControlBase fileObjectUserControl)
                {
                    fileObjectUserControl.RecentFilePathsChanged += fileObjectUserControl_RecentFilePathsChanged;
                }
            }
            tcTabs.TabPages.Add(tabPage);
            tcTabs.SelectedTab = tabPage;
            return uc;
        }

        internal void CloseTab(TabPage tabPage)
        {
            _unusedTabs.GetByKeyOrAdd(tabPage.Controls[0].GetType()).Push(tabPage);
            tcTabs.SelectedIndex = tcTabs.TabPages.IndexOf(tabPage) - 1;
            tcTabs.TabPages.Remove(tabPage);
        }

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
                switch (MessageBox.Show(sb.ToString(), "Close", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button3))
                {
                    case DialogResult.Yes:
                        foreach (var tab in modifiedTabs)
                        {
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
            foreach (var tab in tabs)
            {
                tab.GetUserControl().Close();
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            _lastKeyPress = DateTime.Now;

            if (!_labelEditActive)
            {
                var key = keyData & Keys.KeyCode;
                var modifiers = keyData & Keys.Modifiers;
                if ((_keyboardProcessorGlobal!).ProcessKeyDown(key, modifiers)) return true;

                if (lv.ContainsFocus || tvConnections.ContainsFocus || tvServer.ContainsFocus)
                {
                    if ((_keyboardProcessorObjects!).ProcessKeyDown(key, modifiers)) return true;
                }

                var processKeyboardArgs = new ParameterEventArgs<Tuple<Keys, Keys>>(Tuple.Create(key, modifiers));
                ProcessKeyboard?.Invoke(this, processKeyboardArgs);
                if (processKeyboardArgs.Handled) return true;
            }
            return false;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);

            SaveTabsState();
            SettingsProvider<Settings>.Settings.SplitterDistance = sc.SplitterDistance;

            foreach (var tabPage in AllTabs)
            {
                tabPage.GetUserControl().Close();
            }
            if (_findReplaceForm != null)
            {
                _findReplaceForm.Dispose();
            }
        }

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

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            SettingsProvider.Save();
        }

        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            base.OnDragEnter(drgevent);
        }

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
            if (drgevent.Data.GetFormats().Contains("FileNameW"))
            {
                drgevent.Effect = DragDropEffects.Copy;
            }
        }

        private async void miTreeViewNewFolder_Click(object sender, EventArgs e)
        {
            await AddNewFolder(UserSettings.Items!, tvConnections.Nodes);
        }

        private void miTreeViewNewConnection_Click(object sender, EventArgs e)
        {
            ShowNewConnectionForm(UserSettings.Items!, tvConnections.Nodes);
        }

        private async void miFolderNewFolder_Click(object sender, EventArgs e)
        {
            PerformForContextMenuNode(async node =>
                await AddNewFolder(((TreeFolder) node.Tag).Items, node.Nodes));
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
            miScriptTo_Item_Click((ToolStripMenuItem) cmScriptTo.Tag, Enums.ScriptTo.QueryTab);
        }

        private void cmScriptTo_Clipboard(object sender, EventArgs e)
        {
            miScriptTo_Item_Click((ToolStripMenuItem) cmScriptTo.Tag, Enums.ScriptTo.Clipboard);
        }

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
            _tabsContextMenuUC.ProcessCommand_Close();
        }

        private void miTabsCloseAllButThis_Click(object sender, EventArgs e)
        {
            CloseTabs(AllTabs.Where(tp => tp.GetUserControl() != _tabsContextMenuUC));
        }

        private void miTabsCloseAll_Click(object sender, EventArgs e)
        {
            CloseTabs(AllTabs);
        }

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
            PerformForContextMenuNode(node => node.Parent.Parent.GetConnection<SqlClrServerConnection>().ToggleAgent());
        }

        private void miJobsNew_Click(object sender, EventArgs e)
        {
            PerformForContextMenuNode(node => ShowJobForm(node.Parent.GetConnection<SqlClrServerConnection>()));
        }

        private void miJobStart_Click(object sender, EventArgs e)
        {
            PerformForContextMenuNode(node => ShowJobForm(node.Parent.GetConnection<SqlClrServerConnection>(),
                node.GetProgObject<Job>(), JobForm.TabKind.Schedules));
        }

        private void miJobStop_Click(object sender, EventArgs e)
        {
            PerformForContextMenuNode(node => node.Parent.GetConnection<SqlClrServerConnection>().StopJob(node.Text));
        }

        private void miJobEnableDisable_Click(object sender, EventArgs e)
        {
            PerformForContextMenuNode(node => node.Parent.GetConnection<SqlClrServerConnection>().EnableDisableJob(node.Text));
        }

        private void miJobHistory_Click(object sender, EventArgs e)
        {
            PerformForContextMenuNode(node =>
            {
                var conn = node.Parent.GetConnection<SqlClrServerConnection>();
                var currentQueryTab = tcTabs.SelectedTab.GetUserControl() as QueryUC;
                var queryTab = currentQueryTab ?? AddTab<QueryUC>();
                queryTab.Connect(conn, null);
                queryTab.Edit(conn.GetJobHistory(node.GetProgObject<Job>().sJobID), $"History: {node.Text}");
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
            PerformForContextMenuNode(node =>
                ShowJobForm(node.Parent.GetConnection<SqlClrServerConnection>(), node.GetProgObject<Job>()));
        }

        private void miJobStartStep_Click(object sender, EventArgs e)
        {
            PerformForContextMenuNode(node =>
            {
                var conn = node.Parent.Parent.GetConnection<SqlClrServerConnection>();
                var job = node.Parent.GetProgObject<Job>();
                var js = node.GetProgObject<JobStep>();
                ShowJobStepResultForm(conn, node, () => conn.StartJob(job.Name, js.Name));
            });
        }

        private void miJobScriptCreate_Click(ScriptTo scriptTo)
        {
            PerformForContextMenuNode(node =>
            {
                var conn = node.Parent.GetConnection<SqlClrServerConnection>();
                var s = conn.GetJobScriptCreate(node.GetProgObject<Job>().sJobID);
                ScriptTo(scriptTo, s, $"Create: {node.Text}");
            });
        }

        private void miJobScriptDrop_Click(ScriptTo scriptTo)
        {
            PerformForContextMenuNode(node =>
            {
                var conn = node.Parent.GetConnection<SqlClrServerConnection>();
                var s = conn.GetJobScriptDrop(node.GetProgObject<Job>().sJobID);
                ScriptTo(scriptTo, s, $"Drop: {node.Text}");
            });
        }

        private void miJobScriptDropCreate_Click(ScriptTo scriptTo)
        {
            PerformForContextMenuNode(node =>
            {
                var conn = node.Parent.GetConnection<SqlClrServerConnection>();
                var jobId = node.GetProgObject<Job>().sJobID;
                var s = new StringBuilder();
                s.AppendLine(conn.GetJobScriptDrop(jobId));
                s.AppendLine(conn.GetJobScriptCreate(jobId));
                ScriptTo(scriptTo, s.ToString(), $"DropCreate: {node.Text}");
            });
        }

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
            await PerformForContextMenuNodeAsync(async node =>
            {
                var conn = node.GetConnection<SqlClrServerConnection>();
                var serverProperties = conn.GetServerProperties();
                ShowConnectionForm(conn, conn.ConnectionName, serverProperties);
            });
        }

        private void miDatabasesNew_Click(object sender, EventArgs e)
        {
            PerformForContextMenuNode(node => ShowDatabaseForm(node.Parent.GetConnection<SqlClrServerConnection>()));
        }

        private void miDatabasesRestore_Click(object sender, EventArgs e)
        {
            PerformForContextMenuNode(node => ShowDatabaseRestoreForm(node.Parent.GetConnection<SqlClrServerConnection>()));
        }

        private void miDatabaseBackup_Click(object sender, EventArgs e)
        {
            PerformForContextMenuNode(node =>
                ShowDatabaseBackupForm(node.Parent.GetConnection<SqlClrServerConnection>(), node.Text));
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
            PerformForContextMenuNode(node =>
            {
                var conn = node.Parent.GetConnection<SqlClrServerConnection>();
                ShowDatabaseForm(conn, node.GetProgObject<SqlDatabase>());
            });
        }

        private void miDatabaseScriptCreate_Click(ScriptTo scriptTo)
        {
            PerformForContextMenuNode(node =>
            {
                var conn = node.Parent.GetConnection<SqlClrServerConnection>();
                var db = node.GetProgObject<SqlDatabase>();
                var s = conn.GetDatabaseScriptCreate(db.sName);
                ScriptTo(scriptTo, s, $"Create: database {db.sName}");
            });
        }

        private void miSchemasNew_Click(object sender, EventArgs e)
        {
            PerformForContextMenuNode(node =>
            {
                var conn = node.Parent.Parent.GetConnection<SqlClrServerConnection>();
                var expressionResult = conn.GetExpressionResult("select PRINCIPAL_ID, SERVER_PRINCIPAL_ID from sys.server_principals");
                var serverPrincipals = expressionResult.Rows.Cast<DataRow>().ToDictionary(dr => (int) dr[0], dr => (int?) dr[1]);
                ShowSchemaForm(conn, node.Parent.Text, serverPrincipals);
            });
        }

        private async void miSchemaDelete_Click(object sender, EventArgs e)
        {
            await ProcessCommand(Command.Objects.Delete);
        }

        private void miUsersNew_Click(object sender, EventArgs e)
        {
            PerformForContextMenuNode(node => ShowUserForm(node.Parent.Parent.GetConnection<SqlClrServerConnection>(), node.Parent.Text));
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
            PerformForContextMenuNode(node => ShowUserForm(node.Parent.Parent.GetConnection<SqlClrServerConnection>(), node.Parent.Text, true));
        }

        private void miLinkedServersNew_Click(object sender, EventArgs e)
        {
            PerformForContextMenuNode(node => ShowLinkedServerForm(node.Parent.GetConnection<SqlClrServerConnection>()));
        }

        private void miLinkedServerScriptCreate_Click(ScriptTo scriptTo)
        {
            PerformForContextMenuNode(node =>
            {
                var conn = node.Parent.GetConnection<SqlClrServerConnection>();
                var s = conn.GetLinkedServerScriptCreate(node.GetProgObject<SqlLinkedServer>().Name);
                ScriptTo(scriptTo, s, $"Create: linked server {node.GetProgObject<SqlLinkedServer>().Name}");
            });
        }

        private void miLinkedServerScriptDrop_Click(ScriptTo scriptTo)
        {
            PerformForContextMenuNode(node =>
            {
                var conn = node.Parent.GetConnection<SqlClrServerConnection>();
                var s = conn.GetLinkedServerScriptDrop(node.GetProgObject<SqlLinkedServer>().Name);
                ScriptTo(scriptTo, s, $"Drop: linked server {node.GetProgObject<SqlLinkedServer>().Name}");
            });
        }

        private void miLinkedServerScriptDropCreate_Click(ScriptTo scriptTo)
        {
            PerformForContextMenuNode(node =>
            {
                var conn = node.Parent.GetConnection<SqlClrServerConnection>();
                var serverName = node.GetProgObject<SqlLinkedServer>().Name;
                var s = new StringBuilder();
                s.AppendLine(conn.GetLinkedServerScriptDrop(serverName));
                s.AppendLine(conn.GetLinkedServerScriptCreate(serverName));
                ScriptTo(scriptTo, s.ToString(), $"DropCreate: linked server {serverName}");
            });
        }

        private void miLinkedServerProperties_Click(object sender, EventArgs e)
        {
            PerformForContextMenuNode(node =>
            {
                var conn = node.Parent.GetConnection<SqlClrServerConnection>();
                var name = node.GetProgObject<SqlLinkedServer>().Name;
                ShowLinkedServerForm(conn, name);
            });
        }

        private void miAnyScript_Item_DropDownOpened(object sender, EventArgs e)
        {
            cmScriptTo.Tag = sender;
        }

        private void miTriggersNew_Click(object sender, EventArgs e)
        {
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
            this.ModifyProgObject<Trigger>((ToolStripItem) sender);
        }

        private void miTriggerScriptCreate_Click(ScriptTo scriptTo)
        {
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
            PerformForContextMenuNode(node =>
            {
                var connNode = node.FindParentConnectionNode();
                var db = node.Parent.Parent;
                var (schema, view) = node.Text.SplitToSequence(".").ConsumeAll();
                var conn = connNode.GetConnection();
                var queryTab = AddQueryTab(conn, new SqlDatasetMetadata {Catalog = db.Text, Schema = schema, Name = view});
                queryTab.Edit($@"
{conn.GetViewScriptCreate(db.Text, schema, view)}");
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
            this.ModifyProgObject<Synonym>((ToolStripItem) sender);
        }

        private void miStoredProcsNew_Click(object sender, EventArgs e)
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

        private void miProgObjectScriptCreate_Click<T>(ScriptTo scriptTo)
            where T : ProgObjectBase
        {
            PerformForContextMenuNode(node =>
            {
                var conn = node.Parent.GetConnection<SqlClrServerConnection>();
                var (schema, name) = node.Text.SplitToSequence(".").ConsumeAll();
                var so = conn.GetProgObject<T>(schema, name);
                ScriptTo(scriptTo, so.OriginalScriptCreate, $"Create: {node.Parent.Text} '{node.Text}'");
            });
        }

        private void miProgObjectScriptDrop_Click<T>(ScriptTo scriptTo)
            where T : ProgObjectBase
        {
            PerformForContextMenuNode(node =>
            {
                var conn = node.Parent.GetConnection<SqlClrServerConnection>();
                var (schema, name) = node.Text.SplitToSequence(".").ConsumeAll();
                var so = conn.GetProgObject<T>(schema, name);
                ScriptTo(scriptTo, so.OriginalScriptDrop, $"Drop: {node.Parent.Text} '{node.Text}'");
            });
        }
    }
}
