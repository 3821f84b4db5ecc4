namespace TELLAVEL.GoodSql
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.IO;

    using System.Windows.Forms;
    using MisaZo;
    using Controls = MisaZo.Win.Forms.Controls;
    using Data = TELLAVEL.GoodSql.Data;
    using Entities = TELLAVEL.Entities;
    using Events = MisaZo.Win.Forms.Events;
    using Forms = MisaZo.Win.Forms.Forms;
    using Interfaces = TELLAVEL.Databases.Interfaces;
    using Objects = TELLAVEL.GoodSql.Objects;
    using TELLAVEL.GoodSql.Controls;
    using TELLAVEL.GoodSql.Objects;
    using System.Xml.Serialization;

    public partial class MainForm
    {
        #region InitializeComponent()

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.sc = new System.Windows.Forms.SplitContainer();
            this.tcTree = new System.Windows.Forms.TabControl();
            this.tpConnections = new System.Windows.Forms.TabPage();
            this.tvConnections = new MisaZo.Win.Forms.Controls.TreeViewEx();
            this.ilIcons = new System.Windows.Forms.ImageList(this.components);
            this.tpServer = new System.Windows.Forms.TabPage();
            this.tvServer = new MisaZo.Win.Forms.Controls.TreeViewEx();
            this.tcTabs = new MisaZo.Win.Forms.Controls.TabControlEx();
            this.tpObjects = new System.Windows.Forms.TabPage();
            this.tsObjects = new MisaZo.Win.Forms.Controls.ToolStripEx();
            this.btnBack = new System.Windows.Forms.ToolStripButton();
            this.btnForward = new System.Windows.Forms.ToolStripButton();
            this.btnUp = new System.Windows.Forms.ToolStripButton();
            this.ddbView = new System.Windows.Forms.ToolStripDropDownButton();
            this.cmObjectsView = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miViewList = new System.Windows.Forms.ToolStripMenuItem();
            this.miViewDetails = new System.Windows.Forms.ToolStripMenuItem();
            this.btnRefresh = new System.Windows.Forms.ToolStripButton();
            this.tbSearch = new System.Windows.Forms.ToolStripTextBox();
            this.lv = new MisaZo.Win.Forms.Controls.ListViewEx();
            this.chName = new System.Windows.Forms.ColumnHeader();
            this.chSchema = new System.Windows.Forms.ColumnHeader();
            this.chCreateDT = new System.Windows.Forms.ColumnHeader();
            this.chAlterDT = new System.Windows.Forms.ColumnHeader();
            this.menuMain = new MisaZo.Win.Forms.Controls.MenuStripEx();
            this.miFile = new System.Windows.Forms.ToolStripMenuItem();
            this.miFileOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.miFileSave = new System.Windows.Forms.ToolStripMenuItem();
            this.miFileSaveAs = new System.Windows.Forms.ToolStripMenuItem();
            this.miFileSaveAll = new System.Windows.Forms.ToolStripMenuItem();
            this.miFileRecentFiles = new System.Windows.Forms.ToolStripMenuItem();
            this.miNew = new System.Windows.Forms.ToolStripMenuItem();
            this.miNewConnection = new System.Windows.Forms.ToolStripMenuItem();
            this.miNewSchemaComparison = new System.Windows.Forms.ToolStripMenuItem();
            this.miNewDataComparison = new System.Windows.Forms.ToolStripMenuItem();
            this.miOptions = new System.Windows.Forms.ToolStripMenuItem();
            this.cmConnection = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miConnectionRename = new System.Windows.Forms.ToolStripMenuItem();
            this.miConnectionDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator15 = new System.Windows.Forms.ToolStripSeparator();
            this.miConnectionProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.cmTable = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miTableEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.miTableRename = new System.Windows.Forms.ToolStripMenuItem();
            this.miTableDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.miTableScript = new System.Windows.Forms.ToolStripMenuItem();
            this.miTableScriptCreate = new System.Windows.Forms.ToolStripMenuItem();
            this.cmScriptTo = new TELLAVEL.GoodSql.Controls.ScriptToCM(this.components);
            this.miStoredProcScriptDrop = new System.Windows.Forms.ToolStripMenuItem();
            this.miTableScriptDrop = new System.Windows.Forms.ToolStripMenuItem();
            this.miTableScriptDropCreate = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.miTableScriptSelect = new System.Windows.Forms.ToolStripMenuItem();
            this.miTableScriptInsert = new System.Windows.Forms.ToolStripMenuItem();
            this.miTableScriptUpdate = new System.Windows.Forms.ToolStripMenuItem();
            this.miTableScriptDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.miTableDesign = new System.Windows.Forms.ToolStripMenuItem();
            this.miLinkedServerScriptDropCreate = new System.Windows.Forms.ToolStripMenuItem();
            this.miLinkedServerScriptDrop = new System.Windows.Forms.ToolStripMenuItem();
            this.miLinkedServerScriptCreate = new System.Windows.Forms.ToolStripMenuItem();
            this.miStoredProcScriptDropCreate = new System.Windows.Forms.ToolStripMenuItem();
            this.miFunctionScalarScriptCreate = new System.Windows.Forms.ToolStripMenuItem();
            this.miFunctionScalarScriptDrop = new System.Windows.Forms.ToolStripMenuItem();
            this.miFunctionScalarScriptDropCreate = new System.Windows.Forms.ToolStripMenuItem();
            this.miFunctionTableScriptDrop = new System.Windows.Forms.ToolStripMenuItem();
            this.miFunctionTableScriptDropCreate = new System.Windows.Forms.ToolStripMenuItem();
            this.miTriggerScriptCreate = new System.Windows.Forms.ToolStripMenuItem();
            this.miTriggerScriptDrop = new System.Windows.Forms.ToolStripMenuItem();
            this.miTriggerScriptDropCreate = new System.Windows.Forms.ToolStripMenuItem();
            this.miViewScriptCreate = new System.Windows.Forms.ToolStripMenuItem();
            this.miViewScriptDrop = new System.Windows.Forms.ToolStripMenuItem();
            this.miJobScriptDrop = new System.Windows.Forms.ToolStripMenuItem();
            this.cmJobScript = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miJobScriptById = new System.Windows.Forms.ToolStripMenuItem();
            this.miJobScriptByName = new System.Windows.Forms.ToolStripMenuItem();
            this.miJobScriptDropCreate = new System.Windows.Forms.ToolStripMenuItem();
            this.miJobScriptCreate = new System.Windows.Forms.ToolStripMenuItem();
            this.miViewScriptDropCreate = new System.Windows.Forms.ToolStripMenuItem();
            this.miFunctionTableScriptCreate = new System.Windows.Forms.ToolStripMenuItem();
            this.miFunctionScalarScriptSelect = new System.Windows.Forms.ToolStripMenuItem();
            this.miDropAndCreate = new System.Windows.Forms.ToolStripMenuItem();
            this.miCreate = new System.Windows.Forms.ToolStripMenuItem();
            this.miDrop = new System.Windows.Forms.ToolStripMenuItem();
            this.miDatabaseScriptCreate = new System.Windows.Forms.ToolStripMenuItem();
            this.miDatabaseScriptDrop = new System.Windows.Forms.ToolStripMenuItem();
            this.miDatabaseScriptDropCreate = new System.Windows.Forms.ToolStripMenuItem();
            this.cmStoredProc = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miStoredProcExecute = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.miStoredProcRename = new System.Windows.Forms.ToolStripMenuItem();
            this.miStoredProcDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.miStoredProcScript = new System.Windows.Forms.ToolStripMenuItem();
            this.miStoredProcScriptCreate = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator25 = new System.Windows.Forms.ToolStripSeparator();
            this.miStoredProcModify = new System.Windows.Forms.ToolStripMenuItem();
            this.cmFunctionScalar = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miFunctionScalarExecute = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator18 = new System.Windows.Forms.ToolStripSeparator();
            this.miFunctionScalarRename = new System.Windows.Forms.ToolStripMenuItem();
            this.miFunctionScalarDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator19 = new System.Windows.Forms.ToolStripSeparator();
            this.miFunctionScalarScript = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator24 = new System.Windows.Forms.ToolStripSeparator();
            this.miFunctionScalarModify = new System.Windows.Forms.ToolStripMenuItem();
            this.cmFunctionTable = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miFunctionTableExecute = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator16 = new System.Windows.Forms.ToolStripSeparator();
            this.miFunctionTableRename = new System.Windows.Forms.ToolStripMenuItem();
            this.miFunctionTableDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator17 = new System.Windows.Forms.ToolStripSeparator();
            this.miFunctionTableScript = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator23 = new System.Windows.Forms.ToolStripSeparator();
            this.miFunctionTableModify = new System.Windows.Forms.ToolStripMenuItem();
            this.cmStoredProcs = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miStoredProcsNew = new System.Windows.Forms.ToolStripMenuItem();
            this.cmDatabases = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miDatabasesNew = new System.Windows.Forms.ToolStripMenuItem();
            this.miDatabasesRestore = new System.Windows.Forms.ToolStripMenuItem();
            this.cmTables = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miTablesNew = new System.Windows.Forms.ToolStripMenuItem();
            this.cmUsers = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miUsersNew = new System.Windows.Forms.ToolStripMenuItem();
            this.cmUser = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miUserScript = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.miUserRename = new System.Windows.Forms.ToolStripMenuItem();
            this.miUserDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.miUserProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.cmDatabase = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miDatabaseBackup = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
            this.miDatabaseScript = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.miDatabaseRename = new System.Windows.Forms.ToolStripMenuItem();
            this.miDatabaseDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.miDatabaseProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.cmTrigger = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miTriggerRename = new System.Windows.Forms.ToolStripMenuItem();
            this.miTriggerDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
            this.miTriggerScript = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator27 = new System.Windows.Forms.ToolStripSeparator();
            this.miTriggerModify = new System.Windows.Forms.ToolStripMenuItem();
            this.cmView = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miViewEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator20 = new System.Windows.Forms.ToolStripSeparator();
            this.miViewRename = new System.Windows.Forms.ToolStripMenuItem();
            this.miViewDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.miViewScript = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator26 = new System.Windows.Forms.ToolStripSeparator();
            this.miViewModify = new System.Windows.Forms.ToolStripMenuItem();
            this.cmSynonym = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miSynonymRename = new System.Windows.Forms.ToolStripMenuItem();
            this.miSynonymDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator13 = new System.Windows.Forms.ToolStripSeparator();
            this.miSynonymModify = new System.Windows.Forms.ToolStripMenuItem();
            this.cmViews = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miViewsNew = new System.Windows.Forms.ToolStripMenuItem();
            this.cmSchema = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miSchemaDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.cmTreeView = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miTreeViewNewFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.miTreeViewNewConnection = new System.Windows.Forms.ToolStripMenuItem();
            this.cmFolder = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miFolderNewFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.miFolderNewConnection = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator14 = new System.Windows.Forms.ToolStripSeparator();
            this.miFolderRename = new System.Windows.Forms.ToolStripMenuItem();
            this.miFolderDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.cmAny = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.sepStartRenameDelete = new System.Windows.Forms.ToolStripSeparator();
            this.sepStartProperties = new System.Windows.Forms.ToolStripSeparator();
            this.cmSchemas = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miSchemasNew = new System.Windows.Forms.ToolStripMenuItem();
            this.cmFunctionsScalar = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miFunctionsScalarNew = new System.Windows.Forms.ToolStripMenuItem();
            this.cmFunctionsTable = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miFunctionsTableNewInline = new System.Windows.Forms.ToolStripMenuItem();
            this.miFunctionsTableNewMultiStatement = new System.Windows.Forms.ToolStripMenuItem();
            this.tmrAutoSave = new System.Windows.Forms.Timer(this.components);
            this.cmTabs = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miTabsClose = new System.Windows.Forms.ToolStripMenuItem();
            this.miTabsCloseAllButThis = new System.Windows.Forms.ToolStripMenuItem();
            this.miTabsCloseAll = new System.Windows.Forms.ToolStripMenuItem();
            this.cmJob = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miJobStart = new System.Windows.Forms.ToolStripMenuItem();
            this.miJobStartFrom = new System.Windows.Forms.ToolStripMenuItem();
            this.miJobStop = new System.Windows.Forms.ToolStripMenuItem();
            this.miJobEnableDisable = new System.Windows.Forms.ToolStripMenuItem();
            this.miJobHistory = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator21 = new System.Windows.Forms.ToolStripSeparator();
            this.miJobRename = new System.Windows.Forms.ToolStripMenuItem();
            this.miJobDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator22 = new System.Windows.Forms.ToolStripSeparator();
            this.miJobScript = new System.Windows.Forms.ToolStripMenuItem();
            this.miJobProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.cmAgent = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miAgentStartStop = new System.Windows.Forms.ToolStripMenuItem();
            this.cmJobs = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miJobsNew = new System.Windows.Forms.ToolStripMenuItem();
            this.cmJobStep = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miJobStepStart = new System.Windows.Forms.ToolStripMenuItem();
            this.cmTriggers = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miTriggersNew = new System.Windows.Forms.ToolStripMenuItem();
            this.cmLinkedServer = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miLinkedServerRename = new System.Windows.Forms.ToolStripMenuItem();
            this.miLinkedServerDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator29 = new System.Windows.Forms.ToolStripSeparator();
            this.miLinkedServerScript = new System.Windows.Forms.ToolStripMenuItem();
            this.miLinkedServerProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.cmLinkedServers = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miLinkedServersNew = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.sc)).BeginInit();
            this.sc.Panel1.SuspendLayout();
            this.sc.Panel2.SuspendLayout();
            this.sc.SuspendLayout();
            this.tcTree.SuspendLayout();
            this.tpConnections.SuspendLayout();
            this.tpServer.SuspendLayout();
            this.tcTabs.SuspendLayout();
            this.tpObjects.SuspendLayout();
            this.tsObjects.SuspendLayout();
            this.cmObjectsView.SuspendLayout();
            this.menuMain.SuspendLayout();
            this.cmConnection.SuspendLayout();
            this.cmTable.SuspendLayout();
            this.cmJobScript.SuspendLayout();
            this.cmStoredProc.SuspendLayout();
            this.cmFunctionScalar.SuspendLayout();
            this.cmFunctionTable.SuspendLayout();
            this.cmStoredProcs.SuspendLayout();
            this.cmDatabases.SuspendLayout();
            this.cmTables.SuspendLayout();
            this.cmUsers.SuspendLayout();
            this.cmUser.SuspendLayout();
            this.cmDatabase.SuspendLayout();
            this.cmTrigger.SuspendLayout();
            this.cmView.SuspendLayout();
            this.cmSynonym.SuspendLayout();
            this.cmViews.SuspendLayout();
            this.cmSchema.SuspendLayout();
            this.cmTreeView.SuspendLayout();
            this.cmFolder.SuspendLayout();
            this.cmAny.SuspendLayout();
            this.cmSchemas.SuspendLayout();
            this.cmFunctionsScalar.SuspendLayout();
            this.cmFunctionsTable.SuspendLayout();
            this.cmTabs.SuspendLayout();
            this.cmJob.SuspendLayout();
            this.cmAgent.SuspendLayout();
            this.cmJobs.SuspendLayout();
            this.cmJobStep.SuspendLayout();
            this.cmTriggers.SuspendLayout();
            this.cmLinkedServer.SuspendLayout();
            this.cmLinkedServers.SuspendLayout();
            this.SuspendLayout();
            // 
            // sc
            // 
            this.sc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sc.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.sc.Location = new System.Drawing.Point(0, 24);
            this.sc.Name = "sc";
            // 
            // sc.Panel1
            // 
            this.sc.Panel1.Controls.Add(this.tcTree);
            // 
            // sc.Panel2
            // 
            this.sc.Panel2.Controls.Add(this.tcTabs);
            this.sc.Size = new System.Drawing.Size(509, 348);
            this.sc.SplitterDistance = 169;
            this.sc.TabIndex = 0;
            this.sc.TabStop = false;
            // 
            // tcTree
            // 
            this.tcTree.Controls.Add(this.tpConnections);
            this.tcTree.Controls.Add(this.tpServer);
            this.tcTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tcTree.Location = new System.Drawing.Point(0, 0);
            this.tcTree.Name = "tcTree";
            this.tcTree.SelectedIndex = 0;
            this.tcTree.Size = new System.Drawing.Size(169, 348);
            this.tcTree.TabIndex = 1;
            // 
            // tpConnections
            // 
            this.tpConnections.Controls.Add(this.tvConnections);
            this.tpConnections.Location = new System.Drawing.Point(4, 22);
            this.tpConnections.Name = "tpConnections";
            this.tpConnections.Padding = new System.Windows.Forms.Padding(3);
            this.tpConnections.Size = new System.Drawing.Size(161, 322);
            this.tpConnections.TabIndex = 0;
            this.tpConnections.Text = "Connections";
            this.tpConnections.UseVisualStyleBackColor = true;
            // 
            // tvConnections
            // 
            this.tvConnections.AllowDrop = true;
            this.tvConnections.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvConnections.HideSelection = false;
            this.tvConnections.ImageIndex = 1;
            this.tvConnections.ImageList = this.ilIcons;
            this.tvConnections.LabelEdit = true;
            this.tvConnections.Location = new System.Drawing.Point(3, 3);
            this.tvConnections.Name = "tvConnections";
            this.tvConnections.SelectedImageIndex = 0;
            this.tvConnections.Size = new System.Drawing.Size(155, 316);
            this.tvConnections.TabIndex = 0;
            this.tvConnections.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.tv_BeforeLabelEdit);
            this.tvConnections.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.tv_AfterLabelEdit);
            this.tvConnections.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.tv_BeforeExpand);
            this.tvConnections.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.tvConnections_ItemDrag);
            this.tvConnections.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tv_AfterSelect);
            this.tvConnections.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvConnections_NodeMouseDoubleClick);
            this.tvConnections.DragDrop += new System.Windows.Forms.DragEventHandler(this.tvConnections_DragDrop);
            this.tvConnections.DragOver += new System.Windows.Forms.DragEventHandler(this.tvConnections_DragOver);
            this.tvConnections.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tv_KeyDown);
            // 
            // ilIcons
            // 
            this.ilIcons.Images.AddStrip((System.Drawing.Image)resources.GetObject("ilIcons.Images"));
            this.ilIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.ilIcons.Images.SetKeyName(0, "IconFolder.bmp");
            this.ilIcons.Images.SetKeyName(1, "IconConnection.bmp");
            this.ilIcons.Images.SetKeyName(2, "IconDatabase.bmp");
            this.ilIcons.Images.SetKeyName(3, "IconTable.bmp");
            this.ilIcons.Images.SetKeyName(4, "IconView.bmp");
            this.ilIcons.Images.SetKeyName(5, "IconFunctionScalar.bmp");
            this.ilIcons.Images.SetKeyName(6, "IconFunctionTable.bmp");
            this.ilIcons.Images.SetKeyName(7, "IconSynonym.bmp");
            this.ilIcons.Images.SetKeyName(8, "IconStoredProc.bmp");
            this.ilIcons.Images.SetKeyName(9, "IconUser.bmp");
            this.ilIcons.Images.SetKeyName(10, "IconTrigger.bmp");
            this.ilIcons.Images.SetKeyName(11, "IconLinkedServer.bmp");
            this.ilIcons.Images.SetKeyName(12, "IconSchema.bmp");
            this.ilIcons.Images.SetKeyName(13, "IconType.bmp");
            this.ilIcons.Images.SetKeyName(14, "IconAgent.bmp");
            this.ilIcons.Images.SetKeyName(15, "IconJob.bmp");
            // 
            // tpServer
            // 
            this.tpServer.Controls.Add(this.tvServer);
            this.tpServer.Location = new System.Drawing.Point(4, 22);
            this.tpServer.Name = "tpServer";
            this.tpServer.Padding = new System.Windows.Forms.Padding(3);
            this.tpServer.Size = new System.Drawing.Size(161, 322);
            this.tpServer.TabIndex = 1;
            this.tpServer.Text = "Server";
            this.tpServer.UseVisualStyleBackColor = true;
            // 
            // tvServer
            // 
            this.tvServer.AllowDrop = true;
            this.tvServer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvServer.HideSelection = false;
            this.tvServer.ImageIndex = 1;
            this.tvServer.ImageList = this.ilIcons;
            this.tvServer.LabelEdit = true;
            this.tvServer.Location = new System.Drawing.Point(3, 3);
            this.tvServer.Name = "tvServer";
            this.tvServer.SelectedImageIndex = 0;
            this.tvServer.Size = new System.Drawing.Size(155, 316);
            this.tvServer.TabIndex = 1;
            this.tvServer.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.tv_BeforeLabelEdit);
            this.tvServer.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.tv_AfterLabelEdit);
            this.tvServer.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.tv_BeforeExpand);
            this.tvServer.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tv_AfterSelect);
            this.tvServer.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tv_KeyDown);
            // 
            // tcTabs
            // 
            this.tcTabs.Controls.Add(this.tpObjects);
            this.tcTabs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tcTabs.Location = new System.Drawing.Point(0, 0);
            this.tcTabs.Name = "tcTabs";
            this.tcTabs.SelectedIndex = 0;
            this.tcTabs.SelectedTabHeaderColor = null;
            this.tcTabs.Size = new System.Drawing.Size(336, 348);
            this.tcTabs.TabIndex = 1;
            this.tcTabs.TabStop = false;
            this.tcTabs.TabMouseClick += new System.EventHandler<MisaZo.Win.Forms.Events.TabControlMouseEventArgs>(this.tcTabs_TabMouseClick);
            this.tcTabs.TabMouseEnter += new System.EventHandler<MisaZo.Win.Forms.Events.TabControlMouseEventArgs>(this.tcTabs_TabMouseEnter);
            this.tcTabs.TabMouseLeave += new System.EventHandler<MisaZo.Events.ParameterEventArgs<int>>(this.tcTabs_TabMouseLeave);
            this.tcTabs.SelectedIndexChanged += new System.EventHandler(this.tcTabs_SelectedIndexChanged);
            // 
            // tpObjects
            // 
            this.tpObjects.Controls.Add(this.tsObjects);
            this.tpObjects.Controls.Add(this.lv);
            this.tpObjects.Location = new System.Drawing.Point(4, 22);
            this.tpObjects.Name = "tpObjects";
            this.tpObjects.Padding = new System.Windows.Forms.Padding(3);
            this.tpObjects.Size = new System.Drawing.Size(328, 322);
            this.tpObjects.TabIndex = 0;
            this.tpObjects.Text = "Objects";
            this.tpObjects.UseVisualStyleBackColor = true;
            // 
            // tsObjects
            // 
            this.tsObjects.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnBack,
            this.btnForward,
            this.btnUp,
            this.ddbView,
            this.btnRefresh,
            this.tbSearch});
            this.tsObjects.Location = new System.Drawing.Point(3, 3);
            this.tsObjects.Name = "tsObjects";
            this.tsObjects.Size = new System.Drawing.Size(322, 27);
            this.tsObjects.TabIndex = 1;
            this.tsObjects.Text = "toolStrip1";
            // 
            // btnBack
            // 
            this.btnBack.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnBack.Image = global::TELLAVEL.GoodSql.Properties.Resources.ToolbarObjectsBack;
            this.btnBack.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(23, 20);
            this.btnBack.Text = "toolStripButton1";
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // btnForward
            // 
            this.btnForward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnForward.Image = global::TELLAVEL.GoodSql.Properties.Resources.ToolbarObjectsForward;
            this.btnForward.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnForward.Name = "btnForward";
            this.btnForward.Size = new System.Drawing.Size(23, 20);
            this.btnForward.Text = "toolStripButton1";
            this.btnForward.Click += new System.EventHandler(this.btnForward_Click);
            // 
            // btnUp
            // 
            this.btnUp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnUp.Image = global::TELLAVEL.GoodSql.Properties.Resources.ToolbarObjectsUp;
            this.btnUp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnUp.Name = "btnUp";
            this.btnUp.Size = new System.Drawing.Size(23, 20);
            this.btnUp.Text = "toolStripButton1";
            this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
            // 
            // ddbView
            // 
            this.ddbView.DropDown = this.cmObjectsView;
            this.ddbView.Image = ((System.Drawing.Image)(resources.GetObject("ddbView.Image")));
            this.ddbView.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.ddbView.Name = "ddbView";
            this.ddbView.Size = new System.Drawing.Size(54, 20);
            this.ddbView.Text = "List";
            // 
            // cmObjectsView
            // 
            this.cmObjectsView.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miViewList,
            this.miViewDetails});
            this.cmObjectsView.Name = "cmObjectsView";
            this.cmObjectsView.OwnerItem = this.ddbView;
            this.cmObjectsView.Size = new System.Drawing.Size(110, 48);
            // 
            // miViewList
            // 
            this.miViewList.Name = "miViewList";
            this.miViewList.Size = new System.Drawing.Size(109, 22);
            this.miViewList.Text = "List";
            this.miViewList.Click += new System.EventHandler(this.miViewList_Click);
            // 
            // miViewDetails
            // 
            this.miViewDetails.Name = "miViewDetails";
            this.miViewDetails.Size = new System.Drawing.Size(109, 22);
            this.miViewDetails.Text = "Details";
            this.miViewDetails.Click += new System.EventHandler(this.miViewDetails_Click);
            // 
            // btnRefresh
            // 
            this.btnRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnRefresh.Image = global::TELLAVEL.GoodSql.Properties.Resources.ToolbarObjectsRefresh;
            this.btnRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(23, 20);
            this.btnRefresh.Text = "toolStripButton1";
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // tbSearch
            // 
            this.tbSearch.Name = "tbSearch";
            this.tbSearch.Size = new System.Drawing.Size(100, 23);
            this.tbSearch.TextChanged += new System.EventHandler(this.tbSearch_TextChanged);
            // 
            // lv
            // 
            this.lv.AllowDrop = true;
            this.lv.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lv.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chName,
            this.chSchema,
            this.chCreateDT,
            this.chAlterDT});
            this.lv.FullRowSelect = true;
            this.lv.HideSelection = false;
            this.lv.LabelEdit = true;
            this.lv.Location = new System.Drawing.Point(3, 28);
            this.lv.Name = "lv";
            this.lv.SelectionBackColor = null;
            this.lv.SelectionForeColor = null;
            this.lv.SelectionInactiveBackColor = null;
            this.lv.SelectionInactiveForeColor = null;
            this.lv.Size = new System.Drawing.Size(322, 291);
            this.lv.SmallImageList = this.ilIcons;
            this.lv.TabIndex = 0;
            this.lv.UseCompatibleStateImageBehavior = false;
            this.lv.View = System.Windows.Forms.View.Details;
            this.lv.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.lv_AfterLabelEdit);
            this.lv.BeforeLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.lv_BeforeLabelEdit);
            this.lv.ItemActivate += new System.EventHandler(this.lv_ItemActivate);
            this.lv.SelectedIndexChanged += new System.EventHandler(this.lv_SelectedIndexChanged);
            this.lv.DragDrop += new System.Windows.Forms.DragEventHandler(this.lv_DragDrop);
            this.lv.DragOver += new System.Windows.Forms.DragEventHandler(this.lv_DragOver);
            this.lv.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lv_KeyDown);
            this.lv.MouseClick += new System.Windows.Forms.MouseEventHandler(this.lv_MouseClick);
            // 
            // chName
            // 
            this.chName.Text = "Name";
            this.chName.Width = 152;
            // 
            // chSchema
            // 
            this.chSchema.Text = "Schema";
            // 
            // chCreateDT
            // 
            this.chCreateDT.Text = "Create d/t";
            // 
            // chAlterDT
            // 
            this.chAlterDT.Text = "Alter d/t";
            // 
            // menuMain
            // 
            this.menuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miFile,
            this.miNew,
            this.miOptions});
            this.menuMain.Location = new System.Drawing.Point(0, 0);
            this.menuMain.Name = "menuMain";
            this.menuMain.Size = new System.Drawing.Size(509, 24);
            this.menuMain.TabIndex = 1;
            this.menuMain.Text = "menuStrip1";
            // 
            // miFile
            // 
            this.miFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miFileOpen,
            this.miFileSave,
            this.miFileSaveAs,
            this.miFileSaveAll,
            this.miFileRecentFiles});
            this.miFile.Name = "miFile";
            this.miFile.Size = new System.Drawing.Size(37, 20);
            this.miFile.Text = "&File";
            // 
            // miFileOpen
            // 
            this.miFileOpen.Name = "miFileOpen";
            this.miFileOpen.Size = new System.Drawing.Size(134, 22);
            this.miFileOpen.Text = "Open";
            this.miFileOpen.Click += new System.EventHandler(this.miFileOpen_Click);
            // 
            // miFileSave
            // 
            this.miFileSave.Name = "miFileSave";
            this.miFileSave.Size = new System.Drawing.Size(134, 22);
            this.miFileSave.Text = "&Save";
            this.miFileSave.Click += new System.EventHandler(this.miFileSave_Click);
            // 
            // miFileSaveAs
            // 
            this.miFileSaveAs.Name = "miFileSaveAs";
            this.miFileSaveAs.Size = new System.Drawing.Size(134, 22);
            this.miFileSaveAs.Text = "Save &as ...";
            this.miFileSaveAs.Click += new System.EventHandler(this.miFileSaveAs_Click);
            // 
            // miFileSaveAll
            // 
            this.miFileSaveAll.Name = "miFileSaveAll";
            this.miFileSaveAll.Size = new System.Drawing.Size(134, 22);
            this.miFileSaveAll.Text = "Save a&ll";
            this.miFileSaveAll.Click += new System.EventHandler(this.miFileSaveAll_Click);
            // 
            // miFileRecentFiles
            // 
            this.miFileRecentFiles.Name = "miFileRecentFiles";
            this.miFileRecentFiles.Size = new System.Drawing.Size(134, 22);
            this.miFileRecentFiles.Text = "Recent &files";
            // 
            // miNew
            // 
            this.miNew.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miNewConnection,
            this.miNewSchemaComparison,
            this.miNewDataComparison});
            this.miNew.Name = "miNew";
            this.miNew.Size = new System.Drawing.Size(43, 20);
            this.miNew.Text = "&New";
            // 
            // miNewConnection
            // 
            this.miNewConnection.Name = "miNewConnection";
            this.miNewConnection.Size = new System.Drawing.Size(182, 22);
            this.miNewConnection.Text = "&Connection";
            this.miNewConnection.Click += new System.EventHandler(this.miNewConnection_Click);
            // 
            // miNewSchemaComparison
            // 
            this.miNewSchemaComparison.Name = "miNewSchemaComparison";
            this.miNewSchemaComparison.Size = new System.Drawing.Size(182, 22);
            this.miNewSchemaComparison.Text = "&Schema comparison";
            this.miNewSchemaComparison.Click += new System.EventHandler(this.miNewSchemaComparison_Click);
            // 
            // miNewDataComparison
            // 
            this.miNewDataComparison.Name = "miNewDataComparison";
            this.miNewDataComparison.Size = new System.Drawing.Size(182, 22);
            this.miNewDataComparison.Text = "&Data comparison";
            // 
            // miOptions
            // 
            this.miOptions.Name = "miOptions";
            this.miOptions.Size = new System.Drawing.Size(61, 20);
            this.miOptions.Text = "Options";
            this.miOptions.Click += new System.EventHandler(this.miOptions_Click);
            // 
            // cmConnection
            // 
            this.cmConnection.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miConnectionRename,
            this.miConnectionDelete,
            this.toolStripSeparator15,
            this.miConnectionProperties});
            this.cmConnection.Name = "cmConnection";
            this.cmConnection.Size = new System.Drawing.Size(128, 76);
            // 
            // miConnectionRename
            // 
            this.miConnectionRename.Name = "miConnectionRename";
            this.miConnectionRename.Size = new System.Drawing.Size(127, 22);
            this.miConnectionRename.Text = "Rename";
            this.miConnectionRename.Click += new System.EventHandler(this.miConnectionRename_Click);
            // 
            // miConnectionDelete
            // 
            this.miConnectionDelete.Name = "miConnectionDelete";
            this.miConnectionDelete.Size = new System.Drawing.Size(127, 22);
            this.miConnectionDelete.Text = "Delete";
            this.miConnectionDelete.Click += new System.EventHandler(this.miConnectionDelete_Click);
            // 
            // toolStripSeparator15
            // 
            this.toolStripSeparator15.Name = "toolStripSeparator15";
            this.toolStripSeparator15.Size = new System.Drawing.Size(124, 6);
            // 
            // miConnectionProperties
            // 
            this.miConnectionProperties.Name = "miConnectionProperties";
            this.miConnectionProperties.Size = new System.Drawing.Size(127, 22);
            this.miConnectionProperties.Text = "Properties";
            this.miConnectionProperties.Click += new System.EventHandler(this.miConnectionProperties_Click);
            // 
            // cmTable
            // 
            this.cmTable.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miTableEdit,
            this.toolStripSeparator1,
            this.miTableRename,
            this.miTableDelete,
            this.toolStripSeparator4,
            this.miTableScript,
            this.miTableDesign});
            this.cmTable.Name = "cmTable";
            this.cmTable.Size = new System.Drawing.Size(132, 126);
            // 
            // miTableEdit
            // 
            this.miTableEdit.Name = "miTableEdit";
            this.miTableEdit.Size = new System.Drawing.Size(131, 22);
            this.miTableEdit.Text = "Query/edit";
            this.miTableEdit.Click += new System.EventHandler(this.miTableEdit_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(128, 6);
            // 
            // miTableRename
            // 
            this.miTableRename.Name = "miTableRename";
            this.miTableRename.Size = new System.Drawing.Size(131, 22);
            this.miTableRename.Text = "Rename";
            this.miTableRename.Click += new System.EventHandler(this.miTableRename_Click);
            // 
            // miTableDelete
            // 
            this.miTableDelete.Name = "miTableDelete";
            this.miTableDelete.Size = new System.Drawing.Size(131, 22);
            this.miTableDelete.Text = "Delete";
            this.miTableDelete.Click += new System.EventHandler(this.miTableDelete_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(128, 6);
            // 
            // miTableScript
            // 
            this.miTableScript.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miTableScriptCreate,
            this.miTableScriptDrop,
            this.miTableScriptDropCreate,
            this.toolStripSeparator2,
            this.miTableScriptSelect,
            this.miTableScriptInsert,
            this.miTableScriptUpdate,
            this.miTableScriptDelete});
            this.miTableScript.Name = "miTableScript";
            this.miTableScript.Size = new System.Drawing.Size(131, 22);
            this.miTableScript.Text = "Script";
            // 
            // miTableScriptCreate
            // 
            this.miTableScriptCreate.DropDown = this.cmScriptTo;
            this.miTableScriptCreate.Name = "miTableScriptCreate";
            this.miTableScriptCreate.Size = new System.Drawing.Size(173, 22);
            this.miTableScriptCreate.Text = "CREATE";
            this.miTableScriptCreate.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // cmScriptTo
            // 
            this.cmScriptTo.Name = "cmScriptTo";
            this.cmScriptTo.OwnerItem = this.miStoredProcScriptCreate;
            this.cmScriptTo.Size = new System.Drawing.Size(164, 48);
            this.cmScriptTo.QueryTab += new System.EventHandler(this.cmScriptTo_QueryTab);
            this.cmScriptTo.Clipboard += new System.EventHandler(this.cmScriptTo_Clipboard);
            // 
            // miStoredProcScriptDrop
            // 
            this.miStoredProcScriptDrop.DropDown = this.cmScriptTo;
            this.miStoredProcScriptDrop.Name = "miStoredProcScriptDrop";
            this.miStoredProcScriptDrop.Size = new System.Drawing.Size(173, 22);
            this.miStoredProcScriptDrop.Text = "DROP";
            this.miStoredProcScriptDrop.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // miTableScriptDrop
            // 
            this.miTableScriptDrop.DropDown = this.cmScriptTo;
            this.miTableScriptDrop.Name = "miTableScriptDrop";
            this.miTableScriptDrop.Size = new System.Drawing.Size(173, 22);
            this.miTableScriptDrop.Text = "DROP";
            this.miTableScriptDrop.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // miTableScriptDropCreate
            // 
            this.miTableScriptDropCreate.DropDown = this.cmScriptTo;
            this.miTableScriptDropCreate.Name = "miTableScriptDropCreate";
            this.miTableScriptDropCreate.Size = new System.Drawing.Size(173, 22);
            this.miTableScriptDropCreate.Text = "DROP and CREATE";
            this.miTableScriptDropCreate.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(170, 6);
            // 
            // miTableScriptSelect
            // 
            this.miTableScriptSelect.DropDown = this.cmScriptTo;
            this.miTableScriptSelect.Name = "miTableScriptSelect";
            this.miTableScriptSelect.Size = new System.Drawing.Size(173, 22);
            this.miTableScriptSelect.Text = "SELECT";
            this.miTableScriptSelect.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // miTableScriptInsert
            // 
            this.miTableScriptInsert.DropDown = this.cmScriptTo;
            this.miTableScriptInsert.Name = "miTableScriptInsert";
            this.miTableScriptInsert.Size = new System.Drawing.Size(173, 22);
            this.miTableScriptInsert.Text = "INSERT";
            this.miTableScriptInsert.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // miTableScriptUpdate
            // 
            this.miTableScriptUpdate.DropDown = this.cmScriptTo;
            this.miTableScriptUpdate.Name = "miTableScriptUpdate";
            this.miTableScriptUpdate.Size = new System.Drawing.Size(173, 22);
            this.miTableScriptUpdate.Text = "UPDATE";
            this.miTableScriptUpdate.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // miTableScriptDelete
            // 
            this.miTableScriptDelete.DropDown = this.cmScriptTo;
            this.miTableScriptDelete.Name = "miTableScriptDelete";
            this.miTableScriptDelete.Size = new System.Drawing.Size(173, 22);
            this.miTableScriptDelete.Text = "DELETE";
            this.miTableScriptDelete.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // miTableDesign
            // 
            this.miTableDesign.Name = "miTableDesign";
            this.miTableDesign.Size = new System.Drawing.Size(131, 22);
            this.miTableDesign.Text = "Properties";
            this.miTableDesign.Click += new System.EventHandler(this.miTableProperties_Click);
            // 
            // miLinkedServerScriptDropCreate
            // 
            this.miLinkedServerScriptDropCreate.DropDown = this.cmScriptTo;
            this.miLinkedServerScriptDropCreate.Name = "miLinkedServerScriptDropCreate";
            this.miLinkedServerScriptDropCreate.Size = new System.Drawing.Size(173, 22);
            this.miLinkedServerScriptDropCreate.Text = "DROP and CREATE";
            this.miLinkedServerScriptDropCreate.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // miLinkedServerScriptDrop
            // 
            this.miLinkedServerScriptDrop.DropDown = this.cmScriptTo;
            this.miLinkedServerScriptDrop.Name = "miLinkedServerScriptDrop";
            this.miLinkedServerScriptDrop.Size = new System.Drawing.Size(173, 22);
            this.miLinkedServerScriptDrop.Text = "DROP";
            this.miLinkedServerScriptDrop.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // miLinkedServerScriptCreate
            // 
            this.miLinkedServerScriptCreate.DropDown = this.cmScriptTo;
            this.miLinkedServerScriptCreate.Name = "miLinkedServerScriptCreate";
            this.miLinkedServerScriptCreate.Size = new System.Drawing.Size(173, 22);
            this.miLinkedServerScriptCreate.Text = "CREATE";
            this.miLinkedServerScriptCreate.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // miStoredProcScriptDropCreate
            // 
            this.miStoredProcScriptDropCreate.DropDown = this.cmScriptTo;
            this.miStoredProcScriptDropCreate.Name = "miStoredProcScriptDropCreate";
            this.miStoredProcScriptDropCreate.Size = new System.Drawing.Size(173, 22);
            this.miStoredProcScriptDropCreate.Text = "DROP and CREATE";
            this.miStoredProcScriptDropCreate.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // miFunctionScalarScriptCreate
            // 
            this.miFunctionScalarScriptCreate.DropDown = this.cmScriptTo;
            this.miFunctionScalarScriptCreate.Name = "miFunctionScalarScriptCreate";
            this.miFunctionScalarScriptCreate.Size = new System.Drawing.Size(173, 22);
            this.miFunctionScalarScriptCreate.Text = "CREATE";
            this.miFunctionScalarScriptCreate.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // miFunctionScalarScriptDrop
            // 
            this.miFunctionScalarScriptDrop.DropDown = this.cmScriptTo;
            this.miFunctionScalarScriptDrop.Name = "miFunctionScalarScriptDrop";
            this.miFunctionScalarScriptDrop.Size = new System.Drawing.Size(173, 22);
            this.miFunctionScalarScriptDrop.Text = "DROP";
            this.miFunctionScalarScriptDrop.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // miFunctionScalarScriptDropCreate
            // 
            this.miFunctionScalarScriptDropCreate.DropDown = this.cmScriptTo;
            this.miFunctionScalarScriptDropCreate.Name = "miFunctionScalarScriptDropCreate";
            this.miFunctionScalarScriptDropCreate.Size = new System.Drawing.Size(173, 22);
            this.miFunctionScalarScriptDropCreate.Text = "DROP and CREATE";
            this.miFunctionScalarScriptDropCreate.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // miFunctionTableScriptDrop
            // 
            this.miFunctionTableScriptDrop.DropDown = this.cmScriptTo;
            this.miFunctionTableScriptDrop.Name = "miFunctionTableScriptDrop";
            this.miFunctionTableScriptDrop.Size = new System.Drawing.Size(173, 22);
            this.miFunctionTableScriptDrop.Text = "DROP";
            this.miFunctionTableScriptDrop.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // miFunctionTableScriptDropCreate
            // 
            this.miFunctionTableScriptDropCreate.DropDown = this.cmScriptTo;
            this.miFunctionTableScriptDropCreate.Name = "miFunctionTableScriptDropCreate";
            this.miFunctionTableScriptDropCreate.Size = new System.Drawing.Size(173, 22);
            this.miFunctionTableScriptDropCreate.Text = "DROP and CREATE";
            this.miFunctionTableScriptDropCreate.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // miTriggerScriptCreate
            // 
            this.miTriggerScriptCreate.DropDown = this.cmScriptTo;
            this.miTriggerScriptCreate.Name = "miTriggerScriptCreate";
            this.miTriggerScriptCreate.Size = new System.Drawing.Size(173, 22);
            this.miTriggerScriptCreate.Text = "CREATE";
            this.miTriggerScriptCreate.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // miTriggerScriptDrop
            // 
            this.miTriggerScriptDrop.DropDown = this.cmScriptTo;
            this.miTriggerScriptDrop.Name = "miTriggerScriptDrop";
            this.miTriggerScriptDrop.Size = new System.Drawing.Size(173, 22);
            this.miTriggerScriptDrop.Text = "DROP";
            this.miTriggerScriptDrop.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // miTriggerScriptDropCreate
            // 
            this.miTriggerScriptDropCreate.DropDown = this.cmScriptTo;
            this.miTriggerScriptDropCreate.Name = "miTriggerScriptDropCreate";
            this.miTriggerScriptDropCreate.Size = new System.Drawing.Size(173, 22);
            this.miTriggerScriptDropCreate.Text = "DROP and CREATE";
            this.miTriggerScriptDropCreate.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // miViewScriptCreate
            // 
            this.miViewScriptCreate.DropDown = this.cmScriptTo;
            this.miViewScriptCreate.Name = "miViewScriptCreate";
            this.miViewScriptCreate.Size = new System.Drawing.Size(173, 22);
            this.miViewScriptCreate.Text = "CREATE";
            this.miViewScriptCreate.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // miViewScriptDrop
            // 
            this.miViewScriptDrop.DropDown = this.cmScriptTo;
            this.miViewScriptDrop.Name = "miViewScriptDrop";
            this.miViewScriptDrop.Size = new System.Drawing.Size(173, 22);
            this.miViewScriptDrop.Text = "DROP";
            this.miViewScriptDrop.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // miJobScriptDrop
            // 
            this.miJobScriptDrop.DropDown = this.cmJobScript;
            this.miJobScriptDrop.Name = "miJobScriptDrop";
            this.miJobScriptDrop.Size = new System.Drawing.Size(173, 22);
            this.miJobScriptDrop.Text = "DROP";
            this.miJobScriptDrop.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // cmJobScript
            // 
            this.cmJobScript.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miJobScriptById,
            this.miJobScriptByName});
            this.cmJobScript.Name = "cmJobScript";
            this.cmJobScript.OwnerItem = this.miJobScriptCreate;
            this.cmJobScript.Size = new System.Drawing.Size(123, 48);
            // 
            // miJobScriptById
            // 
            this.miJobScriptById.DropDown = this.cmScriptTo;
            this.miJobScriptById.Name = "miJobScriptById";
            this.miJobScriptById.Size = new System.Drawing.Size(122, 22);
            this.miJobScriptById.Text = "By ID";
            this.miJobScriptById.DropDownOpened += new System.EventHandler(this.miAnyJobScript_Item_DropDownOpened);
            // 
            // miJobScriptByName
            // 
            this.miJobScriptByName.DropDown = this.cmScriptTo;
            this.miJobScriptByName.Name = "miJobScriptByName";
            this.miJobScriptByName.Size = new System.Drawing.Size(122, 22);
            this.miJobScriptByName.Text = "By Name";
            this.miJobScriptByName.DropDownOpened += new System.EventHandler(this.miAnyJobScript_Item_DropDownOpened);
            // 
            // miJobScriptDropCreate
            // 
            this.miJobScriptDropCreate.DropDown = this.cmJobScript;
            this.miJobScriptDropCreate.Name = "miJobScriptDropCreate";
            this.miJobScriptDropCreate.Size = new System.Drawing.Size(173, 22);
            this.miJobScriptDropCreate.Text = "DROP and CREATE";
            this.miJobScriptDropCreate.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // miJobScriptCreate
            // 
            this.miJobScriptCreate.DropDown = this.cmJobScript;
            this.miJobScriptCreate.Name = "miJobScriptCreate";
            this.miJobScriptCreate.Size = new System.Drawing.Size(173, 22);
            this.miJobScriptCreate.Text = "CREATE";
            this.miJobScriptCreate.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // miViewScriptDropCreate
            // 
            this.miViewScriptDropCreate.DropDown = this.cmScriptTo;
            this.miViewScriptDropCreate.Name = "miViewScriptDropCreate";
            this.miViewScriptDropCreate.Size = new System.Drawing.Size(173, 22);
            this.miViewScriptDropCreate.Text = "DROP and CREATE";
            this.miViewScriptDropCreate.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // miFunctionTableScriptCreate
            // 
            this.miFunctionTableScriptCreate.DropDown = this.cmScriptTo;
            this.miFunctionTableScriptCreate.Name = "miFunctionTableScriptCreate";
            this.miFunctionTableScriptCreate.Size = new System.Drawing.Size(173, 22);
            this.miFunctionTableScriptCreate.Text = "CREATE";
            this.miFunctionTableScriptCreate.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // miFunctionScalarScriptSelect
            // 
            this.miFunctionScalarScriptSelect.DropDown = this.cmScriptTo;
            this.miFunctionScalarScriptSelect.Name = "miFunctionScalarScriptSelect";
            this.miFunctionScalarScriptSelect.Size = new System.Drawing.Size(173, 22);
            this.miFunctionScalarScriptSelect.Text = "SELECT";
            this.miFunctionScalarScriptSelect.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // miDropAndCreate
            // 
            this.miDropAndCreate.DropDown = this.cmScriptTo;
            this.miDropAndCreate.Name = "miDropAndCreate";
            this.miDropAndCreate.Size = new System.Drawing.Size(173, 22);
            this.miDropAndCreate.Text = "DROP and CREATE";
            // 
            // miCreate
            // 
            this.miCreate.DropDown = this.cmScriptTo;
            this.miCreate.Name = "miCreate";
            this.miCreate.Size = new System.Drawing.Size(173, 22);
            this.miCreate.Text = "CREATE";
            // 
            // miDrop
            // 
            this.miDrop.DropDown = this.cmScriptTo;
            this.miDrop.Name = "miDrop";
            this.miDrop.Size = new System.Drawing.Size(173, 22);
            this.miDrop.Text = "DROP";
            // 
            // miDatabaseScriptCreate
            // 
            this.miDatabaseScriptCreate.DropDown = this.cmScriptTo;
            this.miDatabaseScriptCreate.Name = "miDatabaseScriptCreate";
            this.miDatabaseScriptCreate.Size = new System.Drawing.Size(173, 22);
            this.miDatabaseScriptCreate.Text = "CREATE";
            this.miDatabaseScriptCreate.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // miDatabaseScriptDrop
            // 
            this.miDatabaseScriptDrop.DropDown = this.cmScriptTo;
            this.miDatabaseScriptDrop.Name = "miDatabaseScriptDrop";
            this.miDatabaseScriptDrop.Size = new System.Drawing.Size(173, 22);
            this.miDatabaseScriptDrop.Text = "DROP";
            this.miDatabaseScriptDrop.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // miDatabaseScriptDropCreate
            // 
            this.miDatabaseScriptDropCreate.DropDown = this.cmScriptTo;
            this.miDatabaseScriptDropCreate.Name = "miDatabaseScriptDropCreate";
            this.miDatabaseScriptDropCreate.Size = new System.Drawing.Size(173, 22);
            this.miDatabaseScriptDropCreate.Text = "DROP and CREATE";
            this.miDatabaseScriptDropCreate.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // cmStoredProc
            // 
            this.cmStoredProc.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miStoredProcExecute,
            this.toolStripSeparator6,
            this.miStoredProcRename,
            this.miStoredProcDelete,
            this.toolStripSeparator7,
            this.miStoredProcScript,
            this.miStoredProcModify});
            this.cmStoredProc.Name = "cmStoredProc";
            this.cmStoredProc.Size = new System.Drawing.Size(127, 126);
            // 
            // miStoredProcExecute
            // 
            this.miStoredProcExecute.Name = "miStoredProcExecute";
            this.miStoredProcExecute.Size = new System.Drawing.Size(126, 22);
            this.miStoredProcExecute.Text = "Execute ...";
            this.miStoredProcExecute.Click += new System.EventHandler(this.miStoredProcExecute_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(123, 6);
            // 
            // miStoredProcRename
            // 
            this.miStoredProcRename.Name = "miStoredProcRename";
            this.miStoredProcRename.Size = new System.Drawing.Size(126, 22);
            this.miStoredProcRename.Text = "Rename";
            this.miStoredProcRename.Click += new System.EventHandler(this.miStoredProcRename_Click);
            // 
            // miStoredProcDelete
            // 
            this.miStoredProcDelete.Name = "miStoredProcDelete";
            this.miStoredProcDelete.Size = new System.Drawing.Size(126, 22);
            this.miStoredProcDelete.Text = "Delete";
            this.miStoredProcDelete.Click += new System.EventHandler(this.miStoredProcDelete_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(123, 6);
            // 
            // miStoredProcScript
            // 
            this.miStoredProcScript.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miStoredProcScriptCreate,
            this.miStoredProcScriptDrop,
            this.miStoredProcScriptDropCreate,
            this.toolStripSeparator25});
            this.miStoredProcScript.Name = "miStoredProcScript";
            this.miStoredProcScript.Size = new System.Drawing.Size(126, 22);
            this.miStoredProcScript.Text = "Script";
            // 
            // miStoredProcScriptCreate
            // 
            this.miStoredProcScriptCreate.DropDown = this.cmScriptTo;
            this.miStoredProcScriptCreate.Name = "miStoredProcScriptCreate";
            this.miStoredProcScriptCreate.Size = new System.Drawing.Size(173, 22);
            this.miStoredProcScriptCreate.Text = "CREATE";
            this.miStoredProcScriptCreate.DropDownOpened += new System.EventHandler(this.miAnyScript_Item_DropDownOpened);
            // 
            // toolStripSeparator25
            // 
            this.toolStripSeparator25.Name = "toolStripSeparator25";
            this.toolStripSeparator25.Size = new System.Drawing.Size(170, 6);
            // 
            // miStoredProcModify
            // 
            this.miStoredProcModify.Name = "miStoredProcModify";
            this.miStoredProcModify.Size = new System.Drawing.Size(126, 22);
            this.miStoredProcModify.Text = "Modify ...";
            this.miStoredProcModify.Click += new System.EventHandler(this.miStoredProcModify_Click);
            // 
            // cmFunctionScalar
            // 
            this.cmFunctionScalar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miFunctionScalarExecute,
            this.toolStripSeparator18,
            this.miFunctionScalarRename,
            this.miFunctionScalarDelete,
            this.toolStripSeparator19,
            this.miFunctionScalarScript,
            this.miFunctionScalarModify});
            this.cmFunctionScalar.Name = "cmFunctionScalar";
            this.cmFunctionScalar.Size = new System.Drawing.Size(127, 126);
            // 
            // miFunctionScalarExecute
            // 
            this.miFunctionScalarExecute.Name = "miFunctionScalarExecute";
            this.miFunctionScalarExecute.Size = new System.Drawing.Size(126, 22);
            this.miFunctionScalarExecute.Text = "Execute ...";
            this.miFunctionScalarExecute.Click += new System.EventHandler(this.miFunctionScalarExecute_Click);
            // 
            // toolStripSeparator18
            // 
            this.toolStripSeparator18.Name = "toolStripSeparator18";
            this.toolStripSeparator18.Size = new System.Drawing.Size(123, 6);
            // 
            // miFunctionScalarRename
            // 
            this.miFunctionScalarRename.Name = "miFunctionScalarRename";
            this.miFunctionScalarRename.Size = new System.Drawing.Size(126, 22);
            this.miFunctionScalarRename.Text = "Rename";
            this.miFunctionScalarRename.Click += new System.EventHandler(this.miFunctionScalarRename_Click);
            // 
            // miFunctionScalarDelete
            // 
            this.miFunctionScalarDelete.Name = "miFunctionScalarDelete";
            this.miFunctionScalarDelete.Size = new System.Drawing.Size(126, 22);
            this.miFunctionScalarDelete.Text = "Delete";
            this.miFunctionScalarDelete.Click += new System.EventHandler(this.miFunctionScalarDelete_Click);
            // 
            // toolStripSeparator19
            // 
            this.toolStripSeparator19.Name = "toolStripSeparator19";
            this.toolStripSeparator19.Size = new System.Drawing.Size(123, 6);
            // 
            // miFunctionScalarScript
            // 
            this.miFunctionScalarScript.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miFunctionScalarScriptCreate,
            this.miFunctionScalarScriptDrop,
            this.miFunctionScalarScriptDropCreate,
            this.toolStripSeparator24,
            this.miFunctionScalarScriptSelect});
            this.miFunctionScalarScript.Name = "miFunctionScalarScript";
            this.miFunctionScalarScript.Size = new System.Drawing.Size(126, 22);
            this.miFunctionScalarScript.Text = "Script";
            // 
            // toolStripSeparator24
            // 
            this.toolStripSeparator24.Name = "toolStripSeparator24";
            this.toolStripSeparator24.Size = new System.Drawing.Size(170, 6);
            // 
            // miFunctionScalarModify
            // 
            this.miFunctionScalarModify.Name = "miFunctionScalarModify";
            this.miFunctionScalarModify.Size = new System.Drawing.Size(126, 22);
            this.miFunctionScalarModify.Text = "Modify ...";
            this.miFunctionScalarModify.Click += new System.EventHandler(this.miFunctionScalarModify_Click);
            // 
            // cmFunctionTable
            // 
            this.cmFunctionTable.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miFunctionTableExecute,
            this.toolStripSeparator16,
            this.miFunctionTableRename,
            this.miFunctionTableDelete,
            this.toolStripSeparator17,
            this.miFunctionTableScript,
            this.miFunctionTableModify});
            this.cmFunctionTable.Name = "cmFunctionTable";
            this.cmFunctionTable.Size = new System.Drawing.Size(127, 126);
            // 
            // miFunctionTableExecute
            // 
            this.miFunctionTableExecute.Name = "miFunctionTableExecute";
            this.miFunctionTableExecute.Size = new System.Drawing.Size(126, 22);
            this.miFunctionTableExecute.Text = "Execute ...";
            this.miFunctionTableExecute.Click += new System.EventHandler(this.miFunctionTableExecute_Click);
            // 
            // toolStripSeparator16
            // 
            this.toolStripSeparator16.Name = "toolStripSeparator16";
            this.toolStripSeparator16.Size = new System.Drawing.Size(123, 6);
            // 
            // miFunctionTableRename
            // 
            this.miFunctionTableRename.Name = "miFunctionTableRename";
            this.miFunctionTableRename.Size = new System.Drawing.Size(126, 22);
            this.miFunctionTableRename.Text = "Rename";
            this.miFunctionTableRename.Click += new System.EventHandler(this.miFunctionTableRename_Click);
            // 
            // miFunctionTableDelete
            // 
            this.miFunctionTableDelete.Name = "miFunctionTableDelete";
            this.miFunctionTableDelete.Size = new System.Drawing.Size(126, 22);
            this.miFunctionTableDelete.Text = "Delete";
            this.miFunctionTableDelete.Click += new System.EventHandler(this.miFunctionTableDelete_Click);
            // 
            // toolStripSeparator17
            // 
            this.toolStripSeparator17.Name = "toolStripSeparator17";
            this.toolStripSeparator17.Size = new System.Drawing.Size(123, 6);
            // 
            // miFunctionTableScript
            // 
            this.miFunctionTableScript.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miFunctionTableScriptCreate,
            this.miFunctionTableScriptDrop,
            this.miFunctionTableScriptDropCreate,
            this.toolStripSeparator23});
            this.miFunctionTableScript.Name = "miFunctionTableScript";
            this.miFunctionTableScript.Size = new System.Drawing.Size(126, 22);
            this.miFunctionTableScript.Text = "Script";
            // 
            // toolStripSeparator23
            // 
            this.toolStripSeparator23.Name = "toolStripSeparator23";
            this.toolStripSeparator23.Size = new System.Drawing.Size(170, 6);
            // 
            // miFunctionTableModify
            // 
            this.miFunctionTableModify.Name = "miFunctionTableModify";
            this.miFunctionTableModify.Size = new System.Drawing.Size(126, 22);
            this.miFunctionTableModify.Text = "Modify ...";
            this.miFunctionTableModify.Click += new System.EventHandler(this.miFunctionTableModify_Click);
            // 
            // cmStoredProcs
            // 
            this.cmStoredProcs.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miStoredProcsNew});
            this.cmStoredProcs.Name = "cmStoredProcs";
            this.cmStoredProcs.Size = new System.Drawing.Size(127, 26);
            // 
            // miStoredProcsNew
            // 
            this.miStoredProcsNew.Name = "miStoredProcsNew";
            this.miStoredProcsNew.Size = new System.Drawing.Size(126, 22);
            this.miStoredProcsNew.Text = "New SP ...";
            this.miStoredProcsNew.Click += new System.EventHandler(this.miStoredProcsNew_Click);
            // 
            // cmDatabases
            // 
            this.cmDatabases.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miDatabasesNew,
            this.miDatabasesRestore});
            this.cmDatabases.Name = "cmDatabases";
            this.cmDatabases.Size = new System.Drawing.Size(161, 48);
            // 
            // miDatabasesNew
            // 
            this.miDatabasesNew.Name = "miDatabasesNew";
            this.miDatabasesNew.Size = new System.Drawing.Size(160, 22);
            this.miDatabasesNew.Text = "New database ...";
            this.miDatabasesNew.Click += new System.EventHandler(this.miDatabasesNew_Click);
            // 
            // miDatabasesRestore
            // 
            this.miDatabasesRestore.Name = "miDatabasesRestore";
            this.miDatabasesRestore.Size = new System.Drawing.Size(160, 22);
            this.miDatabasesRestore.Text = "Restore ...";
            this.miDatabasesRestore.Click += new System.EventHandler(this.miDatabasesRestore_Click);
            // 
            // cmTables
            // 
            this.cmTables.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miTablesNew});
            this.cmTables.Name = "cmTables";
            this.cmTables.Size = new System.Drawing.Size(140, 26);
            // 
            // miTablesNew
            // 
            this.miTablesNew.Name = "miTablesNew";
            this.miTablesNew.Size = new System.Drawing.Size(139, 22);
            this.miTablesNew.Text = "New table ...";
            this.miTablesNew.Click += new System.EventHandler(this.miTablesNew_Click);
            // 
            // cmUsers
            // 
            this.cmUsers.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miUsersNew});
            this.cmUsers.Name = "cmUsers";
            this.cmUsers.Size = new System.Drawing.Size(136, 26);
            // 
            // miUsersNew
            // 
            this.miUsersNew.Name = "miUsersNew";
            this.miUsersNew.Size = new System.Drawing.Size(135, 22);
            this.miUsersNew.Text = "New user ...";
            this.miUsersNew.Click += new System.EventHandler(this.miUsersNew_Click);
            // 
            // cmUser
            // 
            this.cmUser.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miUserScript,
            this.toolStripSeparator5,
            this.miUserRename,
            this.miUserDelete,
            this.toolStripSeparator3,
            this.miUserProperties});
            this.cmUser.Name = "cmUser";
            this.cmUser.Size = new System.Drawing.Size(128, 104);
            // 
            // miUserScript
            // 
            this.miUserScript.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miCreate,
            this.miDrop,
            this.miDropAndCreate});
            this.miUserScript.Name = "miUserScript";
            this.miUserScript.Size = new System.Drawing.Size(127, 22);
            this.miUserScript.Text = "Script";
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(124, 6);
            // 
            // miUserRename
            // 
            this.miUserRename.Name = "miUserRename";
            this.miUserRename.Size = new System.Drawing.Size(127, 22);
            this.miUserRename.Text = "Rename";
            this.miUserRename.Click += new System.EventHandler(this.miUserRename_Click);
            // 
            // miUserDelete
            // 
            this.miUserDelete.Name = "miUserDelete";
            this.miUserDelete.Size = new System.Drawing.Size(127, 22);
            this.miUserDelete.Text = "Delete";
            this.miUserDelete.Click += new System.EventHandler(this.miUserDelete_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(124, 6);
            // 
            // miUserProperties
            // 
            this.miUserProperties.Name = "miUserProperties";
            this.miUserProperties.Size = new System.Drawing.Size(127, 22);
            this.miUserProperties.Text = "Properties";
            this.miUserProperties.Click += new System.EventHandler(this.miUserProperties_Click);
            // 
            // cmDatabase
            // 
            this.cmDatabase.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miDatabaseBackup,
            this.toolStripSeparator11,
            this.miDatabaseScript,
            this.toolStripSeparator9,
            this.miDatabaseRename,
            this.miDatabaseDelete,
            this.toolStripSeparator10,
            this.miDatabaseProperties});
            this.cmDatabase.Name = "cmDatabase";
            this.cmDatabase.Size = new System.Drawing.Size(129, 132);
            // 
            // miDatabaseBackup
            // 
            this.miDatabaseBackup.Name = "miDatabaseBackup";
            this.miDatabaseBackup.Size = new System.Drawing.Size(128, 22);
            this.miDatabaseBackup.Text = "Back up ...";
            this.miDatabaseBackup.Click += new System.EventHandler(this.miDatabaseBackup_Click);
            // 
            // toolStripSeparator11
            // 
            this.toolStripSeparator11.Name = "toolStripSeparator11";
            this.toolStripSeparator11.Size = new System.Drawing.Size(125, 6);
            // 
            // miDatabaseScript
            // 
            this.miDatabaseScript.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miDatabaseScriptCreate,
            this.miDatabaseScriptDrop,
            this.miDatabaseScriptDropCreate});
            this.miDatabaseScript.Name = "miDatabaseScript";
            this.miDatabaseScript.Size = new System.Drawing.Size(128, 22);
            this.miDatabaseScript.Text = "Script";
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(125, 6);
            // 
            // miDatabaseRename
            // 
            this.miDatabaseRename.Name = "miDatabaseRename";
            this.miDatabaseRename.Size = new System.Drawing.Size(128, 22);
            this.miDatabaseRename.Text = "Rename";
            this.miDatabaseRename.Click += new System.EventHandler(this.miDatabaseRename_Click);
            // 
            // miDatabaseDelete
            // 
            this.miDatabaseDelete.Name = "miDatabaseDelete";
            this.miDatabaseDelete.Size = new System.Drawing.Size(128, 22);
            this.miDatabaseDelete.Text = "Delete";
            this.miDatabaseDelete.Click += new System.EventHandler(this.miDatabaseDelete_Click);
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            this.toolStripSeparator10.Size = new System.Drawing.Size(125, 6);
            // 
            // miDatabaseProperties
            // 
            this.miDatabaseProperties.Name = "miDatabaseProperties";
            this.miDatabaseProperties.Size = new System.Drawing.Size(128, 22);
            this.miDatabaseProperties.Text = "Properties";
            this.miDatabaseProperties.Click += new System.EventHandler(this.miDatabaseProperties_Click);
            // 
            // cmTrigger
            // 
            this.cmTrigger.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miTriggerRename,
            this.miTriggerDelete,
            this.toolStripSeparator12,
            this.miTriggerScript,
            this.miTriggerModify});
            this.cmTrigger.Name = "cmTrigger";
            this.cmTrigger.Size = new System.Drawing.Size(125, 98);
            // 
            // miTriggerRename
            // 
            this.miTriggerRename.Name = "miTriggerRename";
            this.miTriggerRename.Size = new System.Drawing.Size(124, 22);
            this.miTriggerRename.Text = "Rename";
            this.miTriggerRename.Click += new System.EventHandler(this.miTriggerRename_Click);
            // 
            // miTriggerDelete
            // 
            this.miTriggerDelete.Name = "miTriggerDelete";
            this.miTriggerDelete.Size = new System.Drawing.Size(124, 22);
            this.miTriggerDelete.Text = "Delete";
            this.miTriggerDelete.Click += new System.EventHandler(this.miTriggerDelete_Click);
            // 
            // toolStripSeparator12
            // 
            this.toolStripSeparator12.Name = "toolStripSeparator12";
            this.toolStripSeparator12.Size = new System.Drawing.Size(121, 6);
            // 
            // miTriggerScript
            // 
            this.miTriggerScript.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miTriggerScriptCreate,
            this.miTriggerScriptDrop,
            this.miTriggerScriptDropCreate,
            this.toolStripSeparator27});
            this.miTriggerScript.Name = "miTriggerScript";
            this.miTriggerScript.Size = new System.Drawing.Size(124, 22);
            this.miTriggerScript.Text = "Script";
            // 
            // toolStripSeparator27
            // 
            this.toolStripSeparator27.Name = "toolStripSeparator27";
            this.toolStripSeparator27.Size = new System.Drawing.Size(170, 6);
            // 
            // miTriggerModify
            // 
            this.miTriggerModify.Name = "miTriggerModify";
            this.miTriggerModify.Size = new System.Drawing.Size(124, 22);
            this.miTriggerModify.Text = "Modify ...";
            this.miTriggerModify.Click += new System.EventHandler(this.miTriggerModify_Click);
            // 
            // cmView
            // 
            this.cmView.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miViewEdit,
            this.toolStripSeparator20,
            this.miViewRename,
            this.miViewDelete,
            this.toolStripSeparator8,
            this.miViewScript,
            this.miViewModify});
            this.cmView.Name = "cmView";
            this.cmView.Size = new System.Drawing.Size(132, 126);
            // 
            // miViewEdit
            // 
            this.miViewEdit.Name = "miViewEdit";
            this.miViewEdit.Size = new System.Drawing.Size(131, 22);
            this.miViewEdit.Text = "Query/edit";
            this.miViewEdit.Click += new System.EventHandler(this.miViewEdit_Click);
            // 
            // toolStripSeparator20
            // 
            this.toolStripSeparator20.Name = "toolStripSeparator20";
            this.toolStripSeparator20.Size = new System.Drawing.Size(128, 6);
            // 
            // miViewRename
            // 
            this.miViewRename.Enabled = false;
            this.miViewRename.Name = "miViewRename";
            this.miViewRename.Size = new System.Drawing.Size(131, 22);
            this.miViewRename.Text = "Rename";
            this.miViewRename.Click += new System.EventHandler(this.miViewRename_Click);
            // 
            // miViewDelete
            // 
            this.miViewDelete.Name = "miViewDelete";
            this.miViewDelete.Size = new System.Drawing.Size(131, 22);
            this.miViewDelete.Text = "Delete";
            this.miViewDelete.Click += new System.EventHandler(this.miViewDelete_Click);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(128, 6);
            // 
            // miViewScript
            // 
            this.miViewScript.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miViewScriptCreate,
            this.miViewScriptDrop,
            this.miViewScriptDropCreate,
            this.toolStripSeparator26});
            this.miViewScript.Name = "miViewScript";
            this.miViewScript.Size = new System.Drawing.Size(131, 22);
            this.miViewScript.Text = "Script";
            // 
            // toolStripSeparator26
            // 
            this.toolStripSeparator26.Name = "toolStripSeparator26";
            this.toolStripSeparator26.Size = new System.Drawing.Size(170, 6);
            // 
            // miViewModify
            // 
            this.miViewModify.Name = "miViewModify";
            this.miViewModify.Size = new System.Drawing.Size(131, 22);
            this.miViewModify.Text = "Modify ...";
            this.miViewModify.Click += new System.EventHandler(this.miViewModify_Click);
            // 
            // cmSynonym
            // 
            this.cmSynonym.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miSynonymRename,
            this.miSynonymDelete,
            this.toolStripSeparator13,
            this.miSynonymModify});
            this.cmSynonym.Name = "cmSynonym";
            this.cmSynonym.Size = new System.Drawing.Size(125, 76);
            // 
            // miSynonymRename
            // 
            this.miSynonymRename.Name = "miSynonymRename";
            this.miSynonymRename.Size = new System.Drawing.Size(124, 22);
            this.miSynonymRename.Text = "Rename";
            this.miSynonymRename.Click += new System.EventHandler(this.miSynonymRename_Click);
            // 
            // miSynonymDelete
            // 
            this.miSynonymDelete.Name = "miSynonymDelete";
            this.miSynonymDelete.Size = new System.Drawing.Size(124, 22);
            this.miSynonymDelete.Text = "Delete";
            this.miSynonymDelete.Click += new System.EventHandler(this.miSynonymDelete_Click);
            // 
            // toolStripSeparator13
            // 
            this.toolStripSeparator13.Name = "toolStripSeparator13";
            this.toolStripSeparator13.Size = new System.Drawing.Size(121, 6);
            // 
            // miSynonymModify
            // 
            this.miSynonymModify.Name = "miSynonymModify";
            this.miSynonymModify.Size = new System.Drawing.Size(124, 22);
            this.miSynonymModify.Text = "Modify ...";
            this.miSynonymModify.Click += new System.EventHandler(this.miSynonymModify_Click);
            // 
            // cmViews
            // 
            this.cmViews.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miViewsNew});
            this.cmViews.Name = "cmViews";
            this.cmViews.Size = new System.Drawing.Size(138, 26);
            // 
            // miViewsNew
            // 
            this.miViewsNew.Name = "miViewsNew";
            this.miViewsNew.Size = new System.Drawing.Size(137, 22);
            this.miViewsNew.Text = "New view ...";
            this.miViewsNew.Click += new System.EventHandler(this.miViewsNew_Click);
            // 
            // cmSchema
            // 
            this.cmSchema.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miSchemaDelete});
            this.cmSchema.Name = "cmSchema";
            this.cmSchema.Size = new System.Drawing.Size(108, 26);
            // 
            // miSchemaDelete
            // 
            this.miSchemaDelete.Name = "miSchemaDelete";
            this.miSchemaDelete.Size = new System.Drawing.Size(107, 22);
            this.miSchemaDelete.Text = "Delete";
            this.miSchemaDelete.Click += new System.EventHandler(this.miSchemaDelete_Click);
            // 
            // cmTreeView
            // 
            this.cmTreeView.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miTreeViewNewFolder,
            this.miTreeViewNewConnection});
            this.cmTreeView.Name = "cmTreeView";
            this.cmTreeView.Size = new System.Drawing.Size(174, 48);
            // 
            // miTreeViewNewFolder
            // 
            this.miTreeViewNewFolder.Name = "miTreeViewNewFolder";
            this.miTreeViewNewFolder.Size = new System.Drawing.Size(173, 22);
            this.miTreeViewNewFolder.Text = "New &folder ...";
            this.miTreeViewNewFolder.Click += new System.EventHandler(this.miTreeViewNewFolder_Click);
            // 
            // miTreeViewNewConnection
            // 
            this.miTreeViewNewConnection.Name = "miTreeViewNewConnection";
            this.miTreeViewNewConnection.Size = new System.Drawing.Size(173, 22);
            this.miTreeViewNewConnection.Text = "New &connection ...";
            this.miTreeViewNewConnection.Click += new System.EventHandler(this.miTreeViewNewConnection_Click);
            // 
            // cmFolder
            // 
            this.cmFolder.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miFolderNewFolder,
            this.miFolderNewConnection,
            this.toolStripSeparator14,
            this.miFolderRename,
            this.miFolderDelete});
            this.cmFolder.Name = "cmFolder";
            this.cmFolder.Size = new System.Drawing.Size(174, 98);
            // 
            // miFolderNewFolder
            // 
            this.miFolderNewFolder.Name = "miFolderNewFolder";
            this.miFolderNewFolder.Size = new System.Drawing.Size(173, 22);
            this.miFolderNewFolder.Text = "New &folder ...";
            this.miFolderNewFolder.Click += new System.EventHandler(this.miFolderNewFolder_Click);
            // 
            // miFolderNewConnection
            // 
            this.miFolderNewConnection.Name = "miFolderNewConnection";
            this.miFolderNewConnection.Size = new System.Drawing.Size(173, 22);
            this.miFolderNewConnection.Text = "New &connection ...";
            this.miFolderNewConnection.Click += new System.EventHandler(this.miFolderNewConnection_Click);
            // 
            // toolStripSeparator14
            // 
            this.toolStripSeparator14.Name = "toolStripSeparator14";
            this.toolStripSeparator14.Size = new System.Drawing.Size(170, 6);
            // 
            // miFolderRename
            // 
            this.miFolderRename.Name = "miFolderRename";
            this.miFolderRename.Size = new System.Drawing.Size(173, 22);
            this.miFolderRename.Text = "Rename";
            this.miFolderRename.Click += new System.EventHandler(this.miFolderRename_Click);
            // 
            // miFolderDelete
            // 
            this.miFolderDelete.Name = "miFolderDelete";
            this.miFolderDelete.Size = new System.Drawing.Size(173, 22);
            this.miFolderDelete.Text = "Delete";
            this.miFolderDelete.Click += new System.EventHandler(this.miFolderDelete_Click);
            // 
            // cmAny
            // 
            this.cmAny.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sepStartRenameDelete,
            this.sepStartProperties});
            this.cmAny.Name = "cmAny";
            this.cmAny.Size = new System.Drawing.Size(61, 16);
            // 
            // sepStartRenameDelete
            // 
            this.sepStartRenameDelete.Name = "sepStartRenameDelete";
            this.sepStartRenameDelete.Size = new System.Drawing.Size(57, 6);
            // 
            // sepStartProperties
            // 
            this.sepStartProperties.Name = "sepStartProperties";
            this.sepStartProperties.Size = new System.Drawing.Size(57, 6);
            // 
            // cmSchemas
            // 
            this.cmSchemas.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miSchemasNew});
            this.cmSchemas.Name = "cmSchemas";
            this.cmSchemas.Size = new System.Drawing.Size(152, 26);
            // 
            // miSchemasNew
            // 
            this.miSchemasNew.Name = "miSchemasNew";
            this.miSchemasNew.Size = new System.Drawing.Size(151, 22);
            this.miSchemasNew.Text = "New schema...";
            this.miSchemasNew.Click += new System.EventHandler(this.miSchemasNew_Click);
            // 
            // cmFunctionsScalar
            // 
            this.cmFunctionsScalar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miFunctionsScalarNew});
            this.cmFunctionsScalar.Name = "cmFunctionsScalar";
            this.cmFunctionsScalar.Size = new System.Drawing.Size(159, 26);
            // 
            // miFunctionsScalarNew
            // 
            this.miFunctionsScalarNew.Name = "miFunctionsScalarNew";
            this.miFunctionsScalarNew.Size = new System.Drawing.Size(158, 22);
            this.miFunctionsScalarNew.Text = "New function ...";
            this.miFunctionsScalarNew.Click += new System.EventHandler(this.miFunctionsScalarNew_Click);
            // 
            // cmFunctionsTable
            // 
            this.cmFunctionsTable.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miFunctionsTableNewInline,
            this.miFunctionsTableNewMultiStatement});
            this.cmFunctionsTable.Name = "cmFunctionsTable";
            this.cmFunctionsTable.Size = new System.Drawing.Size(248, 48);
            // 
            // miFunctionsTableNewInline
            // 
            this.miFunctionsTableNewInline.Name = "miFunctionsTableNewInline";
            this.miFunctionsTableNewInline.Size = new System.Drawing.Size(247, 22);
            this.miFunctionsTableNewInline.Text = "New inline function ...";
            this.miFunctionsTableNewInline.Click += new System.EventHandler(this.miFunctionsTableNewInline_Click);
            // 
            // miFunctionsTableNewMultiStatement
            // 
            this.miFunctionsTableNewMultiStatement.Name = "miFunctionsTableNewMultiStatement";
            this.miFunctionsTableNewMultiStatement.Size = new System.Drawing.Size(247, 22);
            this.miFunctionsTableNewMultiStatement.Text = "New multi-statement function ...";
            this.miFunctionsTableNewMultiStatement.Click += new System.EventHandler(this.miFunctionsTableNewMultiStatement_Click);
            // 
            // tmrAutoSave
            // 
            this.tmrAutoSave.Enabled = true;
            this.tmrAutoSave.Tick += new System.EventHandler(this.tmrAutoSave_Tick);
            // 
            // cmTabs
            // 
            this.cmTabs.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miTabsClose,
            this.miTabsCloseAllButThis,
            this.miTabsCloseAll});
            this.cmTabs.Name = "cmTabs";
            this.cmTabs.Size = new System.Drawing.Size(162, 70);
            // 
            // miTabsClose
            // 
            this.miTabsClose.Name = "miTabsClose";
            this.miTabsClose.Size = new System.Drawing.Size(161, 22);
            this.miTabsClose.Text = "Close";
            this.miTabsClose.Click += new System.EventHandler(this.miTabsClose_Click);
            // 
            // miTabsCloseAllButThis
            // 
            this.miTabsCloseAllButThis.Name = "miTabsCloseAllButThis";
            this.miTabsCloseAllButThis.Size = new System.Drawing.Size(161, 22);
            this.miTabsCloseAllButThis.Text = "Close all but this";
            this.miTabsCloseAllButThis.Click += new System.EventHandler(this.miTabsCloseAllButThis_Click);
            // 
            // miTabsCloseAll
            // 
            this.miTabsCloseAll.Name = "miTabsCloseAll";
            this.miTabsCloseAll.Size = new System.Drawing.Size(161, 22);
            this.miTabsCloseAll.Text = "Close all";
            this.miTabsCloseAll.Click += new System.EventHandler(this.miTabsCloseAll_Click);
            // 
            // cmJob
            // 
            this.cmJob.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miJobStart,
            this.miJobStartFrom,
            this.miJobStop,
            this.miJobEnableDisable,
            this.miJobHistory,
            this.toolStripSeparator21,
            this.miJobRename,
            this.miJobDelete,
            this.toolStripSeparator22,
            this.miJobScript,
            this.miJobProperties});
            this.cmJob.Name = "cmJob";
            this.cmJob.Size = new System.Drawing.Size(140, 214);
            // 
            // miJobStart
            // 
            this.miJobStart.Name = "miJobStart";
            this.miJobStart.Size = new System.Drawing.Size(139, 22);
            this.miJobStart.Text = "&Start";
            this.miJobStart.Click += new System.EventHandler(this.miJobStart_Click);
            // 
            // miJobStartFrom
            // 
            this.miJobStartFrom.Name = "miJobStartFrom";
            this.miJobStartFrom.Size = new System.Drawing.Size(139, 22);
            this.miJobStartFrom.Text = "Start &from ...";
            // 
            // miJobStop
            // 
            this.miJobStop.Name = "miJobStop";
            this.miJobStop.Size = new System.Drawing.Size(139, 22);
            this.miJobStop.Text = "S&top";
            this.miJobStop.Click += new System.EventHandler(this.miJobStop_Click);
            // 
            // miJobEnableDisable
            // 
            this.miJobEnableDisable.Name = "miJobEnableDisable";
            this.miJobEnableDisable.Size = new System.Drawing.Size(139, 22);
            this.miJobEnableDisable.Text = "Ena&ble";
            this.miJobEnableDisable.Click += new System.EventHandler(this.miJobEnableDisable_Click);
            // 
            // miJobHistory
            // 
            this.miJobHistory.Name = "miJobHistory";
            this.miJobHistory.Size = new System.Drawing.Size(139, 22);
            this.miJobHistory.Text = "View &history";
            this.miJobHistory.Click += new System.EventHandler(this.miJobHistory_Click);
            // 
            // toolStripSeparator21
            // 
            this.toolStripSeparator21.Name = "toolStripSeparator21";
            this.toolStripSeparator21.Size = new System.Drawing.Size(136, 6);
            // 
            // miJobRename
            // 
            this.miJobRename.Name = "miJobRename";
            this.miJobRename.Size = new System.Drawing.Size(139, 22);
            this.miJobRename.Text = "&Rename";
            this.miJobRename.Click += new System.EventHandler(this.miJobRename_Click);
            // 
            // miJobDelete
            // 
            this.miJobDelete.Name = "miJobDelete";
            this.miJobDelete.Size = new System.Drawing.Size(139, 22);
            this.miJobDelete.Text = "&Delete";
            this.miJobDelete.Click += new System.EventHandler(this.miJobDelete_Click);
            // 
            // toolStripSeparator22
            // 
            this.toolStripSeparator22.Name = "toolStripSeparator22";
            this.toolStripSeparator22.Size = new System.Drawing.Size(136, 6);
            // 
            // miJobScript
            // 
            this.miJobScript.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miJobScriptCreate,
            this.miJobScriptDrop,
            this.miJobScriptDropCreate});
            this.miJobScript.Name = "miJobScript";
            this.miJobScript.Size = new System.Drawing.Size(139, 22);
            this.miJobScript.Text = "Script";
            // 
            // miJobProperties
            // 
            this.miJobProperties.Name = "miJobProperties";
            this.miJobProperties.Size = new System.Drawing.Size(139, 22);
            this.miJobProperties.Text = "&Properties";
            this.miJobProperties.Click += new System.EventHandler(this.miJobProperties_Click);
            // 
            // cmAgent
            // 
            this.cmAgent.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miAgentStartStop});
            this.cmAgent.Name = "cmAgent";
            this.cmAgent.Size = new System.Drawing.Size(123, 26);
            // 
            // miAgentStartStop
            // 
            this.miAgentStartStop.Name = "miAgentStartStop";
            this.miAgentStartStop.Size = new System.Drawing.Size(122, 22);
            this.miAgentStartStop.Text = "StartStop";
            this.miAgentStartStop.Click += new System.EventHandler(this.miAgentStartStop_Click);
            // 
            // cmJobs
            // 
            this.cmJobs.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miJobsNew});
            this.cmJobs.Name = "cmJobs";
            this.cmJobs.Size = new System.Drawing.Size(131, 26);
            // 
            // miJobsNew
            // 
            this.miJobsNew.Name = "miJobsNew";
            this.miJobsNew.Size = new System.Drawing.Size(130, 22);
            this.miJobsNew.Text = "New job ...";
            this.miJobsNew.Click += new System.EventHandler(this.miJobsNew_Click);
            // 
            // cmJobStep
            // 
            this.cmJobStep.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miJobStepStart});
            this.cmJobStep.Name = "cmJobStep";
            this.cmJobStep.Size = new System.Drawing.Size(181, 26);
            // 
            // miJobStepStart
            // 
            this.miJobStepStart.Name = "miJobStepStart";
            this.miJobStepStart.Size = new System.Drawing.Size(180, 22);
            this.miJobStepStart.Text = "&Start from this step";
            this.miJobStepStart.Click += new System.EventHandler(this.miJobStartStep_Click);
            // 
            // cmTriggers
            // 
            this.cmTriggers.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miTriggersNew});
            this.cmTriggers.Name = "cmTriggers";
            this.cmTriggers.Size = new System.Drawing.Size(149, 26);
            // 
            // miTriggersNew
            // 
            this.miTriggersNew.Name = "miTriggersNew";
            this.miTriggersNew.Size = new System.Drawing.Size(148, 22);
            this.miTriggersNew.Text = "New trigger ...";
            this.miTriggersNew.Click += new System.EventHandler(this.miTriggersNew_Click);
            // 
            // cmLinkedServer
            // 
            this.cmLinkedServer.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miLinkedServerRename,
            this.miLinkedServerDelete,
            this.toolStripSeparator29,
            this.miLinkedServerScript,
            this.miLinkedServerProperties});
            this.cmLinkedServer.Name = "cmLinkedServer";
            this.cmLinkedServer.Size = new System.Drawing.Size(128, 98);
            // 
            // miLinkedServerRename
            // 
            this.miLinkedServerRename.Name = "miLinkedServerRename";
            this.miLinkedServerRename.Size = new System.Drawing.Size(127, 22);
            this.miLinkedServerRename.Text = "Rename";
            // 
            // miLinkedServerDelete
            // 
            this.miLinkedServerDelete.Name = "miLinkedServerDelete";
            this.miLinkedServerDelete.Size = new System.Drawing.Size(127, 22);
            this.miLinkedServerDelete.Text = "Delete";
            // 
            // toolStripSeparator29
            // 
            this.toolStripSeparator29.Name = "toolStripSeparator29";
            this.toolStripSeparator29.Size = new System.Drawing.Size(124, 6);
            // 
            // miLinkedServerScript
            // 
            this.miLinkedServerScript.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miLinkedServerScriptCreate,
            this.miLinkedServerScriptDrop,
            this.miLinkedServerScriptDropCreate});
            this.miLinkedServerScript.Name = "miLinkedServerScript";
            this.miLinkedServerScript.Size = new System.Drawing.Size(127, 22);
            this.miLinkedServerScript.Text = "Script";
            // 
            // miLinkedServerProperties
            // 
            this.miLinkedServerProperties.Name = "miLinkedServerProperties";
            this.miLinkedServerProperties.Size = new System.Drawing.Size(127, 22);
            this.miLinkedServerProperties.Text = "Properties";
            this.miLinkedServerProperties.Click += new System.EventHandler(this.miLinkedServerProperties_Click);
            // 
            // cmLinkedServers
            // 
            this.cmLinkedServers.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miLinkedServersNew});
            this.cmLinkedServers.Name = "cmDatabases";
            this.cmLinkedServers.Size = new System.Drawing.Size(161, 48);
            // 
            // miLinkedServersNew
            // 
            this.miLinkedServersNew.Name = "miLinkedServersNew";
            this.miLinkedServersNew.Size = new System.Drawing.Size(160, 22);
            this.miLinkedServersNew.Text = "New linked server ...";
            this.miLinkedServersNew.Click += new System.EventHandler(this.miLinkedServersNew_Click);
            // 
            // MainForm
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(509, 372);
            this.Controls.Add(this.sc);
            this.Controls.Add(this.menuMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MainMenuStrip = this.menuMain;
            this.Name = "MainForm";
            this.Text = "TELLAVEL GoodSQL";
            this.sc.Panel1.ResumeLayout(false);
            this.sc.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.sc)).EndInit();
            this.sc.ResumeLayout(false);
            this.tcTree.ResumeLayout(false);
            this.tpConnections.ResumeLayout(false);
            this.tpServer.ResumeLayout(false);
            this.tcTabs.ResumeLayout(false);
            this.tpObjects.ResumeLayout(false);
            this.tpObjects.PerformLayout();
            this.tsObjects.ResumeLayout(false);
            this.tsObjects.PerformLayout();
            this.cmObjectsView.ResumeLayout(false);
            this.menuMain.ResumeLayout(false);
            this.menuMain.PerformLayout();
            this.cmConnection.ResumeLayout(false);
            this.cmTable.ResumeLayout(false);
            this.cmJobScript.ResumeLayout(false);
            this.cmStoredProc.ResumeLayout(false);
            this.cmFunctionScalar.ResumeLayout(false);
            this.cmFunctionTable.ResumeLayout(false);
            this.cmStoredProcs.ResumeLayout(false);
            this.cmDatabases.ResumeLayout(false);
            this.cmTables.ResumeLayout(false);
            this.cmUsers.ResumeLayout(false);
            this.cmUser.ResumeLayout(false);
            this.cmDatabase.ResumeLayout(false);
            this.cmTrigger.ResumeLayout(false);
            this.cmView.ResumeLayout(false);
            this.cmSynonym.ResumeLayout(false);
            this.cmViews.ResumeLayout(false);
            this.cmSchema.ResumeLayout(false);
            this.cmTreeView.ResumeLayout(false);
            this.cmFolder.ResumeLayout(false);
            this.cmAny.ResumeLayout(false);
            this.cmSchemas.ResumeLayout(false);
            this.cmFunctionsScalar.ResumeLayout(false);
            this.cmFunctionsTable.ResumeLayout(false);
            this.cmTabs.ResumeLayout(false);
            this.cmJob.ResumeLayout(false);
            this.cmAgent.ResumeLayout(false);
            this.cmJobs.ResumeLayout(false);
            this.cmJobStep.ResumeLayout(false);
            this.cmTriggers.ResumeLayout(false);
            this.cmLinkedServer.ResumeLayout(false);
            this.cmLinkedServers.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
