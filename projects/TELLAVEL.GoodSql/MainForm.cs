/*
 * The main window of a database browser. On load it finds database editor classes in the DLLs
 * beside the executable and keys them by a shortened type name. It then builds the connection tree
 * from the user settings, restores the window layout and reopens the saved tabs. The
 * PopulateNode_* methods supply the children of tree nodes. Fixed folders come back as already
 * finished tasks. Object lists are read through the node's database editor on the thread pool and
 * turned into nodes after the await. Static helpers reach this instance as the first open form, so
 * the class assumes it is that form.
 */
using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using MisaZo.Interfaces;
using MisaZo.Types;
using MisaZo.Win.Forms.Forms;
using MisaZo.Win.Settings;
using MisaZo.Win.Forms.Types;
using MisaZo.Win.Forms.Controls;
using System.IO;
using System.Threading.Tasks;
using TELLAVEL.Databases.Interfaces;
using TELLAVEL.Databases.Objects;
using TELLAVEL.GoodSql.Controls;
using TELLAVEL.GoodSql.Data.Interfaces;
using MisaZo.Events;
using System.Reflection;
using MisaZo.Objects;
using TELLAVEL.GoodSql.Enums;

namespace TELLAVEL.GoodSql
{
    public partial class MainForm : FormBase
    {
        /// <summary>
        /// Filled only by OnLoad_FindDatabaseEditors, so ConnectForm and GetDatabaseEditor give
        /// useful results only after OnLoad has run. The key is the class name with
        /// "DatabaseEditor" and then "Editor" removed, so a connection's Type must use that
        /// shortened name.
        /// </summary>
        private readonly IDictionary<string, IDatabaseEditor> _databaseEditors
            = new Dictionary<string, IDatabaseEditor>();

        /// <summary>
        /// Pool of closed tab pages, kept per user control type for reuse; the tab pages held here
        /// are disposed with the form.
        /// </summary>
        internal readonly IDictionary<Type, Stack<TabPage>> _unusedTabs
            = new Dictionary<Type, Stack<TabPage>>();

        /// <summary>
        /// Maps a connection string to an array of tree nodes, so one connection string can be tied
        /// to several nodes.
        /// </summary>
        private readonly IDictionary<ConnectionString, TreeNode[]> _treeNodesByConnectionString
            = new Dictionary<ConnectionString, TreeNode[]>();

        private readonly ToolTip _ttTabHeader = new ToolTip();

        /// <summary>
        /// Designer component container; it is disposed in Dispose only when disposing is true.
        /// </summary>
        private IContainer components = null;

        public MainForm()
        {
            InitializeComponent();
            // Mono raises a shared drop-down's (cmScriptTo's) DropDownOpened from its OwnerItem, which it leaves at the last item given it: the opening item takes it, as in .NET
            foreach (var item in GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Select(f => f.GetValue(this)).OfType<ToolStripDropDownItem>())
                item.DropDownOpening += (s, e) => item.DropDown.OwnerItem = item;
            tbSearch.TextBox.MinimumSize = new Size(100, 0); // the designer's width: Mono sizes a tool strip's text box to its text, and empty it was never seen

            // The command list comes from the Global keyboard category; GetByKeyOrAdd stores a new
            // empty list in the settings when none exists yet, so a first run starts with no
            // bindings rather than failing.
            _keyboardProcessorGlobal = new KeyboardProcessor<Command.Global>(UserSettings.Keyboard2.GetByKeyOrAdd(Keyboard.Category.Global, () => new ObservableList<KeyboardCommand>()).ToObservingTree());
            _keyboardProcessorGlobal.ProcessCommand += (s, e) => ProcessCommand(e.Parameter);

            _keyboardProcessorObjects = new KeyboardProcessor<Command.Objects>(UserSettings.Keyboard2.GetByKeyOrAdd(Keyboard.Category.Objects, () => new ObservableList<KeyboardCommand>()).ToObservingTree());
            // The Objects overload of ProcessCommand is awaited inside an async handler, so
            // raising the event returns at the first await instead of waiting for the command to
            // finish.
            _keyboardProcessorObjects.ProcessCommand += async (s, e) => await ProcessCommand(e.Parameter);

            // Both handlers only write the key and modifiers to an attached debugger through
            // Debugger.Log; they do not change how the keys are handled.
            menuMain.KeyDown  += menuMain_KeyDown;
            menuMain.PreviewKeyDown += menuMain_PreviewKeyDown;

            // The first callback handles a click with no node under it and shows the tree's
            // general menu; the second receives the clicked node.
            tvConnections.AttachContextMenu(
                location => cmTreeView.Show(tvConnections, location),
                (location, node) => ShowNodeContextMenu(node, tvConnections, location)
            );
            tvServer.AttachContextMenu(
                location => { }, //empty server tree (right click over server level tree node)
                (location, node) => ShowNodeContextMenu(node, tvConnections, location)
            );
        }

        private void menuMain_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            System.Diagnostics.Debugger.Log(0, "Keys", $"MainForm.menuMain_PreviewKeyDown {e.KeyCode.ToString()}, {e.Modifiers.ToString()}\r\n");
        }

        private void menuMain_KeyDown(object sender, KeyEventArgs e)
        {
            System.Diagnostics.Debugger.Log(0, "Keys", $"MainForm.menuMain_PreviewKeyDown {e.KeyCode.ToString()}, {e.Modifiers.ToString()}\r\n");
        }

        public event EventHandler<ParameterEventArgs<Tuple<Keys, Keys>>> ProcessKeyboard;

        /// <summary>
        /// The order matters: editors must be loaded before anything that opens a connection, and
        /// the nodes exist before the window settings and tabs are restored. base.OnLoad runs
        /// first, so Load subscribers see the form before this setup.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            OnLoad_FindDatabaseEditors();
            OnLoad_Upgrade();
            OnLoad_CreateNodes();

            OnLoad_Window();
            //Opening some tabs
            OnLoad_TabsState();
            
            //Update UI
            UpdateFilesMRU();
        }

        private void OnLoad_FindDatabaseEditors()
        {
            // Loads every *.dll in the executable's folder, without subfolders. ToArray forces all
            // the loads before GetImplementingClasses searches the assemblies.
            IEnumerable<Type> databaseEditorTypes
                = typeof(IDatabaseEditor).GetImplementingClasses(
                                            Directory.GetFiles(
                                                Path.GetDirectoryName(Application.ExecutablePath),
                                                "*.dll",
                                                SearchOption.TopDirectoryOnly
                                            ).Select(
                                                filePath => Assembly.LoadFile(filePath)
                                            ).ToArray()
                                         );

            foreach (Type databaseEditorType in databaseEditorTypes)
            {
                // For example, SqlServerDatabaseEditor becomes "SqlServer" and MySqlEditor becomes
                // "MySql". Replace removes every occurrence, and when two classes shorten to the
                // same key, the one met later overwrites the earlier.
                _databaseEditors[databaseEditorType.Name.Replace("DatabaseEditor", "").Replace("Editor", "")]
                    = (IDatabaseEditor)Activator.CreateInstance(databaseEditorType);
            }
        }

        private void OnLoad_Upgrade()
        {
        }

        private void OnLoad_Upgrade_Recursive(IDictionaryTree<string, IList<Connection>> tree, IList<TreeItemBase> items)
        {
            // Each key of the dictionary tree becomes a folder, filled depth-first from its
            // subtree. The connections stored at this level are added after all the folders.
            foreach (string nodeName in tree.Keys)
            {
                TreeFolder folder = new TreeFolder { Name = nodeName };

                items.Add(folder);

                OnLoad_Upgrade_Recursive(tree.GetSubTreeOrAdd(nodeName), folder.Items);
            }

            foreach (Connection connection in tree.Value)
            {
                items.Add(connection);
            }
        }


        private void OnLoad_CreateNodes()
        {
            // Builds the whole tree from the saved items. The first root node is selected only
            // when at least one exists, so an empty settings list leaves no selection.
            OnLoad_CreateNodes_Recursive(UserSettings.Items, tvConnections.Nodes);

            if (tvConnections.Nodes.Count > 0) tvConnections.SelectedNode = tvConnections.Nodes[0];
        }

        private void OnLoad_CreateNodes_Recursive(IList<TreeItemBase> items, TreeNodeCollection nodes)
        {
            foreach (TreeItemBase item in items)
            {
                // Every item must be a TreeFolder or a Connection; anything else reaches the cast
                // below and throws InvalidCastException.
                TreeFolder folder = item as TreeFolder;

                if (folder != null)
                {
                    TreeNode folderNode = CreateNode(folder);
                    //collapse node
                    folderNode.Collapse();

                    nodes.Add(folderNode);


                    // Recursion fills the folder node's own collection, so the tree keeps the
                    // nesting of the saved items.
                    OnLoad_CreateNodes_Recursive(folder.Items, folderNode.Nodes);
                }
                else
                {
                    Connection connection = (Connection)item;

                    TreeNode connectionNode = CreateNode(connection, true);
                    //collapse node
                    connectionNode.Collapse();

                    nodes.Add(connectionNode);
                }
            }
        }

        private void OnLoad_Window()
        {
            this.LoadSettings(UserSettings.MainForm);

            // The stored splitter distance is applied only when the split container has a nonzero
            // width.
            if (sc.Width != 0) sc.SplitterDistance = UserSettings.SplitterDistance;
        }

        private void OnLoad_TabsState()
        {
            // AddTab is generic, so it is found once by name and then closed over each saved
            // control type with MakeGenericMethod.
            MethodInfo minf = GetType().GetMethod("AddTab", BindingFlags.Instance | BindingFlags.NonPublic);

            foreach (KeyValuePair<string, IList<ICloneable>> kvp in UserSettings.TabsState)
            {
                // The settings key is a bare class name, resolved in the assembly and namespace of
                // UserControlBase. For example, "QueryUC" resolves to that namespace plus
                // ".QueryUC". A key that names no type gives null, and MakeGenericMethod then
                // throws.
                Type minft = typeof(UserControlBase).Assembly.GetType(typeof(UserControlBase).Namespace + "." + kvp.Key);
                foreach (ICloneable clone in kvp.Value)
                {
                    // One tab is opened for each saved state under the key, so two saved states
                    // for the same type open two tabs.
                    UserControlBase uc = (UserControlBase)minf.MakeGenericMethod(minft).Invoke(this, new object[0]);
                    // The control gets a clone, so later changes in the tab don't alter the object
                    // held in the settings until the settings are written again.
                    ICloneable state = (ICloneable)clone.Clone();
                    uc.SetState(state);
                }
            }
        }

        /// <summary>
        /// The first tab page is never counted, so every query over tabs starts at index 1.
        /// </summary>
        private IEnumerable<TabPage> AllTabs => tcTabs.TabPages.Cast<TabPage>().Skip(1);

        /// <summary>
        /// Tabs whose user control reports Modified.
        /// </summary>
        private IEnumerable<TabPage> ModifiedTabs => AllTabs.Where(t => t.GetUserControl().Modified);

        private UserControlBase SelectedUserControl => tcTabs.SelectedTab.GetUserControl();


        #region DialogsMsgs
        private OpenFileDialog OpenFileDialog
        {
            get
            {
                // Created on first use and reused after that, so InitialDirectory takes the last
                // folder only as it stood at that first use.
                if (_ofd == null)
                {
                    _ofd = new OpenFileDialog
                    {
                        InitialDirectory = UserSettings.LastFileFolderPath,
                        Multiselect = true,
                        ValidateNames = true,
                        SupportMultiDottedExtensions = true,
                        FilterIndex = 1,
                    };
                    _ofd.SetFilters(new[]
                    {
                        new FileDialogFilter("All files", "*.*")
                        ,new FileDialogFilter("GoodSql files", "*.gsqlsc", "*.gsqldc", "*.sql")
                        ,new FileDialogFilter("Schema comparisons", "*.gsqlsc")
                        ,new FileDialogFilter("Data comparisons", "*.gsqldc")
                        ,new FileDialogFilter("SQL scripts", "*.sql")
                        ,FileDialogFilter.AllFiles
                    });
                }
                return _ofd;
            }
        }

        private ConnectForm ConnectForm
        {
            get
            {
                // Created on first use with the editor dictionary, so this property must not be
                // read before OnLoad_FindDatabaseEditors has run.
                if (_connectForm == null)
                {
                    _connectForm = new ConnectForm();
                    _connectForm.SetTypes(_databaseEditors);
                }
                return _connectForm;
            }
        }

        private SingleObjectForm OptionsForm
        {
            get
            {
                if (_sofOptions == null)
                {
                    _sofOptions = new SingleObjectForm();
                }
                return _sofOptions;
            }
        }
        #endregion DialogsMsgs

        /// <summary>
        /// Resolved through the provider on every access; no copy of the settings is held in a
        /// field.
        /// </summary>
        private Settings UserSettings => SettingsProvider<Settings>.Settings;

        public static void DisplayMessage(string message)
        {
            // A new ToolTip is made for each message. It is placed 200 pixels left of the first
            // open form's right edge and 20 down, and shown for 5 seconds.
            ToolTip tipToShow = new ToolTip { ToolTipIcon = ToolTipIcon.Info };
            Form formToShow = Application.OpenForms[0];
            tipToShow.Show(message, formToShow, new Point(formToShow.Width - 200, 20), 5*1000);
        }

        /// <summary>
        /// Casts the first open form to MainForm, so it throws if another form is first. The
        /// dictionary indexer throws KeyNotFoundException when no editor was loaded under the given
        /// type name.
        /// </summary>
        public static IDatabaseEditor GetDatabaseEditor(string type) => ((MainForm)Application.OpenForms[0])._databaseEditors[type];        
        

        /// <summary>
        /// Same first-form lookup as GetDatabaseEditor, passing the call on to the instance.
        /// </summary>
        public static void OutputScriptTo(string script, ScriptTo scriptTo, TreeNode node) => ((MainForm)Application.OpenForms[0]).DoOutputScriptTo(script, scriptTo, node);


        private FindReplaceForm FindReplaceForm
        {
            get
            {
                if (_findReplaceForm == null)
                {
                    // The delegates are evaluated on each call against whichever tab is selected
                    // at that moment, so the form follows tab switches. Only the text getter
                    // tolerates a tab that isn't a QueryUC and yields null there; the setter and
                    // both selection delegates assume a QueryUC is selected.
                    _findReplaceForm = new FindReplaceForm(
                        () => (SelectedUserControl as QueryUC)?.QueryBox?.Text,
                        t => (SelectedUserControl as QueryUC).QueryBox.Text = t,
                        () => (SelectedUserControl as QueryUC).QueryBox.GetSelection(),
                        r =>
                        {
                            (SelectedUserControl as QueryUC).QueryBox.Select(r);
                        }
                    );
                }
                return _findReplaceForm;
            }
        }

        #region private Task<IEnumerable<TreeNode>> PopulateNode_*
        /// <summary>
        /// Fixed folder layout with no server access, returned as an already completed task so
        /// callers can await it like the reading methods.
        /// </summary>
        private Task<IEnumerable<TreeNode>> PopulateNode_Database(TreeNode node)
        {
            List<TreeNode> nodes = new List<TreeNode>();

            nodes.Add(CreateExpandableNode("Diagrams", NodeType.Diagrams));
            nodes.Add(CreateExpandableNode("Tables", NodeType.Tables));
            nodes.Add(CreateExpandableNode("Views", NodeType.Views));
            nodes.Add(CreateExpandableNode("Synonyms", NodeType.Synonyms));
            nodes.Add(CreateExpandableNode("Programmability", NodeType.Programmability));
            nodes.Add(CreateExpandableNode("Service Broker", NodeType.ServiceBroker));
            nodes.Add(CreateExpandableNode("Storage", NodeType.Storage));
            nodes.Add(CreateExpandableNode("Security", NodeType.DatabaseSecurity));

            return Task.FromResult(nodes.AsEnumerable());
        }

        /// <summary>
        /// Folders under a table node. The "Triggers" folder created here is the node whose Parent
        /// PopulateNode_Triggers reads as the table.
        /// </summary>
        private Task<IEnumerable<TreeNode>> PopulateNode_Table(TreeNode node)
        {
            List<TreeNode> nodes = new List<TreeNode>();

            nodes.Add(CreateExpandableNode("Columns", NodeType.Columns));
            nodes.Add(CreateExpandableNode("Keys", NodeType.Keys));
            nodes.Add(CreateExpandableNode("Constraints", NodeType.Constraints));
            nodes.Add(CreateExpandableNode("Triggers", NodeType.Triggers));
            nodes.Add(CreateExpandableNode("Indexes", NodeType.Indexes));
            nodes.Add(CreateExpandableNode("Statistics", NodeType.Statistics));

            return Task.FromResult(nodes.AsEnumerable());
        }

        private Task<IEnumerable<TreeNode>> PopulateNode_Columns(TreeNode node)
        {
            List<TreeNode> nodes = new List<TreeNode>();

            return Task.FromResult(nodes.AsEnumerable());
        }

        /// <summary>
        /// Fixed list of programmability folders; each one is later filled by the PopulateNode_*
        /// method for its NodeType.
        /// </summary>
        private Task<IEnumerable<TreeNode>> PopulateNode_Programmability(TreeNode node)
        {
            List<TreeNode> nodes = new List<TreeNode>();

            nodes.Add(CreateExpandableNode("Stored Procs", NodeType.StoredProcs));
            nodes.Add(CreateExpandableNode("Scalar Functions", NodeType.FunctionsScalar));
            nodes.Add(CreateExpandableNode("Table Functions", NodeType.FunctionsTable));
            nodes.Add(CreateExpandableNode("Table Triggers", NodeType.TableTriggers));
            nodes.Add(CreateExpandableNode("DB Triggers", NodeType.DBTriggers));
            nodes.Add(CreateExpandableNode("Assemblies", NodeType.Assemblies));
            nodes.Add(CreateExpandableNode("Types", NodeType.Types));
            nodes.Add(CreateExpandableNode("Rules", NodeType.Rules));
            nodes.Add(CreateExpandableNode("Defaults", NodeType.Defaults));
            nodes.Add(CreateExpandableNode("Plan Guides", NodeType.PlanGuides));

            return Task.FromResult(nodes.AsEnumerable());
        }

        private Task<IEnumerable<TreeNode>> PopulateNode_DatabaseSecurity(TreeNode node)
        {
            List<TreeNode> nodes = new List<TreeNode>();
            nodes.Add(CreateExpandableNode("Schemas", NodeType.Schemas));

            return Task.FromResult(nodes.AsEnumerable());
        }

        private Task<IEnumerable<TreeNode>> PopulateNode_ServerObjects(TreeNode node)
        {
            List<TreeNode> nodes = new List<TreeNode>();
            nodes.Add(CreateExpandableNode("Linked Servers", NodeType.LinkedServers));

            return Task.FromResult(nodes.AsEnumerable());
        }

        /// <summary>
        /// Fixed server security folders, filled on demand like the others.
        /// </summary>
        private Task<IEnumerable<TreeNode>> PopulateNode_ServerSecurity(TreeNode node)
        {
            List<TreeNode> nodes = new List<TreeNode>();

            nodes.Add(CreateExpandableNode("Users", NodeType.Users));
            nodes.Add(CreateExpandableNode("Roles", NodeType.Roles));
            nodes.Add(CreateExpandableNode("Credentials", NodeType.Credentials));
            nodes.Add(CreateExpandableNode("Cryptographic Providers", NodeType.CryptographicProviders));
            nodes.Add(CreateExpandableNode("Audits", NodeType.Audits));
            nodes.Add(CreateExpandableNode("Server Audit Specifications", NodeType.ServerAuditSpecifications));

            return Task.FromResult(nodes.AsEnumerable());
        }

        private Task<IEnumerable<TreeNode>> PopulateNode_Agent(TreeNode node)
        {
            List<TreeNode> nodes = new List<TreeNode>();
            nodes.Add(CreateExpandableNode("Jobs", NodeType.Jobs));

            return Task.FromResult(nodes.AsEnumerable());
        }
        /// <summary> Reads the objects under a folder node through its server's database editor, off the window's thread. </summary>
        private static Task<T> PopulateNode_Read<T>(TreeNode node, Func<IDatabaseEditor, ConnectionString, Database, T> read)
        {
            // The connection and database are taken from the node on the calling thread, before
            // Task.Run. Only the read delegate runs on the thread pool.
            var connection = GetNodeConnection(node);
            var database = GetNodeDatabase(node);
            return Task.Run(() => read(GetDatabaseEditor(connection.Type), connection.String, database));
        }

        /// <summary>
        /// After the await the continuation runs on the captured synchronization context, so when
        /// it is called from the window's thread the tree nodes are created there. Each object is
        /// paired with its node for PopulateNode_ObjectsWithSystemFolder.
        /// </summary>
        private async Task<IEnumerable<TreeNode>> PopulateNode_Databases(TreeNode node)
            => PopulateNode_ObjectsWithSystemFolder((await PopulateNode_Read(node, (e, cs, db) => e.GetDatabases(cs))).Select(CreateDatabaseTuple));

        /// <summary>
        /// Pairs each table with its node as ObjectBase&lt;int&gt;, the common tuple type that the
        /// views, procedures and functions also use.
        /// </summary>
        private async Task<IEnumerable<TreeNode>> PopulateNode_Tables(TreeNode node)
            => PopulateNode_ObjectsWithSystemFolder((await PopulateNode_Read(node, (e, cs, db) => e.GetTables(cs, db))).Select(t => Tuple.Create<ObjectBase<int>, TreeNode>(t, CreateTableNode(t))));

        private async Task<IEnumerable<TreeNode>> PopulateNode_Views(TreeNode node)
            => PopulateNode_ObjectsWithSystemFolder((await PopulateNode_Read(node, (e, cs, db) => e.GetViews(cs, db, false))).Select(v => Tuple.Create<ObjectBase<int>, TreeNode>(v, CreateViewNode(v))));

        /// <summary>
        /// ToList creates the nodes once, here. A deferred Select would build new TreeNode objects
        /// on every enumeration of the result.
        /// </summary>
        private async Task<IEnumerable<TreeNode>> PopulateNode_Synonyms(TreeNode node)
            => (await PopulateNode_Read(node, (e, cs, db) => e.GetSynonyms(cs, db))).Select(CreateSynonymNode).ToList();

        private async Task<IEnumerable<TreeNode>> PopulateNode_StoredProcs(TreeNode node)
            => PopulateNode_ObjectsWithSystemFolder((await PopulateNode_Read(node, (e, cs, db) => e.GetStoredProcs(cs, db, false))).Select(CreateStoredProcTuple));

        private async Task<IEnumerable<TreeNode>> PopulateNode_FunctionsScalar(TreeNode node)
            => PopulateNode_ObjectsWithSystemFolder((await PopulateNode_Read(node, (e, cs, db) => e.GetFunctionsScalar(cs, db, false))).Select(CreateScalarFunctionTuple));

        private async Task<IEnumerable<TreeNode>> PopulateNode_FunctionsTable(TreeNode node)
            => PopulateNode_ObjectsWithSystemFolder((await PopulateNode_Read(node, (e, cs, db) => e.GetFunctionsTable(cs, db, false))).Select(CreateFunctionTuple));

        /// <summary>
        /// Passes null for the table where PopulateNode_Triggers passes the parent table, so this
        /// folder reads triggers with no table given.
        /// </summary>
        private async Task<IEnumerable<TreeNode>> PopulateNode_TableTriggers(TreeNode node)
            => PopulateNode_ObjectsWithSystemFolder((await PopulateNode_Read(node, (e, cs, db) => e.GetTriggers(cs, db, null, false))).Select(CreateTriggerTuple));

        /// <summary>
        /// The table is looked up from node.Parent inside the read delegate, so that lookup runs on
        /// the thread pool with the rest of the read.
        /// </summary>
        private async Task<IEnumerable<TreeNode>> PopulateNode_Triggers(TreeNode node)
            => PopulateNode_ObjectsWithSystemFolder((await PopulateNode_Read(node, (e, cs, db) => e.GetTriggers(cs, db, GetNodeObject<Table>(node.Parent), false))).Select(CreateTriggerItemTuple));

        private async Task<IEnumerable<TreeNode>> PopulateNode_Schemas(TreeNode node)
            => (await PopulateNode_Read(node, (e, cs, db) => e.GetSchemas(cs, db))).Select(CreateSchemaNode).ToList();

        private async Task<IEnumerable<TreeNode>> PopulateNode_Users(TreeNode node)
            => (await PopulateNode_Read(node, (e, cs, db) => e.GetUsers(cs))).Select(CreateUserNode).ToList();

        private async Task<IEnumerable<TreeNode>> PopulateNode_Roles(TreeNode node)
            => (await PopulateNode_Read(node, (e, cs, db) => e.GetServerRoles(cs))).Select(CreateRoleNode).ToList();

        private async Task<IEnumerable<TreeNode>> PopulateNode_LinkedServers(TreeNode node)
            => (await PopulateNode_Read(node, (e, cs, db) => e.GetLinkedServers(cs))).Select(CreateLinkedServerNode).ToList();

        private async Task<IEnumerable<TreeNode>> PopulateNode_Types(TreeNode node)
            => (await PopulateNode_Read(node, (e, cs, db) => e.GetUserTypes(cs, db))).Select(CreateNode).ToList();

        /// <summary>
        /// Jobs are read through the editor's GetJobs object with only the connection string, so
        /// the database value is not used.
        /// </summary>
        private async Task<IEnumerable<TreeNode>> PopulateNode_Jobs(TreeNode node)
            => PopulateNode_ObjectsWithSystemFolder((await PopulateNode_Read(node, (e, cs, db) => e.GetJobs().GetJobs(cs))).Select(CreateJobTuple));

        /// <summary>
        /// Fetches the single job stored on this node and makes one JobStep node per step, with the
        /// step's name as its text and the step as its object.
        /// </summary>
        private async Task<IEnumerable<TreeNode>> PopulateNode_Job(TreeNode node)
            => (await PopulateNode_Read(node, (e, cs, db) => e.GetJobs().GetJob(cs, GetNodeObject<Objects.Job>(node)))).Steps.Select(s => CreateNode(s.Name, NodeType.JobStep, s)).ToList();

        #endregion private Task<IEnumerable<TreeNode>> PopulateNode_*

        /// <summary>
        /// Tab pages pooled in _unusedTabs are disposed here, and only when disposing is true,
        /// before the base class disposes the form.
        /// </summary>
        protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			if (disposing) {
				foreach (var tabPage in _unusedTabs.Values.SelectMany(tabs => tabs)) tabPage.Dispose(); // the closed tabs kept for reuse
			}
			base.Dispose(disposing);
		}
	}
}
