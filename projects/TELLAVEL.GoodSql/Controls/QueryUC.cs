/*
 * A SQL query tab: an editor with server and database pickers, a results area of grid tabs, and a
 * messages pane. A single static ConnectWorker keeps each registered tab's connection open in the
 * background. Execute hands the selected or whole text to an ExecuteWorker, which runs it one
 * statement at a time on its own thread, makes one virtual-mode grid per result set and feeds it
 * rows in batches. An InfoMessageWorker gathers server messages and errors for the messages pane.
 * Grid edits become RowModification entries keyed by row index, which the save button turns into a
 * transacted INSERT/UPDATE/DELETE script. GetState and SetState snapshot and restore the tab, and
 * file load and save go through the base class's _fileSavingManager.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using TELLAVEL.Databases.DTOs;
using TELLAVEL.Databases.Objects;
using TELLAVEL.Databases.Objects.Expression;
using TELLAVEL.GoodSql.Data;
using TELLAVEL.GoodSql.Data.Helpers;
using TELLAVEL.GoodSql.Data.Interfaces;
using MisaZo.Enums;
using MisaZo.Helpers;
using MisaZo.Interfaces;
using MisaZo.Types;
using MisaZo.Types.Expression;
using MisaZo.Comparers;
using MisaZo.Win.Forms.Types;
using MisaZo.Win.Forms.Controls;
using MisaZo.Win.Settings;
using TELLAVEL.GoodSql.Win.Forms.Controls;
using TELLAVEL.GoodSql.Win.Forms.Sql.Controls;
using MisaZo;
using Table = TELLAVEL.Databases.Objects.Table;
using ExpressionTable = TELLAVEL.Databases.Objects.Expression.Table;
using Column = TELLAVEL.Databases.Objects.Expression.Column;

namespace TELLAVEL.GoodSql.Controls
{
	public class QueryUC : QueryUCShim
	{
		/// <summary>
		/// Holds everything GetState snapshots; SetState replaces the whole object with a copy
		/// instead of updating it in place.
		/// </summary>
		private State _state = new State();
		/// <summary>
		/// Created, opened and replaced by the shared ConnectWorker on its own thread. UI code
		/// reaches it through UseConnection, and a server change closes and clears it so the worker
		/// reconnects with the new string.
		/// </summary>
		private IDbConnection _connection;
		private readonly KeyboardProcessor<Command.Query> _keyboardProcessor;
		/// <summary>
		/// Blocks a second Execute while one is in flight. It is cleared by the worker's Stopping
		/// event, by the connection-not-available path, and when a new file object is loaded.
		/// </summary>
		private bool _executing;
		private ExecuteWorker _executeWorker;
		/// <summary>
		/// The grid whose row context menu opened last; the INSERT and UPDATE generators read this
		/// grid's selected cells.
		/// </summary>
		private DataGridView _contextMenuDGV;
		private DateTime _executionStartDT;
		/// <summary>
		/// Result pages taken off the results tab control by RecycleResultTabPages. They keep their
		/// grid and save button so a later result set reuses them instead of building new controls.
		/// </summary>
		private readonly Stack<TabPage> _unusedTPs = new Stack<TabPage>();
		/// <summary>
		/// Set by whichever Generate menu item opened its drop-down last; GetGeneratedScript uses
		/// it to choose between INSERTs and UPDATEs.
		/// </summary>
		private ToolStripMenuItem _miGenerate;
		/// <summary>
		/// Source for GetSaveScript. The row context menu points it at GetGeneratedScript and a
		/// save button's GenerateScript points it at that grid's save script, so whichever was
		/// opened last decides the output.
		/// </summary>
		private Func<string> _getScript;
		/// <summary>
		/// One-shot callback that Connect sets; it runs once the database combo has been filled,
		/// then is cleared.
		/// </summary>
		private Action _onDatabaseComboBoxDataBound;

		private IContainer components = null;
		private SqlTextBox rtbQuery;
		private ToolStrip ts;
		private ToolStripComboBox cbServer;
		private ToolStripComboBox cbDatabase;
		private SplitContainer sc;
		private TabControl tabs;
		private TabPage tpResults;
		private TabPage tpMessages;
		private TextArea rtbMessages;
		private TabControl tcResults;
		private ImageList ilTabs;
		private ToolStripLabel lblStatus;
		private ToolStripButton btnCancel;
		private ToolStripButton btnLoadToEnd;
		private ToolStripButton btnNextResult;
		private ContextMenuStrip cmDgv;
		private ToolStripMenuItem miGenerateInserts;
		private ToolStripTextBox tbExecutionTime;
		private System.Windows.Forms.Timer tmrExecutionTime;
		private ToolStripMenuItem generateUPDATEsToolStripMenuItem;

		#region Ctor
		public QueryUC()
		{
			InitializeComponent();
			tbExecutionTime.TextBox.MinimumSize = new Size(60, 0); // wide enough for mm:ss.f: Mono sizes a tool strip's text box to its text, and empty it was never seen

			// Keys bound in the Query category of the keyboard settings become Command.Query
			// values, which go to ProcessCommand. An empty list is created in the settings when
			// the category is missing.
			_keyboardProcessor = new KeyboardProcessor<Command.Query>(
				SettingsProvider<Settings>.Settings.Keyboard2
				.GetByKeyOrAdd(Keyboard.Category.Query, () => new ObservableList<KeyboardCommand>())
				.ToObservingTree());
			_keyboardProcessor.ProcessCommand += (s, e) => ProcessCommand(e.Parameter);

			rtbQuery.CodeKeyboard = SettingsProvider<Settings>.Settings.Keyboard2.GetByKeyOrAdd(Keyboard.Category.Code, () => new ObservableList<KeyboardCommand>());
			rtbQuery.TextBoxKeyboard = SettingsProvider<Settings>.Settings.Keyboard2.GetByKeyOrAdd(Keyboard.Category.TextBox, () => new ObservableList<KeyboardCommand>());
			rtbQuery.TabSize = SettingsProvider<Settings>.Settings.SqlEditor.TabSize;
			rtbQuery.AutoCompleteCommitChars = SettingsProvider<Settings>.Settings.SqlEditor.AutoCompleteCommitChars;

			// The Results page stays out of the tab control until the first result set of an
			// execution arrives; ProcessCommand_Execute_Reader_CreateTab inserts it again at index
			// 0.
			tabs.TabPages.Remove(tpResults);

			_fileSavingManager.ModificationStatusNeeded += _fileSavingManager_ModificationStatusNeeded;
			_fileSavingManager.EditedUpdateNeeded += _fileSavingManager_EditedUpdateNeeded;
		}
		#endregion

		#region Properties
		public CodeRichTextBoxBase QueryBox
		{
			get { return rtbQuery; }
		}
		public override IDatabaseEditor DatabaseEditor
		{
			get { return _state.DatabaseEditor; }
			protected set { _state.DatabaseEditor = value; }
		}
		public override ConnectionString ContextConnectionString
		{
			get { return _connectionString; }
		}
		public override Database ContextDatabase
		{
			get { return _state.Database; }
		}
		protected override FileDialogFilter FileFilter
		{
			get { return new FileDialogFilter("SQL scripts", new[] { "*.sql" }); }
		}
		protected override string FilePath
		{
			get { return _state.FilePath; }
			set { _state.FilePath = value; }
		}
		#endregion

		#region Public
		public void Connect(Connection connection, Database database)
		{
			Connect(MainForm.GetDatabaseEditor(connection.Type), connection.String, database);
		}
		/// <summary>
		/// Order matters. Filling the server combo comes first, then the database and editor are
		/// stored, the text is cleared and the tab is registered with ConnectWorker. Selecting the
		/// server then fires cbServer_SelectedIndexChanged, which sets _connectionString and starts
		/// the database load.
		/// </summary>
		public void Connect(IDatabaseEditor databaseEditor, ConnectionString connectionString, Database database)
		{
			Bind();
			_state.Database = database;
			_state.DatabaseEditor = databaseEditor;
			// Clearing the original as well as the editor keeps the empty editor from showing as
			// modified.
			if (_fileSavingManager.Original != null) _fileSavingManager.Original.Text = "";
			rtbQuery.Text = "";

			_connectWorker.Add(this);

			// Runs after the database list arrives. A listed database is selected through D_
			// equality, and with no database given the first item is selected. If the server lists
			// none, the combo text becomes the requested name or "master".
			_onDatabaseComboBoxDataBound = () =>
			{
				if (cbDatabase.Items.Count > 0)
				{
					if (database != null)
						cbDatabase.SelectedItem = new D_() { DI = database };
					else
						cbDatabase.SelectedIndex = 0;
				}
				else
				{
					if (database != null)
						cbDatabase.Text = database.Name;
					else
						cbDatabase.Text = "master";
				}
			};

			// S_ equality compares whole connection strings. When no item is equal, the first item
			// with the same server is chosen. FirstOrDefault on the struct yields a default S_
			// whose C is null, in which case nothing is selected.
			cbServer.SelectedItem = new S_() { C = new Connection() { String = connectionString } };
			if (cbServer.SelectedItem == null)
			{
				var match = cbServer.Items.Cast<S_>().FirstOrDefault(s => s.C.String.Server == connectionString.Server);
				if (match.C != null) cbServer.SelectedItem = match;
			}
		}
		/// <summary>
		/// When originalText is null the text counts as unmodified; SetState passes "" so that
		/// restored text shows as modified.
		/// </summary>
		public void Edit(string text, string originalText = null)
		{
			if (originalText == null) originalText = text;
			_fileSavingManager.New(new QueryUCState() { Text = text });
			_fileSavingManager.Original.Text = originalText;
			UpdateModifiedFlag();
		}
		public void NewFile()
		{
			_fileSavingManager.New(new QueryUCState());
		}
		public void EditFile(string filePath)
		{
			_fileSavingManager.Open(filePath);
		}
		/// <summary>
		/// progObject.Text is overwritten with the generated save script. GetModifiedFlag then
		/// compares the editor against exactly the script that was loaded.
		/// </summary>
		public void Edit(ProgObjectBase progObject)
		{
			var clone = (ProgObjectBase)progObject.Clone();
			clone.Text = clone.Text.Substring(1);
			var script = DatabaseEditor.GetProgObjectSaveScript(clone, progObject);
			progObject.Text = script;
			Edit(script);
			_state.OriginalProgObject = progObject;
			UpdateModifiedFlag();
		}
		/// <summary>
		/// Unregisters from ConnectWorker first so it stops reconnecting this tab, then closes the
		/// connection and stops an execution that is still running.
		/// </summary>
		public override void Close()
		{
			base.Close();
			_connectWorker.Remove(this);
			_connection?.Close(); // the worker closes only the connections of the tabs it still serves
			if (_executeWorker != null && _executeWorker.State != WorkerState.Finished)
				_executeWorker.Stop();
		}
		/// <summary>
		/// A command can arrive before the server combo has set _connectionString. A pool thread
		/// polls up to 30 times at 100 ms (about 3 s); if the string is still null, the command is
		/// dropped. The handler is found by name, e.g. Execute calls ProcessCommand_Execute on the
		/// UI thread.
		/// </summary>
		public void ProcessCommand(Command.Query command)
		{
			Async.Call(() =>
			{
				for (int i = 0; _connectionString == null && i < 30; i++) Thread.Sleep(100);
				if (_connectionString != null)
				{
					this.BeginInvoke(new Action(() =>
					{
						FlowHelper.CallEnumMethod<QueryUC, Command.Query, Action>(this, "ProcessCommand_", command, action => action(), null);
					}));
				}
			});
		}
		/// <summary>
		/// Refreshes _state from the live controls first: connection string, editor text (pushed
		/// into Edited), messages and file path. It returns a copy so later edits do not alter the
		/// snapshot.
		/// </summary>
		public override ICloneable GetState()
		{
			_state.ConnectionString = _connectionString;
			_fileSavingManager_EditedUpdateNeeded(null, null);
			_state.Messages = new string(rtbMessages.Value.ToArray());
			_state.FilePath = _fileSavingManager.FilePath;

			var state = new State();
			CloneHelper<State>.MemberwiseCopy(_state, state, true, null, false);
			return state;
		}
		/// <summary>
		/// Connect clears the editor, so the query text is read from the copied state before
		/// calling it.
		/// </summary>
		public override void SetState(ICloneable state)
		{
			var newState = new State();
			CloneHelper<State>.MemberwiseCopy((State)state, newState, true, null, false);
			_state = newState;

			var query = newState.Query;
			Connect(newState.DatabaseEditor, newState.ConnectionString, newState.Database);
			// For a file or a programmable object, the original is reloaded first and the saved
			// text is then put over it. Unsaved edits survive, and the modified flag still
			// compares against the original.
			if (_state.FilePath != null)
			{
				EditFile(newState.FilePath);
				rtbQuery.Text = query.Text;
			}
			else if (_state.OriginalProgObject != null)
			{
				Edit(newState.OriginalProgObject);
				rtbQuery.Text = query.Text;
			}
			else
			{
				// Passing "" as the original makes restored text of an unsaved query count as
				// modified.
				Edit(query.Text, "");
			}

			rtbMessages.Value = _state.Messages;
			UpdateModifiedFlag();
		}
		public override string GetToolTipText()
		{
			return _state.FilePath;
		}
		#endregion

		#region Overrides
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
		}
		/// <summary>
		/// Query shortcuts take precedence; any key they do not handle goes to the base class.
		/// </summary>
		protected override bool ProcessKeyboard(Keys keyCode, Keys modifiers)
		{
			if (_keyboardProcessor.ProcessKeyDown(keyCode, modifiers)) return true;
			else return base.ProcessKeyboard(keyCode, modifiers);
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region ProcessCommand_
		/// <summary>
		/// When the results panel is collapsed, focus goes back to the editor, since it may have
		/// been inside the hidden panel.
		/// </summary>
		private void ProcessCommand_ToggleResults()
		{
			sc.Panel2Collapsed = !sc.Panel2Collapsed;
			if (sc.Panel2Collapsed)
				rtbQuery.Focus();
		}
		/// <summary>
		/// Runs the selection if there is one, otherwise the whole text, trimmed. Blank text does
		/// nothing, and a call during a running execution returns silently. The start time is set
		/// before these checks; the execution-time timer reads it.
		/// </summary>
		private void ProcessCommand_Execute()
		{
			_executionStartDT = DateTime.Now;

			var query = rtbQuery.SelectedText;
			if (string.IsNullOrEmpty(query))
				query = rtbQuery.Text;

			query = query.Trim();

			if (!string.IsNullOrEmpty(query))
			{
				if (_executing) return;
				_executing = true;
				btnCancel.Visible = true;
				// Old results and messages are cleared before the wait for a connection, so
				// nothing stale shows meanwhile.
				RecycleResultTabPages();
				sc.Panel2Collapsed = false;

				// UseConnection may wait through several timer retries. If the connection never
				// opens, the failure branch reports it and resets the flag and buttons that the
				// success path would reset.
				UseConnection(
					connection => ProcessCommand_Execute_Perform(query, connection),
					() =>
					{
						rtbMessages.Value = "Error: connection not available";
						_executing = false;
						btnCancel.Visible = false;
						btnLoadToEnd.Visible = false;
						btnNextResult.Visible = false;
					});
			}
		}
		/// <summary>
		/// A new worker is made for each execution. Stopping is raised on the worker's thread, so
		/// the flag is cleared directly while the buttons are hidden through BeginInvoke.
		/// </summary>
		private void ProcessCommand_Execute_Perform(string queryText, IDbConnection connection)
		{
			_executeWorker = new ExecuteWorker(this, queryText, connection);
			_executeWorker.Stopping += (s, e) =>
			{
				_executing = false;
				this.BeginInvoke(new Action(() =>
				{
					btnCancel.Visible = false;
					btnLoadToEnd.Visible = false;
					btnNextResult.Visible = false;
				}));
			};
			_executeWorker.Start();
		}
		/// <summary>
		/// Called on the UI thread, once for each result set. Index 0 marks the first result set of
		/// this execution, which is when the Results page is put back.
		/// </summary>
		private void ProcessCommand_Execute_Reader_CreateTab(ResultsDGVTag tag)
		{
			if (tag.Index == 0)
			{
				tabs.TabPages.Insert(0, tpResults);
				// Mono's TabControl keeps showing the page that index 0 held before the insert: Messages is selected first, so the Results page is shown
				SaveQueryFocus(() => { tabs.SelectedTab = tpMessages; tabs.SelectedTab = tpResults; });
			}

			var tabResult = ProcessCommand_Execute_Reader_CreateTab_GetNewOrUsed();
			// Result tabs are numbered from 1, e.g. the third result set is captioned "3".
			tabResult.Text = (tag.Index + 1).ToString();

			tcResults.TabPages.Add(tabResult);
			// Grid and tag point at each other. Every grid handler reaches its rows and
			// modifications through dgv.Tag.
			tag.DGV = tabResult
				.SelectRecursive()
				.OfType<DataGridView>()
				.First();
			tag.DGV.Tag = tag;

			ProcessCommand_Execute_Reader_CreateTab_ExpandQuery(tag);

			// Columns come from the reader's schema table: Boolean becomes a checkbox column,
			// every other type a text column. Programmatic sort mode stops a header click from
			// reordering the virtual rows.
			int i = 0;
			foreach (DataRow row in tag.SchemaTable.Rows)
			{
				var columnName = (string)row["ColumnName"];
				DataGridViewColumn column;
				switch (((Type)row["DataType"]).Name)
				{
				case "Boolean":
					column = new DataGridViewCheckBoxColumn(true) { Name = columnName };
					break;
				default:
					column = new DataGridViewTextBoxColumn() { Name = columnName, HeaderText = columnName };
					break;
				}
				column.SortMode = DataGridViewColumnSortMode.Programmatic;
				tag.DGV.Columns.Add(column);
				// A nullable value type gets Nullable<T> so that a cleared cell can hold null. For
				// example, an int column that allows nulls becomes int?, while string stays
				// string.
				column.ValueType =
					(bool)row["AllowDBNull"]
					&& ((Type)row["DataType"]).IsValueType
					? typeof(Nullable<>).MakeGenericType((Type)row["DataType"])
					: (Type)row["DataType"];

				// A column is editable only when the select-list item at the same position is a
				// plain column and FROM is a table. For SELECT a, a+1 FROM t, column 0 is editable
				// and column 1 read-only. i advances inside the condition, and only while
				// ExpandedQuery exists and i is in range.
				IExpression<object> item;
				if (
					tag.ExpandedQuery != null
					&& i < tag.ExpandedQuery.SelectList.Count
					&& (item = tag.ExpandedQuery.SelectList[i++].Item) is Column
					&& tag.ExpandedQuery.From.Item is ExpressionTable
				)
				{
					column.ReadOnly = false;
				}
				else
				{
					column.ReadOnly = true;
				}
			}

			// A fresh tag has no modifications, so this starts the save button disabled.
			UpdateSaveButton(tag.DGV);
		}
		/// <summary>
		/// A reused page has its CellValueNeeded handler detached while rows and columns are
		/// cleared, so the clear raises no value requests against the tag of the previous result.
		/// </summary>
		private TabPage ProcessCommand_Execute_Reader_CreateTab_GetNewOrUsed()
		{
			if (_unusedTPs.Count > 0)
			{
				// Recycle existing
				var tabPage = _unusedTPs.Pop();
				var dgv = tabPage.SelectRecursive()
					.OfType<DataGridView>()
					.First();
				dgv.CellValueNeeded -= dgv_CellValueNeeded;
				dgv.Rows.Clear();
				dgv.Columns.Clear();
				dgv.CellValueNeeded += dgv_CellValueNeeded;
				return tabPage;
			}
			else
			{
				// The grid runs in virtual mode. It asks for cell values through CellValueNeeded
				// and reports edits through CellValuePushed, and no data source is bound.
				var tabPage = new TabPage();
				var dgv = new DataGridViewEx()
				{
					Dock = DockStyle.Fill,
					ScrollBars = ScrollBars.Both,
					VirtualMode = true,
					ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithAutoHeaderText,
					SelectionMode = DataGridViewSelectionMode.CellSelect,
				};
				dgv.RowHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
				dgv.RowHeadersDefaultCellStyle.Padding = new Padding(0);

				dgv.CellValueNeeded += dgv_CellValueNeeded;
				dgv.RowDirtyStateNeeded += dgv_RowDirtyStateNeeded;
				dgv.CancelRowEdit += dgv_CancelRowEdit;
				dgv.RowLeave += dgv_RowLeave;
				dgv.RowStateChanged += dgv_RowStateChanged;
				dgv.RowValidating += dgv_RowValidating;
				dgv.RowValidated += dgv_RowValidated;
				dgv.CellValuePushed += dgv_CellValuePushed;
				dgv.UserDeletingRow += dgv_UserDeletingRow;
				dgv.NewRowNeeded += dgv_NewRowNeeded;
				dgv.CellEndEdit += dgv_CellEndEdit;
				dgv.CellValidating += dgv_CellValidating;
				dgv.CellValidated += dgv_CellValidated;
				dgv.CellParsing += dgv_CellParsing;
				dgv.DataError += dgv_DataError;
				dgv.Scroll += dgv_Scroll;
				dgv.RowHeaderMouseClick += dgv_RowHeaderMouseClick;
				dgv.ColumnHeaderMouseClick += dgv_ColumnHeaderMouseClick;
				dgv.RowContextMenuStripNeeded += dgv_RowContextMenuStripNeeded;
				dgv.KeyDown += dgv_KeyDown;

				tabPage.Controls.Add(dgv);

				// The save button is laid over the grid's top-left corner and brought to the front
				// so the grid does not cover it.
				var ucSave = new SaveButtonUC() { Location = new Point(1, 1) };
				dgv.RowHeadersWidth = ucSave.Width + 1; // the button sits in the grid's corner, over no column's header
				ucSave.GenerateScript += ucSave_GenerateScript;
				ucSave.Save += ucSave_Save;

				tabPage.Controls.Add(ucSave);
				ucSave.BringToFront();

				return tabPage;
			}
		}
		/// <summary>
		/// Builds ExpandedQuery: FROM and joined sources with table names resolved to catalog
		/// tables, and a select list with stars expanded into columns. Any failure leaves
		/// ExpandedQuery null, which makes every column read-only, keeps Save disabled and makes
		/// INSERT generation return "".
		/// </summary>
		private void ProcessCommand_Execute_Reader_CreateTab_ExpandQuery(ResultsDGVTag tag)
		{
			if (tag.Query == null) return;

			try
			{
				tag.ExpandedQuery = new Query
				{
					From = ProcessCommand_Execute_Reader_CreateTab_ExpandQuery_Source(tag, tag.Query.From),
					JoinedTables = tag.Query.JoinedTables.Select(jt => new JoinedTable(jt.Type, ProcessCommand_Execute_Reader_CreateTab_ExpandQuery_Source(tag, jt.Source), jt.Condition)).ToList(),
					Where = tag.Query.Where
				};
				tag.ExpandedQuery.SelectList = _state.DatabaseEditor.GetQueryParser().ExpandStars(tag.Query, _connectionString, _state.Database).ToList();
			}
			catch { }
		}
		private AliasedItem ProcessCommand_Execute_Reader_CreateTab_ExpandQuery_Source(ResultsDGVTag tag, AliasedItem source)
		{
			// Names starting with # or @ are left as parsed. Others are replaced by the editor's
			// table object, looked up in the named database or else the tab's current one. The
			// source is changed in place and returned.
			if (source.Item is ExpressionTable t
				&& !t.Name.Name.StartsWith("#")
				&& !t.Name.Name.StartsWith("@"))
			{
				t.Name = _state.DatabaseEditor.GetTable(_connectionString, t.Name.Schema?.Database ?? _state.Database, t.Name);
			}
			return source;
		}
		#endregion

		#region Bind_
		private void Bind()
		{
			Bind_ComboBoxes();
		}
		private void Bind_ComboBoxes()
		{
			Bind_ComboBoxes_Servers();
		}
		private void Bind_ComboBoxes_Servers()
		{
			// Connections are collected from the settings tree, walking folders recursively, and
			// each one is wrapped in S_ for display and equality.
			cbServer.Items.Clear();
			cbServer.Items.AddRange(
				SettingsProvider<Settings>.Settings.Items
				.SelectRecursive<TreeItemBase, TreeFolder, Connection>(f => f.Items)
				.Select(cs => new S_() { C = cs }));
		}
		#endregion

		#region Bind_ComboBoxes_
		/// <summary>
		/// Items are cleared at once, fetched on a pool thread and added back on the UI thread. If
		/// the fetch throws, the combo stays empty and the pending database callback waits for a
		/// later successful load.
		/// </summary>
		private void Bind_ComboBoxes_Databases()
		{
			cbDatabase.Items.Clear();

			Async.Call(() =>
			{
				try
				{
					var databases = DatabaseEditor.GetDatabases(_connectionString);
					this.BeginInvoke(new Action(() =>
					{
						cbDatabase.Items.AddRange(
							databases
							.Select(d => new D_() { DI = d }));

						if (_onDatabaseComboBoxDataBound != null)
						{
							_onDatabaseComboBoxDataBound();
							_onDatabaseComboBoxDataBound = null;
						}
					}));
				}
				catch { }
			});
		}
		#endregion

		#region External
		/// <summary>
		/// Tab caption: the file name if there is a file, else the programmable object's name, else
		/// "(new query)".
		/// </summary>
		protected override string GetTabPageText()
		{
			if (_fileSavingManager.FilePath != null)
			{
				return Path.GetFileName(_fileSavingManager.FilePath);
			}
			if (_state.OriginalProgObject != null)
			{
				return _state.OriginalProgObject.Name;
			}
			return "(new query)";
		}
		/// <summary>
		/// Line endings are normalized before comparing, so "a\r\nb" and "a\nb" count as unchanged.
		/// </summary>
		protected override bool GetModifiedFlag()
		{
			if (_state.OriginalProgObject != null)
				return !string.Equals(_state.OriginalProgObject.Text.Replace("\r\n", "\n"), rtbQuery.Text.Replace("\r\n", "\n"));
			else
				return base.GetModifiedFlag();
		}
		/// <summary>
		/// An open connection runs the operation at once, on the calling thread. Otherwise a
		/// one-shot WinForms timer (default interval 100 ms, disposed on its first tick) calls back
		/// with numTries + 1. After try 10 fails, notAvailable runs, roughly one second after the
		/// first try.
		/// </summary>
		protected void UseConnection(Action<IDbConnection> operation, Action notAvailable, int numTries = 0)
		{
			if (_connection != null && _connection.State == ConnectionState.Open)
			{
				System.Diagnostics.Debugger.Log(0, "Trace", "UseConnection good\r\n");
				operation(_connection);
			}
			else
			{
				System.Diagnostics.Debugger.Log(0, "Trace", "UseConnection try#" + numTries + "\r\n");
				if (numTries == 10)
				{
					if (notAvailable != null)
						notAvailable();
				}
				else
				{
					var tmrConnection = new System.Windows.Forms.Timer();
					tmrConnection.Tick += (s, e) =>
					{
						tmrConnection.Dispose();
						UseConnection(operation, notAvailable, numTries + 1);
					};
					tmrConnection.Start();
				}
			}
		}
		/// <summary>
		/// Null until a row context menu or a save button's GenerateScript has set it.
		/// </summary>
		protected override string GetSaveScript()
		{
			return _getScript();
		}
		#endregion

		#region DataGridView
		/// <summary>
		/// Uses only non-new rows, grouped by row index and ordered. Pending edits are laid over
		/// each row's fetched values. Only the selected columns go into a New modification, which
		/// is written as an INSERT without identity handling. Selecting columns 0 and 2 of one row
		/// gives one INSERT of those two columns.
		/// </summary>
		private string GetInsertsScript()
		{
			var selectedCells =
				_contextMenuDGV.SelectedCells
				.Cast<DataGridViewCell>()
				.Where(c => !c.OwningRow.IsNewRow);

			var groupedByRowNumber = from c in selectedCells
									 group c by c.RowIndex into g
									 orderby g.Key
									 select g;

			var context = new GSSContext() { DGV = _contextMenuDGV };
			context.Tag = (ResultsDGVTag)context.DGV.Tag;
			// Without an expanded query there is no target table, so the result is an empty
			// script.
			if (context.Tag.ExpandedQuery == null) return "";
			context.MainTable = (ExpressionTable)context.Tag.ExpandedQuery.From.Item;
			context.UniqueIndex = GetScript_GetUniqueIndex(context.MainTable.Name);
			context.ResultRows.AddRange(context.Tag.Rows);

			var sb = new StringBuilder();
			context.CodeWriter = _state.DatabaseEditor.GetWriter<ICodeWriter>(sb);

			// All generated statements go inside one transacted try/catch block written by the
			// code writer.
			context.CodeWriter.TransactedTryCatch(() =>
			{
				foreach (var modifiedRow in groupedByRowNumber)
				{
					var modifiedRowValues = context.Tag.Rows[modifiedRow.Key];
					var rowValues = modifiedRowValues.ToArray();
					var modification = context.Tag.ModifiedRows.GetByKeyOrNull(modifiedRow.Key);
					if (modification != null)
					{
						for (int writingCellIndex = 0; writingCellIndex < rowValues.Length; writingCellIndex++)
						{
							if (modification.Columns.ContainsKey(writingCellIndex))
							{
								rowValues[writingCellIndex] = modification.Columns[writingCellIndex].Value;
							}
						}
					}

					var rm = new RowModification { Type = RowModification.Types.New };

					for (var colNum = 0; colNum < rowValues.Length; colNum++)
					{
						if (modifiedRow.Any(c => c.ColumnIndex == colNum))
						{
							rm.Columns[colNum] = new ColumnModification() { Value = rowValues[colNum] };
						}
					}

					ucSave_GetSaveScript_New(context, new KeyValuePair<int, RowModification>(modifiedRow.Key, rm), false);
				}
			}, true);

			for (int i = 0; i < context.ResultRows.Count; i++)
			{
				if (context.ResultRows[i] == null)
				{
					context.ResultRows.RemoveAt(i);
					i--;
				}
			}

			return sb.ToString();
		}
		/// <summary>
		/// Same steps as the INSERT generator, but each row becomes an UPDATE of its selected
		/// columns. The WHERE clause is built from the row's fetched values, and rows follow the
		/// selection's grouping order rather than row order.
		/// </summary>
		private string GetUpdatesScript()
		{
			var selectedCells =
				_contextMenuDGV.SelectedCells
				.Cast<DataGridViewCell>()
				.Where(c => !c.OwningRow.IsNewRow);

			var groupedByRowNumber = from c in selectedCells
									 group c by c.RowIndex into g
									 select g;

			var context = new GSSContext() { DGV = _contextMenuDGV };
			context.Tag = (ResultsDGVTag)context.DGV.Tag;
			context.MainTable = (ExpressionTable)context.Tag.ExpandedQuery.From.Item;
			context.UniqueIndex = GetScript_GetUniqueIndex(context.MainTable.Name);
			context.ResultRows.AddRange(context.Tag.Rows);

			var sb = new StringBuilder();
			context.CodeWriter = _state.DatabaseEditor.GetWriter<ICodeWriter>(sb);

			context.CodeWriter.TransactedTryCatch(() =>
			{
				foreach (var modifiedRow in groupedByRowNumber)
				{
					var modifiedRowValues = context.Tag.Rows[modifiedRow.Key];
					var rowValues = modifiedRowValues.ToArray();
					var modification = context.Tag.ModifiedRows.GetByKeyOrNull(modifiedRow.Key);
					if (modification != null)
					{
						for (int writingCellIndex = 0; writingCellIndex < rowValues.Length; writingCellIndex++)
						{
							if (modification.Columns.ContainsKey(writingCellIndex))
							{
								rowValues[writingCellIndex] = modification.Columns[writingCellIndex].Value;
							}
						}
					}

					var rm = new RowModification { Type = RowModification.Types.New };

					for (var colNum = 0; colNum < rowValues.Length; colNum++)
					{
						if (modifiedRow.Any(c => c.ColumnIndex == colNum))
						{
							rm.Columns[colNum] = new ColumnModification() { Value = rowValues[colNum] };
						}
					}

					ucSave_GetSaveScript_Edit(context, new KeyValuePair<int, RowModification>(modifiedRow.Key, rm));
				}
			}, true);

			for (int i = 0; i < context.ResultRows.Count; i++)
			{
				if (context.ResultRows[i] == null)
				{
					context.ResultRows.RemoveAt(i);
					i--;
				}
			}

			return sb.ToString();
		}
		private string GetGeneratedScript()
		{
			if (_miGenerate == miGenerateInserts) return GetInsertsScript();
			else return GetUpdatesScript();
		}
		/// <summary>
		/// Moves every result page onto _unusedTPs and removes the Results page. Focus stays on the
		/// editor if it had it.
		/// </summary>
		private void RecycleResultTabPages()
		{
			rtbMessages.Clear();
			SaveQueryFocus(
				() =>
				{
					while (tcResults.TabPages.Count > 0)
					{
						_unusedTPs.Push(tcResults.TabPages[0]);
						tcResults.TabPages.RemoveAt(0);
					}
					tabs.SelectedTab = tpMessages; // before the Results page goes: Mono, removing the page it shows, shows none
					tabs.TabPages.Remove(tpResults);
				});
		}
		/// <summary>
		/// Enabled when the query could be expanded and some row has column edits or a delete mark.
		/// A row whose edits were all reverted has empty Columns and does not count.
		/// </summary>
		private void UpdateSaveButton(DataGridView dgv)
		{
			var tag = (ResultsDGVTag)dgv.Tag;
			var tabPage = dgv.GetAscendant<TabPage>();
			var ucSave = tabPage.SelectRecursive().OfType<SaveButtonUC>().First();
			ucSave.Enabled = tag.ExpandedQuery != null && tag.ModifiedRows.Any(mr => mr.Value.Columns.Count > 0 || mr.Value.Type == RowModification.Types.Delete);
		}
		/// <summary>
		/// Tab switches inside the action can take focus, so editor focus is restored afterwards.
		/// </summary>
		private void SaveQueryFocus(Action action)
		{
			var focused = rtbQuery.Focused;
			action();
			if (focused) rtbQuery.Focus();
		}
		/// <summary>
		/// A null connection falls to the default case and shows "Not connected.".
		/// </summary>
		private void UpdateConnectionDisplay()
		{
			switch (_connection?.State)
			{
			case ConnectionState.Open:
				lblStatus.Text = "Connected!";
				break;
			case ConnectionState.Connecting:
				lblStatus.Text = "Connecting ... ";
				break;
			case ConnectionState.Executing:
			case ConnectionState.Fetching:
				lblStatus.Text = "Running ... ";
				break;
			default:
				lblStatus.Text = "Not connected.";
				break;
			}
		}
		#endregion

		#region Event handlers
		/// <summary>
		/// A production connection turns the combo yellow. The database list is reloaded, and the
		/// old connection is closed and dropped so ConnectWorker opens one with the new string;
		/// State &gt; 0 is any state other than Closed.
		/// </summary>
		private void cbServer_SelectedIndexChanged(object sender, EventArgs e)
		{
			_connectionString = cbServer.SelectedItem != null ? ((S_)cbServer.SelectedItem).C.String : null;
			cbServer.BackColor = (cbServer.SelectedItem != null && ((S_)cbServer.SelectedItem).C.Production) ? Color.Yellow : Color.White;

			Bind_ComboBoxes_Databases();

			// Cause connection to be closed on next use
			if (_connection != null && _connection.State > 0)
			{
				_connection.Close();
				_connection = null;
			}
		}
		/// <summary>
		/// Also wired to TextChanged. A typed name matching a listed one, ignoring case, selects
		/// it; "MASTER" selects master. Otherwise a Database carrying only the typed name becomes
		/// current and a switch is tried.
		/// </summary>
		private void cbDatabase_TextUpdate(object sender, EventArgs e)
		{
			foreach (var lbi in cbDatabase.Items)
			{
				if (string.Equals(((D_)lbi).DI.Name, cbDatabase.Text, StringComparison.InvariantCultureIgnoreCase))
				{
					cbDatabase.SelectedItem = lbi;
					cbDatabase.Select(cbDatabase.Text.Length, 0); // the item's text is selected whole: what is typed stays, the next key goes after it
					break;
				}
			}

			if (cbDatabase.SelectedItem == null)
			{
				_state.Database = new Database() { Name = cbDatabase.Text };
				cbDatabase_Change_Try();
			}
		}
		private void cbDatabase_SelectedIndexChanged(object sender, EventArgs e)
		{
			// A cleared selection sets the current database to null and tries no switch.
			_state.Database = cbDatabase.SelectedItem != null ? ((D_)cbDatabase.SelectedItem).DI : null;
			if (_state.Database != null)
			{
				cbDatabase_Change_Try();
			}
		}
		/// <summary>
		/// notAvailable is null, so when no connection opens in time the switch is dropped without
		/// a message; a failing ChangeDatabase is also ignored.
		/// </summary>
		private void cbDatabase_Change_Try()
		{
			UseConnection(
				connection =>
				{
					// here, not in a task of its own, and not while a query runs or into the database the connection is in: the change never runs beside a query or another change on the same connection
					if (connection != null && _state.Database != null && !_executing && !string.Equals(connection.Database, _state.Database.Name, StringComparison.OrdinalIgnoreCase))
					{
						try
						{
							connection.ChangeDatabase(_state.Database.Name);
							rtbQuery.Database = _state.Database;
						}
						catch { }
					}
				}, null);
		}

		private void rtbQuery_TextChanged(object sender, EventArgs e)
		{
			UpdateModifiedFlag();
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			_executeWorker?.Cancel(); // none yet while the connection is awaited
		}
		/// <summary>
		/// int.MaxValue lifts the row limit, so the rest of this result set will be read; both
		/// buttons are hidden.
		/// </summary>
		private void btnLoadToEnd_Click(object sender, EventArgs e)
		{
			_executeWorker.Load(int.MaxValue);
			btnLoadToEnd.Visible = false;
			btnNextResult.Visible = false;
		}
		/// <summary>
		/// Skips the rows left in the current result set and resumes with the next one.
		/// </summary>
		private void btnNextResult_Click(object s, EventArgs e)
		{
			_executeWorker.NextResult();
		}
		private void miAnyGenerate_DropDownOpened(object sender, EventArgs e)
		{
			_miGenerate = (ToolStripMenuItem)sender;
		}

		/// <summary>
		/// The elapsed time updates only while a statement executes or rows are read. A paused or
		/// finished run keeps the last value shown.
		/// </summary>
		private void tmrExecutionTime_Tick(object sender, EventArgs e)
		{
			if (_executeWorker != null && _executeWorker.State == WorkerState.Running
				&& new[] { ExecuteWorker.ExecuteStates.Execute, ExecuteWorker.ExecuteStates.Read }.Contains(_executeWorker.ExecuteState))
			{
				tbExecutionTime.Text = (DateTime.Now - _executionStartDT).ToString(@"mm\:ss\.f");
			}
		}
		#endregion

		#region dgv
		#region Event handlers
		/// <summary>
		/// Lookup order: a pending edit for the cell, then the fetched row, else null (the new-row
		/// line lies beyond Rows). Display: byte arrays as "0x" plus uppercase hex, so {1, 255}
		/// shows "0x01FF"; nulls as "(null)" except in bool columns; DateTime with six fraction
		/// digits.
		/// </summary>
		private void dgv_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
		{
			var dgv = (DataGridView)sender;
			var tag = (ResultsDGVTag)dgv.Tag;
			object value = null;

			ColumnModification columnModification;
			var rowModification = tag.ModifiedRows.GetByKeyOrNull(e.RowIndex);
			if (rowModification != null
				&& (columnModification = rowModification.Columns.GetByKeyOrNull(e.ColumnIndex)) != null)
			{
				value = columnModification.Value;
			}
			else if (e.RowIndex < tag.Rows.Count)
			{
				var rows = tag.Rows[e.RowIndex];
				value = rows[e.ColumnIndex];
			}

			if (value is byte[] bytes)
			{
				e.Value = "0x" + bytes.ToDelimitedString("", false, b => b.ToString("X2"));
			}
			else if ((value == null || value == DBNull.Value) && dgv.Columns[e.ColumnIndex].ValueType != typeof(bool))
			{
				e.Value = "(null)";
			}
			else if (value is DateTime)
			{
				var dateTime = (DateTime)value;
				e.Value = dateTime.ToString("yyyy-MM-dd HH:mm:ss.ffffff");
			}
			else
				e.Value = value;
		}
		private void dgv_CellEndEdit(object sender, DataGridViewCellEventArgs e)
		{ }
		private void dgv_NewRowNeeded(object sender, DataGridViewRowEventArgs e)
		{
			var dgv = (DataGridView)sender;
			var tag = (ResultsDGVTag)dgv.Tag;
		}
		/// <summary>
		/// Deleting toggles marks instead of removing fetched rows. A New modification is dropped
		/// and the grid deletes the row. An Edit becomes Delete with its edits discarded and "Del"
		/// shown. Deleting a marked row unmarks it, and an unmodified row gets a Delete mark. Rows
		/// beyond Rows are left to the grid.
		/// </summary>
		private void dgv_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
		{
			var dgv = (DataGridView)sender;
			var tag = (ResultsDGVTag)dgv.Tag;

			if (e.Row.Index < tag.Rows.Count)
			{
				if (tag.ModifiedRows.TryGetValue(e.Row.Index, out var modification))
				{
					switch (modification.Type)
					{
					case RowModification.Types.New:
						tag.ModifiedRows.Remove(e.Row.Index);
						break;

					case RowModification.Types.Edit:
						modification.Type = RowModification.Types.Delete;
						modification.Columns.Clear();
						e.Row.HeaderCell.Value = "Del";
						e.Cancel = true;
						break;

					case RowModification.Types.Delete:
						tag.ModifiedRows.Remove(e.Row.Index);
						e.Row.HeaderCell.Value = "";
						e.Cancel = true;
						break;
					}
				}
				else
				{
					modification = new RowModification { Type = RowModification.Types.Delete };
					tag.ModifiedRows.Add(e.Row.Index, modification);
					e.Row.HeaderCell.Value = "Del";
					e.Cancel = true;
				}
			}

			UpdateSaveButton(dgv);
		}
		/// <summary>
		/// Each pushed value is recorded per cell, in a New modification when the row lies beyond
		/// the fetched rows and an Edit otherwise. Pushing DBNull removes that cell's edit,
		/// reverting it to the fetched value.
		/// </summary>
		private void dgv_CellValuePushed(object sender, DataGridViewCellValueEventArgs e)
		{
			var dgv = (DataGridView)sender;
			var tag = (ResultsDGVTag)dgv.Tag;

			var rowModification = tag.ModifiedRows.GetByKeyOrNull(e.RowIndex);
			if (rowModification == null)
			{
				rowModification = new RowModification { Type = e.RowIndex < tag.Rows.Count ? RowModification.Types.Edit : RowModification.Types.New };
				tag.ModifiedRows.Add(e.RowIndex, rowModification);
			}

			var columnModification = rowModification.Columns.GetByKeyOrNull(e.ColumnIndex);
			if (!DBNull.Value.Equals(e.Value))
			{
				if (columnModification == null)
				{
					columnModification = new ColumnModification();
					rowModification.Columns.Add(e.ColumnIndex, columnModification);
				}

				columnModification.Value = e.Value;
			}
			else
			{
				if (columnModification != null)
				{
					rowModification.Columns.Remove(e.ColumnIndex);
				}
			}

			UpdateSaveButton(dgv);
		}
		/// <summary>
		/// Only column edits make a row dirty; a delete-only mark does not.
		/// </summary>
		private void dgv_RowDirtyStateNeeded(object sender, QuestionEventArgs e)
		{
			var dgv = (DataGridView)sender;
			var tag = (ResultsDGVTag)dgv.Tag;

			e.Response = false;
			var rowModification = tag.ModifiedRows.GetByKeyOrNull(dgv.CurrentRow.Index);
			if (rowModification != null)
			{
				e.Response = rowModification.Columns.Count > 0;
			}
		}
		/// <summary>
		/// Cancelling the row edit discards the row's whole modification, including a delete mark.
		/// </summary>
		private void dgv_CancelRowEdit(object sender, QuestionEventArgs e)
		{
			var dgv = (DataGridView)sender;
			var tag = (ResultsDGVTag)dgv.Tag;

			e.Response = true;
			tag.ModifiedRows.Remove(dgv.CurrentRow.Index);

			UpdateSaveButton(dgv);
		}
		private void dgv_RowStateChanged(object sender, DataGridViewRowStateChangedEventArgs e)
		{ }
		private void dgv_RowValidating(object sender, DataGridViewCellCancelEventArgs e)
		{
			var dgv = (DataGridView)sender;
			var tag = (ResultsDGVTag)dgv.Tag;
		}
		private void dgv_RowValidated(object sender, DataGridViewCellEventArgs e)
		{
			var dgv = (DataGridView)sender;
			var tag = (ResultsDGVTag)dgv.Tag;
		}
		/// <summary>
		/// A row left with an empty, non-delete modification loses it. Keys of later modifications
		/// then move down by one, e.g. with entries at 3 and 7, leaving an empty row 3 moves 7 to
		/// 6.
		/// </summary>
		private void dgv_RowLeave(object sender, DataGridViewCellEventArgs e)
		{
			var dgv = (DataGridView)sender;
			var tag = (ResultsDGVTag)dgv.Tag;

			if (tag.ModifiedRows.ContainsKey(e.RowIndex))
			{
				if (tag.ModifiedRows[e.RowIndex].Columns.Count == 0 && tag.ModifiedRows[e.RowIndex].Type != RowModification.Types.Delete)
				{
					tag.ModifiedRows.Remove(e.RowIndex);

					foreach (DataGridViewRow row in dgv.Rows)
					{
						if (row.Index > e.RowIndex && tag.ModifiedRows.ContainsKey(row.Index))
						{
							tag.ModifiedRows.Add(row.Index - 1, tag.ModifiedRows[row.Index]);
							tag.ModifiedRows.Remove(row.Index);
						}
					}
				}
			}
		}
		private void dgv_CellValidated(object sender, DataGridViewCellEventArgs e)
		{ }
		private void dgv_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
		{
			var dgv = (DataGridView)sender;
			var tag = (ResultsDGVTag)dgv.Tag;
		}
		/// <summary>
		/// Empty text for a non-string column, or the literal "(null)", becomes null. Byte columns
		/// require a "0x" prefix and the hex after it is converted. Date columns are parsed with
		/// DateTime.Parse, and other types are left to the grid.
		/// </summary>
		private void dgv_CellParsing(object sender, DataGridViewCellParsingEventArgs e)
		{
			if ((object.Equals(e.Value, "") && e.DesiredType != typeof(string))
				|| object.Equals(e.Value, "(null)")
			)
			{
				e.Value = null;
				e.ParsingApplied = true;
				return;
			}

			if (e.DesiredType == typeof(byte[]))
			{
				var hex = (string)e.Value;
				if (!hex.StartsWith("0x")) throw new Exception("Bad data.");
				e.Value = hex.ToByteArray(2, hex.Length - 2);
				e.ParsingApplied = true;
			}
			else if (e.DesiredType.MatchesOrIsNullableOfMatch(t => t == typeof(DateTime)))
			{
				var dateTimeString = (string)e.Value;
				e.Value = DateTime.Parse(dateTimeString);
				e.ParsingApplied = true;
			}
		}

		/// <summary>
		/// Loads lazily. The worker must be paused at its row limit, and this grid's page must be
		/// the last one (the newest result). A vertical scroll within 50 rows of the end then loads
		/// 500 more. With MaxRows 1000 and RowCount 1001, scrolling to row 951 raises the limit to
		/// 1500.
		/// </summary>
		private void dgv_Scroll(object sender, ScrollEventArgs e)
		{
			var dgv = (DataGridView)sender;
			if (_executeWorker != null && _executeWorker.State == WorkerState.Paused
				&& dgv.Parent != null
				&& dgv.Parent.Parent != null
				&& dgv.Parent.Parent.Controls.IndexOf(dgv.Parent) == dgv.Parent.Parent.Controls.Count - 1
				&& e.ScrollOrientation == ScrollOrientation.VerticalScroll
				&& e.NewValue >= dgv.RowCount - 50
			)
			{
				_executeWorker.Load(500);
				btnLoadToEnd.Visible = false;
				btnNextResult.Visible = false;
			}
		}
		/// <summary>
		/// Records which grid the menu is for and points the script source at the generated INSERTs
		/// or UPDATEs. ScriptToCM becomes the drop-down of both Generate items.
		/// </summary>
		private void dgv_RowContextMenuStripNeeded(object sender, DataGridViewRowContextMenuStripNeededEventArgs e)
		{
			_contextMenuDGV = (DataGridView)sender;
			e.ContextMenuStrip = cmDgv;

			_getScript = GetGeneratedScript;

			miGenerateInserts.DropDown = ScriptToCM;
			generateUPDATEsToolStripMenuItem.DropDown = ScriptToCM;
		}
		/// <summary>
		/// A header click switches the selection mode, so a column-header click selects whole
		/// columns and a row-header click whole rows.
		/// </summary>
		private void dgv_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			var dgv = (DataGridView)sender;
			dgv.SelectionMode = DataGridViewSelectionMode.ColumnHeaderSelect;
		}
		private void dgv_RowHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			var dgv = (DataGridView)sender;
			dgv.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
		}
		/// <summary>
		/// Handling DataError, even with an empty body, stops the grid from showing its default
		/// error dialog.
		/// </summary>
		private void dgv_DataError(object sender, DataGridViewDataErrorEventArgs e)
		{ }
		/// <summary>
		/// Ctrl+V on the new-row line reads clipboard text as tab-separated lines, blank lines
		/// dropped. Each line fills the current row's cells from the left, and then a row is added.
		/// Values past the last column are ignored; short lines leave later cells untouched.
		/// </summary>
		private void dgv_KeyDown(object sender, KeyEventArgs e)
		{
			var dgv = (DataGridView)sender;
			if (e.KeyCode == Keys.V && e.Control)
			{
				if (Clipboard.ContainsText()
					&& dgv.CurrentRow.IsNewRow
				)
				{
					var data = Clipboard.GetText();
					var csvReader = new CsvReader
					{
						Delimiter = "\t",
						QuoteRequired = false,
						HeaderRow = false,
					};
					var content = csvReader.Enumerate(data.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries));
					foreach (var row in content.Rows)
					{
						var cells = row.GetEnumerator();
						for (int x = 0; x < dgv.Columns.Count; x++)
						{
							if (!cells.MoveNext())
							{
								break;
							}

							dgv.CurrentRow.Cells[x].Value = cells.Current;
						}
						dgv.Rows.Add();
					}
				}
			}
		}
		#endregion
		#endregion

		#region File
		/// <summary>
		/// A new or opened file replaces the editor text and drops all results. The results panel
		/// collapses and the executing flag is reset.
		/// </summary>
		protected override void _fileSavingManager_ObjectChanged(QueryUCState obj)
		{
			_state.Query = obj;
			rtbQuery.Text = _state.Query.Text;

			RecycleResultTabPages();
			sc.Panel2Collapsed = true;
			_executing = false;

		}

		protected override QueryUCState _fileSavingManager_ReadFile(string filePath)
		{
			var text = File.ReadAllText(filePath);
			return new QueryUCState { Text = text };
		}

		protected override bool _fileSavingManager_WriteFile(string filePath, QueryUCState obj)
		{
			File.WriteAllText(filePath, obj.Text);
			return true;
		}

		/// <summary>
		/// Once the tab has a file path, it is no longer tied to a programmable object, so caption
		/// and modified flag follow the file.
		/// </summary>
		protected override void _fileSavingManager_FilePathChanged(object sender, MisaZo.Events.ParameterEventArgs<string> e)
		{
			base._fileSavingManager_FilePathChanged(sender, e);

			_state.OriginalProgObject = null;
		}

		/// <summary>
		/// Copies the editor text into Edited before the manager compares or writes it.
		/// </summary>
		private void _fileSavingManager_EditedUpdateNeeded(object sender, EventArgs e)
		{
			if (_fileSavingManager.Edited != null) _fileSavingManager.Edited.Text = rtbQuery.Text;
		}

		/// <summary>
		/// Uses the same line-ending normalization as GetModifiedFlag.
		/// </summary>
		private void _fileSavingManager_ModificationStatusNeeded(object s, ModificationStatusNeededEventArgs<QueryUCState> e)
		{
			e.Value = !string.Equals(e.Original.Text.Replace("\r\n", "\n"), e.Edited.Text.Replace("\r\n", "\n"));
		}

		#endregion

		#region SaveButtonUC
		#region Event handlers
		private void ucSave_GenerateScript(object sender, EventArgs e)
		{
			// The script is built only when ScriptToCM asks for it. The rows and reader callbacks
			// it also returns are not needed for display.
			_getScript = () =>
			{
				var script = ucSave_GetSaveScript(sender, out var resultRows, out var readerProcessors);
				return script;
			};

			var ucSave = (SaveButtonUC)sender;
			ScriptToCM.Show(ucSave, new Point(0, ucSave.Height));
		}

		/// <summary>
		/// Builds the script and reader callbacks, then runs them as one command on the tab's
		/// connection. On success the tag's rows become the post-save rows, modifications are
		/// cleared, RowCount becomes rows + 1 for the new-row line and the header marks are wiped.
		/// </summary>
		private void ucSave_Save(object sender, EventArgs e)
		{
			var dgv = ((SaveButtonUC)sender).Parent.SelectRecursive().OfType<DataGridView>().First();
			var tag = (ResultsDGVTag)dgv.Tag;

			var script = ucSave_GetSaveScript(sender, out var resultRows, out var readerProcessors);

			try
			{
				UseConnection((connection) =>
				{
					using (var cmd = connection.CreateCommand())
					{
						cmd.CommandText = script;

						using (var reader = cmd.ExecuteReader())
						{
							var first = true;
							// The first result set is already current. Each later callback first
							// advances the reader, so the callbacks consume the result sets in
							// order.
							foreach (var rp in readerProcessors)
							{
								if (first) first = false;
								else reader.NextResult();

								rp(reader);
							}
						}
					}

					tag.Rows.Clear();
					tag.Rows.AddRange(resultRows);

					tag.ModifiedRows.Clear();
					dgv.CancelEdit();
					dgv.RowCount = tag.Rows.Count + 1;
					foreach (DataGridViewRow r in dgv.Rows)
					{
						r.HeaderCell.Value = null;
					}

					dgv.CancelEdit();
					// Turning AllowUserToAddRows off and on rebuilds the grid's new-row line after
					// RowCount was reset.
					dgv.AllowUserToAddRows = false;
					dgv.AllowUserToAddRows = true;

					UpdateSaveButton(dgv);

					MainForm.DisplayMessage("Data changes saved.");

				}, () =>
				{
					MainForm.DisplayMessage("No connection available to save data changes.");
				});
			}
			catch (Exception ex)
			{
				ExceptionForm.ShowDialog(ex, "Error occurred while saving table data changes.");
			}
		}
		#endregion

		/// <summary>
		/// Prefers a primary key or constraint index, then the first clustered index, then the
		/// first nonclustered one; null when none of these exist.
		/// </summary>
		private Index GetScript_GetUniqueIndex(Table table)
		{
			return
				table.Indexes.FirstOrDefault(i => i.Style == IndexStyle.PrimaryKey || i.Style == IndexStyle.Constraint)
				?? table.Indexes.FirstOrDefault(i => i.Type == IndexType.Clustered)
				?? table.Indexes.FirstOrDefault(i => i.Type == IndexType.NonClustered);
		}

		/// <summary>
		/// ResultRows starts as a copy of the fetched row references, and each modification adjusts
		/// it. New rows are appended, edited rows replaced by edited copies, and deleted rows set
		/// to null. Nulls are removed only at the end, so row indexes stay valid while later
		/// modifications are applied. The result is the grid's content after the save.
		/// </summary>
		private string ucSave_GetSaveScript(object sender, out List<object[]> resultRows, out List<Action<IDataReader>> readerProcessors)
		{
			var ucSave = (SaveButtonUC)sender;
			var parent = ucSave.Parent;
			var context = new GSSContext() { DGV = parent.SelectRecursive().OfType<DataGridView>().First() };

			context.Tag = (ResultsDGVTag)context.DGV.Tag;
			context.MainTable = (ExpressionTable)context.Tag.ExpandedQuery.From.Item;
			context.UniqueIndex = GetScript_GetUniqueIndex(context.MainTable.Name);
			context.ResultRows.AddRange(context.Tag.Rows);

			var sb = new StringBuilder();
			context.CodeWriter = _state.DatabaseEditor.GetWriter<ICodeWriter>(sb);

			context.CodeWriter.TransactedTryCatch(() =>
			{
				foreach (var modifiedRow in context.Tag.ModifiedRows)
				{
					switch (modifiedRow.Value.Type)
					{
					case RowModification.Types.New:
						ucSave_GetSaveScript_New(context, modifiedRow, true);
						break;

					case RowModification.Types.Edit:
						ucSave_GetSaveScript_Edit(context, modifiedRow);
						break;

					case RowModification.Types.Delete:
						ucSave_GetSaveScript_Delete(context, modifiedRow);
						break;
					}
				}
			}, true);

			for (int i = 0; i < context.ResultRows.Count; i++)
			{
				if (context.ResultRows[i] == null)
				{
					context.ResultRows.RemoveAt(i);
					i--;
				}
			}

			resultRows = context.ResultRows;
			readerProcessors = context.ReaderProcessors;

			return sb.ToString();
		}
		/// <summary>
		/// Uses the parsed FROM table, copied without its database so the INSERT names only schema
		/// and table. Identity handling: a user-given identity value is inserted between
		/// IDENTITY_INSERT ON and OFF. Otherwise the insert is followed by SELECT SCOPE_IDENTITY(),
		/// and its reader callback writes the new id into the grid column named like the identity
		/// column.
		/// </summary>
		private void ucSave_GetSaveScript_New(GSSContext context, KeyValuePair<int, RowModification> modifiedRow, bool identity)
		{
			var table = ((ExpressionTable)context.Tag.Query.From.Item).Name;
			table = new Table(table);
			if (table.Schema != null) table.Schema.Database = null;
			// The grid's row after saving: edited values at their select positions and null
			// elsewhere, until the identity callback fills the id.
			var resultRow = Enumerable.Range(0, context.Tag.ExpandedQuery.SelectList.Count)
				.Select(i => modifiedRow.Value.Columns.ContainsKey(i) ? modifiedRow.Value.Columns[i].Value : null)
				.ToArray();
			context.ResultRows.Add(resultRow);

			if (table.Identity != null
				&& identity
			)
			{
				var identityIndex = table.Columns.IndexOf(table.Identity.Column);

				if (modifiedRow.Value.Columns.ContainsKey(identityIndex))
				{
					context.CodeWriter.AppendRaw(new FormattedString("SET IDENTITY_INSERT {0} ON;", table.Schema.Name + '.' + table.Name));

					ucSave_GetSaveScript_New_NonIdentity(context, modifiedRow, table, resultRow);

					context.CodeWriter.AppendRaw(new FormattedString("SET IDENTITY_INSERT {0} OFF;", table.Schema.Name + '.' + table.Name));
				}
				else
				{
					ucSave_GetSaveScript_New_Identity(context, modifiedRow, table, resultRow);
				}
			}
			else
			{
				ucSave_GetSaveScript_New_NonIdentity(context, modifiedRow, table, resultRow);
			}
		}
		private void ucSave_GetSaveScript_New_Identity(GSSContext context, KeyValuePair<int, RowModification> modifiedRow, Table table, object[] resultRow)
		{
			context.CodeWriter.Insert(table,
				columns: ucSave_GetSaveScript_New_Columns(context, modifiedRow, table),
				values: ucSave_GetSaveScript_New_Values(context, modifiedRow, table)
			);
			context.CodeWriter.Select(new Query()
			{
				SelectList = new AliasedItem[] { new AliasedItem(new FunctionCall("SCOPE_IDENTITY")) },
			});
			context.ReaderProcessors.Add(reader =>
			{
				reader.Read();
				resultRow[context.DGV.Columns.Cast<DataGridViewColumn>().IndexWhere(c => c.Name == table.Identity.Column.Name)] = reader[0];
			});
		}
		/// <summary>
		/// Columns and values are both in ascending key order, so they line up. Edits at positions
		/// 2 and 0 give columns (c0, c2) and values (v0, v2).
		/// </summary>
		private IEnumerable<string> ucSave_GetSaveScript_New_Columns(GSSContext context, KeyValuePair<int, RowModification> modifiedRow, Table table)
		{
			return
				from i in Enumerable.Range(0, context.Tag.ExpandedQuery.SelectList.Count)
				where modifiedRow.Value.Columns.ContainsKey(i)
				let c = context.Tag.ExpandedQuery.SelectList[i]
				select ((Column)c.Item).Name;
		}
		private IEnumerable<IEnumerable<IExpression<object>>> ucSave_GetSaveScript_New_Values(GSSContext context, KeyValuePair<int, RowModification> modifiedRow, Table table)
		{
			return new[]
			{
				from kvp in modifiedRow.Value.Columns.OrderBy(kvp => kvp.Key)
				select new Literal<object>(kvp.Value.Value)
			};
		}

		private void ucSave_GetSaveScript_New_NonIdentity(GSSContext context, KeyValuePair<int, RowModification> modifiedRow, Table table, object[] resultRow)
		{
			context.CodeWriter.Insert(table,
				columns: ucSave_GetSaveScript_New_Columns(context, modifiedRow, table),
				values: ucSave_GetSaveScript_New_Values(context, modifiedRow, table));
		}
		/// <summary>
		/// Writes UPDATE table SET edited columns WHERE the original row matches. The ResultRows
		/// entry is cloned before edits are written into it, because it is the same array as the
		/// fetched row in tag.Rows, which must stay unchanged until the save succeeds.
		/// </summary>
		private void ucSave_GetSaveScript_Edit(GSSContext context, KeyValuePair<int, RowModification> modifiedRow)
		{
			var table = ((ExpressionTable)context.Tag.Query.From.Item).Name;
			table = new Table(table);
			context.CodeWriter.Update(
				new AliasedItem(new ExpressionTable(table)),
				columns: ucSave_GetSaveScript_Edit_Columns(context, modifiedRow),
				where: ucSave_GetSaveScript_Edit_Where(context, modifiedRow)
			);

			context.ResultRows[modifiedRow.Key] = (object[])context.ResultRows[modifiedRow.Key].Clone();
			foreach (var columnModification in modifiedRow.Value.Columns)
			{
				context.ResultRows[modifiedRow.Key][columnModification.Key] = columnModification.Value.Value;
			}
		}
		private IEnumerable<UpdateColumn> ucSave_GetSaveScript_Edit_Columns(GSSContext context, KeyValuePair<int, RowModification> modifiedRow)
		{
			return
				from kvp in modifiedRow.Value.Columns
				select new UpdateColumn(((Column)context.Tag.ExpandedQuery.SelectList[kvp.Key].Item).Name, new Literal<object>(kvp.Value.Value))
				;
		}
		/// <summary>
		/// The unique index is used only when every one of its columns appears as a plain column in
		/// the select list. A single column gives one equality, several give an AND. Otherwise
		/// every select column is compared with its fetched value.
		/// </summary>
		private IExpression<bool> ucSave_GetSaveScript_Edit_Where(GSSContext context, KeyValuePair<int, RowModification> modifiedRow)
		{
			if (context.UniqueIndex != null
				&& context.UniqueIndex.Columns.All(ic =>
					context.Tag.ExpandedQuery.SelectList.Select(ai => ai.Item).OfType<Column>()
					.Any(c => c.Name == ic.Column.Name)
				)
			)
			{
				if (context.UniqueIndex.Columns.Count == 1)
				{
					return ucSave_GetSaveScript_Edit_Where_PK_Single(context, modifiedRow);
				}
				else
				{
					return ucSave_GetSaveScript_Edit_Where_PK_Multi(context, modifiedRow);
				}
			}
			else
			{
				return ucSave_GetSaveScript_Edit_Where_NoPK(context, modifiedRow);
			}
		}
		private IExpression<bool> ucSave_GetSaveScript_Edit_Where_PK_Single(GSSContext context, KeyValuePair<int, RowModification> modifiedRow)
		{
			return ucSave_GetSaveScript_Edit_Where_PK_OneEquality(context, modifiedRow, 0);
		}
		private IExpression<bool> ucSave_GetSaveScript_Edit_Where_PK_Multi(GSSContext context, KeyValuePair<int, RowModification> modifiedRow)
		{
			return new And { Operands = Enumerable.Range(0, context.UniqueIndex.Columns.Count).Select(i => ucSave_GetSaveScript_Edit_Where_PK_OneEquality(context, modifiedRow, i)).Cast<IExpression<bool>>().ToList() };
		}
		/// <summary>
		/// Finds the key's select position by name, ignoring case. The value comes from tag.Rows,
		/// the fetched original, so an edit to the key column still matches the stored row.
		/// </summary>
		private IExpression<bool> ucSave_GetSaveScript_Edit_Where_PK_OneEquality(GSSContext context, KeyValuePair<int, RowModification> modifiedRow, int indexedColumnIndex)
		{
			var i = context.Tag.ExpandedQuery.SelectList.IndexWhere(c => c.Item is Column col && string.Equals(col.Name, context.UniqueIndex.Columns[indexedColumnIndex].Column.Name, StringComparison.InvariantCultureIgnoreCase));
			return new Equals(new Column(context.UniqueIndex.Columns[indexedColumnIndex].Column), new Literal<object>(context.Tag.Rows[modifiedRow.Key][i]), true);
		}

		/// <summary>
		/// A fetched null becomes IS NULL, because "= NULL" matches no row in SQL. Example: fetched
		/// (5, null) for columns a, b gives a = 5 AND b IS NULL.
		/// </summary>
		private IExpression<bool> ucSave_GetSaveScript_Edit_Where_NoPK(GSSContext context, KeyValuePair<int, RowModification> modifiedRow)
		{
			return
				new And
				{
					Operands =
					Enumerable.Range(0, context.Tag.ExpandedQuery.SelectList.Count)
					.Select(i =>
						context.Tag.Rows[modifiedRow.Key][i] == null ? (IExpression<bool>)new IsNull(new Column { Name = ((Column)context.Tag.ExpandedQuery.SelectList[i].Item).Name })
						: new Equals(new Column { Name = ((Column)context.Tag.ExpandedQuery.SelectList[i].Item).Name }, new Literal<object>(context.Tag.Rows[modifiedRow.Key][i]), true)
					)
					.Cast<IExpression<bool>>()
					.ToList()
				};
		}

		/// <summary>
		/// Deletes from the expanded FROM table, matched by the same WHERE as updates, and nulls
		/// the row's slot in ResultRows for the later removal.
		/// </summary>
		private void ucSave_GetSaveScript_Delete(GSSContext context, KeyValuePair<int, RowModification> modifiedRow)
		{
			context.CodeWriter.Delete(
				it: new AliasedItem((ExpressionTable)context.Tag.ExpandedQuery.From.Item),
				where: ucSave_GetSaveScript_Delete_Where(context, modifiedRow)
			);

			context.ResultRows[modifiedRow.Key] = null;
		}
		private IExpression<bool> ucSave_GetSaveScript_Delete_Where(GSSContext context, KeyValuePair<int, RowModification> modifiedRow)
		{
			return ucSave_GetSaveScript_Edit_Where(context, modifiedRow);
		}
		#endregion

		#region ConnectWorker
		/// <summary>
		/// One static worker serves every tab: Connect registers a tab and Close unregisters it.
		/// </summary>
		private static readonly ConnectWorker _connectWorker = new ConnectWorker();
		private class ConnectWorker : RefCounterWorkerBase<QueryUC>
		{
			private readonly HashSet<QueryUC> _controls = new HashSet<QueryUC>(new DelegateEqualityComparer<QueryUC>((x, y) => x == y, x => 0));
			/// <summary>
			/// Each cycle visits every registered tab whose connection is missing, closed or broken
			/// and that has a connection string. A fresh connection is made for the tab's current
			/// database with a 1 s timeout, since the tabs are served one after another. Success
			/// hands the editor, string and database to the editor's autocomplete; failure nulls
			/// the connection so the next cycle, 250 ms later, tries again.
			/// </summary>
			protected override bool Action()
			{
				ForEach(queryUC =>
				{
					if (queryUC._connection == null || queryUC._connection.State == 0 || queryUC._connection.State == ConnectionState.Broken)
					{
						if (queryUC._connectionString != null)
						{
							var connectionString = new ConnectionString(queryUC._connectionString);
							if (queryUC._state.Database != null) connectionString.Database = queryUC._state.Database.Name;
							connectionString.Timeout = TimeSpan.FromSeconds(1);
							queryUC._connection = queryUC.DatabaseEditor.CreateConnection(connectionString);
							queryUC.BeginInvoke(new Action(queryUC.UpdateConnectionDisplay));

							try
							{
								ConnectionOpenHelper.OpenConnectionAction(connectionString, queryUC._connection);
								queryUC.rtbQuery.DatabaseEditor = queryUC.DatabaseEditor;
								queryUC.rtbQuery.ConnectionString = queryUC._connectionString;
								queryUC.rtbQuery.Database = queryUC._state.Database;
							}
							catch
							{
								// Not a problem, it will retry later
								queryUC._connection = null;
							}

							queryUC.BeginInvoke(new Action(queryUC.UpdateConnectionDisplay));
						}
					}
				});
				return false;
			}
			protected override TimeSpan IdleCycleDelay { get { return new TimeSpan(0, 0, 0, 0, 250); } }
			protected override TimeSpan ErrorCycleDelay { get { return new TimeSpan(0, 0, 0, 0, 250); } }

			/// <summary>
			/// On stop, connections still open are closed and every tab's connection is cleared.
			/// </summary>
			protected override void OnStopping(EventArgs e)
			{
				base.OnStopping(e);
				ForEach(queryUC =>
				{
					if (queryUC._connection != null && (queryUC._connection.State != ConnectionState.Broken && queryUC._connection.State != ConnectionState.Closed))
					{
						queryUC._connection.Close();
					}
					queryUC._connection = null;
				});
			}
		}
		#endregion

		#region ExecuteWorker
		/// <summary>
		/// A state machine, one step per cycle. Execute runs the next statement and goes to
		/// NextSet. NextSet makes a result tab and goes to Read, or to Finish when there is none.
		/// Read moves to the next set when rows run out. Finish returns to Execute for the next
		/// statement, and no statement left stops the worker.
		/// </summary>
		private class ExecuteWorker : WorkerBase
		{
			public enum ExecuteStates
			{
				Execute,
				Read,
				NextSet,
				Finish
			}

			/// <summary>
			/// Turns PRINT 'literal'; into a RAISERROR at severity 10 WITH NOWAIT, which the server
			/// sends at once instead of holding with the results. PRINT 'it''s'; becomes RAISERROR
			/// ('it''s', 10, 1) WITH NOWAIT;. PRINT of a variable or expression does not match.
			/// </summary>
			private static readonly Regex _rgxPrintToRaiseNoWait = new Regex(@"PRINT\s+('(?:[^']|'')*(?<!')'(?!'))\s*;");

			private readonly QueryUC _queryUC;
			private readonly string _queryText;
			private readonly IDbConnection _connection;
			private readonly InfoMessageWorker _infoMessageWorker;
			private readonly ThreadSafeVariable<ExecuteStates> _executeState = new ThreadSafeVariable<ExecuteStates>();
			public ExecuteStates ExecuteState => _executeState.Public;
			private string _statement;
			private IDataReader _reader;
			private IDbCommand _command;
			private object _connectionId;
			private int _iResult = 0;
			private ResultsDGVTag _tag;
			private DateTime _lastUIUpdate;
			private bool _cancelled;
			private readonly IQueryParser _queryParser;
			/// <summary>
			/// position is where the next statement starts in the query text. parsePosition is
			/// where ParseQuery resumes on the next result set. After a parse fails or yields null,
			/// parseStopped leaves later result sets without a Query, so they stay read-only.
			/// </summary>
			int position = 0;
			int parsePosition = 0;
			bool parseStopped = false;

			public ExecuteWorker(QueryUC queryUC, string queryText, IDbConnection connection)
			{
				_queryUC = queryUC;
				_queryText = queryText;
				_connection = connection;
				_queryParser = _queryUC.DatabaseEditor.GetQueryParser();

				_infoMessageWorker = new InfoMessageWorker(_queryUC, _connection);
			}

			/// <summary>
			/// int.MaxValue removes the limit; any other n raises it, e.g. 1000 + 500 = 1500.
			/// </summary>
			public void Load(int n)
			{
				_tag.MaxRows = (n == int.MaxValue) ? int.MaxValue : _tag.MaxRows + n;
				Resume();
			}
			public void NextResult()
			{
				TryNextResult();
				Resume();
			}
			protected override TimeSpan ErrorCycleDelay { get { return TimeSpan.Zero; } }
			public void Cancel()
			{
				if (_command != null)
				{
					_cancelled = false;
					try
					{
						_command.Cancel();
					}
					catch { }

					if (_state.Internal == WorkerState.Running)
					{
						var start = DateTime.UtcNow;
						while (!_cancelled && DateTime.UtcNow < start + TimeSpan.FromSeconds(1))
						{
							Thread.Sleep(TimeSpan.FromMilliseconds(10));
						}
						if (!_cancelled)
						{
							// Send it a kill command
							try
							{
								using (var cn = _queryUC.DatabaseEditor.CreateConnection(_queryUC._connectionString))
								{
									cn.Open();
									using (var cmd = cn.CreateCommand())
									{
										cmd.CommandText = "KILL " + _connectionId;
										cmd.ExecuteNonQuery();
									}
								}
							}
							catch { }
						}
					}
				}
				if (_state.Internal != WorkerState.Finished) Stop();
			}

			protected override bool Action()
			{
				// The step is picked by name from the current state, e.g. Read calls Action_Read.
				FlowHelper.CallEnumMethod<ExecuteWorker, ExecuteStates, Action>(this, "Action_", _executeState.Internal, action => action(), null);
				return true;
			}
			private void Action_Execute()
			{
				// Takes the next statement and advances position past it. A blank result means the
				// text is used up, so the worker stops.
				_statement = _queryParser.GetStatement(_queryText, ref position);

				if (string.IsNullOrWhiteSpace(_statement))
				{
					Stop();
					return;
				}

				_statement = _rgxPrintToRaiseNoWait.Replace(_statement, m => $"RAISERROR ({m.Groups[1].Value}, 10, 1) WITH NOWAIT;");

				// The session id is read before each statement so that Cancel can end this session
				// if a plain cancel does not take.
				using (var command = _connection.CreateCommand())
				{
					command.CommandText = "SELECT @@SPID";
					command.CommandType = CommandType.Text;

					try
					{
						_connectionId = command.ExecuteScalar();
					}
					catch (InvalidOperationException)
					{ }
					catch (Exception ex)
					{
						_infoMessageWorker.HandleException(ex);
					}
				}

				// StatementCompleted adds "(n row(s) affected)" lines to the messages. A timeout
				// of int.MaxValue seconds keeps long statements from timing out.
				using (_command = _connection.CreateCommand())
				{
					var sqlCommand = _command as SqlCommand;
					if (sqlCommand != null)
					{
						sqlCommand.StatementCompleted += _infoMessageWorker.HandleStatementCompleted;
					}

					_command.CommandText = _statement;
					_command.CommandTimeout = int.MaxValue;

					try
					{
						AutoResetEvent aev = new AutoResetEvent(false);
						// The reader is obtained asynchronously. The callback stores it, or
						// records the error (marking an expected cancellation), and the worker
						// thread polls every 10 ms until the callback signals.
						var aync = sqlCommand.BeginExecuteReader(ar_ =>
						{
							try
							{
								_reader = sqlCommand.EndExecuteReader(ar_);
							}
							catch (Exception ex)
							{
								if (ex is SqlException sex && sex.Errors.Cast<SqlError>().Any(x => x.Message == "Operation cancelled by user."))
								{
									// Expected
									_cancelled = true;
								}

								_infoMessageWorker.HandleException(ex);
							}

							aev.Set();
						}, null);

						while (!aev.WaitOne(TimeSpan.FromMilliseconds(10)))
						{
						}
						aev.Dispose();

						// NextSet follows even after an error; with no reader it goes straight to
						// Finish.
						_executeState.Internal = ExecuteStates.NextSet;
					}
					catch (InvalidOperationException)
					{ }
					catch (Exception ex)
					{
						_infoMessageWorker.HandleException(ex);
					}
				}
			}

			private void Action_NextSet()
			{
				DataTable schemaTable;
				// A null schema table means the current result has no columns, e.g. after an
				// UPDATE, so there is nothing to show and the statement finishes.
				if (_reader == null)
				{
					_executeState.Internal = ExecuteStates.Finish;
					return;
				}
				schemaTable = _reader.GetSchemaTable();
				if (schemaTable == null)
				{
					_executeState.Internal = ExecuteStates.Finish;
				}
				else
				{
					Query query = null;
					if (!parseStopped)
					{
						try
						{
							query = _queryParser.ParseQuery(_statement, ref parsePosition);
							if (query == null) parseStopped = true;
						}
						catch
						{
							parseStopped = true;
						}
					}

					_tag = new ResultsDGVTag()
					{
						SchemaTable = schemaTable,
						QueryText = _statement,
						Query = query,
						Index = _iResult++,
					};
					// The lambda captures this local so its tab is built for this tag even after
					// _tag is replaced.
					var tag = _tag;

					_queryUC.BeginInvoke(new Action(() =>
					{
						_queryUC.ProcessCommand_Execute_Reader_CreateTab(tag);
					}));

					_executeState.Internal = ExecuteStates.Read;
				}
			}

			/// <summary>
			/// Reads one batch per cycle: 10 rows while fewer than 1000 are fetched, 100 below
			/// 10000, then 1000; at 1500 fetched rows each batch is 100. A short batch means the
			/// reader ran out, so the grid is updated and the reader moves on. A full batch pauses
			/// at the row limit and shows the Load buttons, otherwise it updates the grid at a
			/// throttled rate.
			/// </summary>
			private void Action_Read()
			{
				List<object[]> rows = _tag.Rows;
				int i = 0;
				int interval = rows.Count < 1000 ? 10 : (rows.Count < 10000 ? 100 : 1000);
				while (_reader.Read())
				{
					var currentRow = new object[_reader.FieldCount];
					for (int j = 0; j < _reader.FieldCount; j++)
					{
						// A value too large for System.Decimal throws. SqlDecimal then shifts its
						// scale by 29 minus precision, truncating: precision 38, scale 10 drops to
						// scale 1 so the value fits. With a reader other than SqlDataReader the
						// cell stays null.
						switch (_reader.GetDataTypeName(j))
						{
						case "decimal":
							try
							{
								currentRow[j] = DBNull.Value.Equals(_reader[j]) ? null : _reader[j];
							}
							catch
							{
								if (_reader is SqlDataReader sdr)
								{
									var dec = sdr.GetSqlDecimal(j);
									dec = SqlDecimal.AdjustScale(dec, 29 - dec.Precision, false);
									currentRow[j] = dec.Value;
								}
							}
							break;
						default:
							currentRow[j] = DBNull.Value.Equals(_reader[j]) ? null : _reader[j];
							break;
						}
					}
					rows.Add(currentRow);
					i++;
					if (i >= interval) break;
				}

				if (i < interval)
				{
					Action_Read_UpdateUI(rows, true);
					TryNextResult();
				}
				else
				{
					if (rows.Count >= _tag.MaxRows)
					{
						Pause();
						Action_Read_UpdateUI(rows, true);
						_queryUC.BeginInvoke(new Action(() =>
						{
							_queryUC.btnLoadToEnd.Visible = true;
							_queryUC.btnNextResult.Visible = true;
						}));
					}
					else
					{
						Action_Read_UpdateUI(rows, false);
					}
				}
			}

			private void Action_Read_UpdateUI(List<object[]> rows, bool force)
			{
				// Updates at most every 100 ms unless forced. Setting the timestamp far ahead
				// blocks further queued updates until the UI lambda runs and stamps the real time,
				// so BeginInvokes do not pile up.
				if (force || (DateTime.Now - _lastUIUpdate >= TimeSpan.FromMilliseconds(100)))
				{
					_lastUIUpdate = new DateTime(3000, 1, 1);
					var tag = _tag;
					// One extra row is kept for the grid's new-row line.
					int n = rows.Count + 1;
					_queryUC.BeginInvoke(new Action(() =>
					{
						var rowCount = tag.DGV.RowCount;
						tag.DGV.RowCount = n;
						// Numbers the headers of rows added since the last update. With old
						// RowCount 11 and n 21, rows 10 through 19 get "11" to "20".
						for (int i = rowCount - 1; i < n - 1; i++)
						{
							tag.DGV.Rows[i].HeaderCell.Value = (i + 1).ToString();
						}
						_lastUIUpdate = DateTime.Now;
					}));
				}
			}

			private void Action_Finish()
			{
				// The success line appears only when no server error was recorded.
				if (!_infoMessageWorker.IsErrored)
					_queryUC.BeginInvoke(new Action(() =>
					{
						_queryUC.rtbMessages.AppendText("Query executed successfully\r\n");
					}));

				if (_reader != null)
				{
					_reader.Dispose();
					_reader = null;
				}

				// Back to Execute so the next cycle takes the following statement.
				_executeState.Internal = ExecuteStates.Execute;
			}

			private void TryNextResult()
			{
				try
				{
					// A cancelled command can raise, while moving to the next result, a
					// SqlException with exactly two errors. It is swallowed without changing
					// state; every other SqlException goes up to OnError.
					if (_reader.NextResult()) _executeState.Internal = ExecuteStates.NextSet; else _executeState.Internal = ExecuteStates.Finish;
				}
				catch (SqlException sex)
				{
					if (sex.Errors.Count == 2)
					{
						if (sex.Errors[0].Message == "A severe error occurred on the current command.  The results, if any, should be discarded." && sex.Errors[1].Message == "Operation cancelled by user.")
						{
							// We expect this "error"
							return;
						}
					}

					throw;
				}
			}
			protected override void OnStarting(EventArgs e)
			{
				base.OnStarting(e);
				_infoMessageWorker.Start();
			}
			/// <summary>
			/// The message worker's final flush runs on stop. The reader and command are disposed
			/// only when a reader exists.
			/// </summary>
			protected override void OnStopping(EventArgs e)
			{
				base.OnStopping(e);
				_infoMessageWorker.Stop();
				if (_reader != null)
				{
					_reader.Dispose();
					_command.Dispose();
				}
			}
			/// <summary>
			/// The error is reported in the messages, and the execution stops.
			/// </summary>
			protected override void OnError(Exception ex)
			{
				_infoMessageWorker.HandleException(ex);

				Stop();
			}
		}
		#endregion

		#region InfoMessageWorker
		/// <summary>
		/// Server messages can arrive on any thread, so they collect in a locked buffer, and each
		/// 250 ms cycle moves the buffer to the messages pane. FireInfoMessageEventOnUserErrors
		/// makes lower-severity errors arrive as InfoMessage events instead of exceptions.
		/// </summary>
		private class InfoMessageWorker : WorkerBase
		{
			private readonly QueryUC _queryUC;
			private readonly IDbConnection _connection;
			private readonly StringBuilder _sbInfoMessage = new StringBuilder();

			public InfoMessageWorker(QueryUC queryUC, IDbConnection connection)
			{
				_queryUC = queryUC;
				_connection = connection;

				if (_connection is SqlConnection sc)
				{
					sc.StatisticsEnabled = true;
					sc.InfoMessage += sqlConnection_InfoMessage;
					sc.FireInfoMessageEventOnUserErrors = true;
				}
			}

			private enum EState
			{
				Execute,
				Read,
				NextSet,
				Finish
			}

			public bool IsErrored { get; private set; }

			#region External
			/// <summary>
			/// A SqlException is split into its individual errors; any other exception is written
			/// out whole.
			/// </summary>
			public void HandleException(Exception ex)
			{
				if (ex is SqlException se)
					OutputErrors(se.Errors);
				else
				{
					lock (_sbInfoMessage) { _sbInfoMessage.AppendLine(ex.ToString()); }
				}
			}
			#endregion

			#region WorkerBase
			protected override TimeSpan IdleCycleDelay { get { return TimeSpan.FromMilliseconds(250); } }
			protected override void OnStarting(EventArgs e)
			{
				base.OnStarting(e);
			}
			protected override void OnStopping(EventArgs e)
			{
				base.OnStopping(e);
				if (_connection is SqlConnection sc)
				{
					sc.InfoMessage -= sqlConnection_InfoMessage;
				}
				SendToUI();
			}
			protected override bool Action()
			{
				return SendToUI();
			}

			/// <summary>
			/// Takes and clears the buffer under the lock and appends it on the UI thread; returns
			/// whether anything was sent.
			/// </summary>
			private bool SendToUI()
			{
				string infoMessage = null;
				FlowHelper.LockableIf(
					() => _sbInfoMessage.Length > 0,
					_sbInfoMessage,
					() =>
					{
						infoMessage = _sbInfoMessage.ToString();
						_sbInfoMessage.Clear();
					},
					null,
					() =>
					{
						_queryUC.BeginInvoke(new Action(() =>
						{
							_queryUC.rtbMessages.AppendText(infoMessage);
						}));
					},
					null);
				return infoMessage != null;
			}

			/// <summary>
			/// The lock is entered only when there is at least one error. A non-zero class marks an
			/// error: it gets a heading with number, line and procedure, sets IsErrored and
			/// switches to tab index 1; class-0 entries add only their message.
			/// </summary>
			private void OutputErrors(SqlErrorCollection errors)
			{
				bool lockEntered = false;
				var isError = false;
				foreach (SqlError x_ in errors)
				{
					if (!lockEntered) { Monitor.Enter(_sbInfoMessage); lockEntered = true; }
					if (x_.Class != 0)
					{
						isError = true;
						_sbInfoMessage.AppendFormatEx("Error: #{Number} on line {LineNumber} in '{Procedure}':\r\n", x_);
					}

					_sbInfoMessage.AppendLine(x_.Message);

					if (x_.Class != 0)
					{
						_sbInfoMessage.AppendLine();
					}
				}
				if (lockEntered) Monitor.Exit(_sbInfoMessage);

				if (isError)
				{
					IsErrored = true;
					_queryUC.BeginInvoke(new Action(() => { _queryUC.tabs.SelectedIndex = 1; }));
				}
			}
			#endregion

			private void sqlConnection_InfoMessage(object s, SqlInfoMessageEventArgs e)
			{
				// Notices that the database changed are not shown.
				if (e.Message.StartsWith("Changed database context"))
					return;

				if (!e.Errors.Cast<SqlError>().Any(x => e.Message.Contains(x.Message))) // the message of the errors below (Mono's repeats it)
				{
					lock (_sbInfoMessage)
					{
						_sbInfoMessage.AppendLine(e.Message);
					}
				}

				OutputErrors(e.Errors);
			}

			internal void HandleStatementCompleted(object sender, StatementCompletedEventArgs e)
			{
				lock (_sbInfoMessage) { _sbInfoMessage.AppendLine(string.Format("({0} row(s) affected)", e.RecordCount)); }
			}
		}
		#endregion

		#region others
		/// <summary>
		/// Server combo item. It shows the server-and-instance text followed by "(OS)" or the user
		/// name in parentheses. Equality and hash go by the connection string, which lets Connect
		/// select a freshly built item.
		/// </summary>
		private struct S_
		{
			public Connection C;
			public override string ToString()
			{
				var s = ConnectionStringHelper.ToServerAndInstanceString(C.String);
				if (C.String.AuthType == DatabaseAuthType.OS)
					s += " (OS)";
				else
					s += " (" + C.String.Username + ")";
				return s;
			}
			public override bool Equals(object obj)
			{
				if (obj is S_) return C.String.Equals(((S_)obj).C.String);
				return base.Equals(obj);
			}
			public override int GetHashCode()
			{
				return C.String.GetHashCode();
			}
		}
		/// <summary>
		/// Database combo item; equality goes through Database.Equals so a new D_ made in Connect
		/// matches the listed one.
		/// </summary>
		private struct D_
		{
			public Database DI;
			public override string ToString()
			{
				return DI.Name;
			}

			public override bool Equals(object obj)
			{
				if (obj is D_)
				{
					var d_ = (D_)obj;
					return DI.Equals(d_.DI);
				}
				else
				{
					return base.Equals(obj);
				}
			}
			public override int GetHashCode()
			{
				return DI.GetHashCode();
			}
		}

		/// <summary>
		/// A pending change to one grid row: its kind and its edited values, keyed by grid column
		/// index.
		/// </summary>
		private class RowModification
		{
			public enum Types
			{
				New,
				Edit,
				Delete
			}

			public Types Type;
			public readonly Dictionary<int, ColumnModification> Columns = new Dictionary<int, ColumnModification>();
		}

		private class ColumnModification
		{
			public object Value;
		}

		/// <summary>
		/// Per result grid. Rows holds the fetched values, ModifiedRows pending changes keyed by
		/// grid row index, and MaxRows the row count at which reading pauses, raised by Load.
		/// </summary>
		private class ResultsDGVTag
		{
			public DataTable SchemaTable;
			public DataGridView DGV;
			public int Index;
			public Query Query;
			public Query ExpandedQuery;
			public string QueryText;
			public readonly List<object[]> Rows = new List<object[]>();
			public readonly Dictionary<int, RowModification> ModifiedRows = new Dictionary<int, RowModification>();
			public int MaxRows = 1000;
		}

		/// <summary> The tab's state; what is compared to see whether the state changed (and is to be saved) is its properties. </summary>
		private class State : ControlStateBase
		{
			public Database Database { get; set; }
			public ProgObjectBase OriginalProgObject;
			public string Messages { get; set; }
			public IDatabaseEditor DatabaseEditor;
			public ConnectionString ConnectionString { get; set; }
			public string FilePath;

			public QueryUCState Query
			{
				get;
				set;
			}
		}
		#endregion
		#region GSSContext
		/// <summary>
		/// Working data for one script build, shared by the generators and the INSERT/UPDATE/DELETE
		/// writers.
		/// </summary>
		private class GSSContext
		{
			public DataGridView DGV;
			public ResultsDGVTag Tag;
			public ExpressionTable MainTable;
			public Index UniqueIndex;
			public ICodeWriter CodeWriter;
			/// <summary>
			/// The expected grid rows after the save, adjusted as statements are written.
			/// </summary>
			public readonly List<object[]> ResultRows = new List<object[]>();
			/// <summary>
			/// Callbacks, in statement order, that read the result sets of the saved script, such
			/// as new identity values.
			/// </summary>
			public readonly List<Action<IDataReader>> ReaderProcessors = new List<Action<IDataReader>>();
		}
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Both cbDatabase TextUpdate and TextChanged go to one handler, and both Generate items
		/// share one DropDownOpening handler. The execution-time timer is enabled from the start at
		/// the default interval.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(QueryUC));
			this.rtbQuery = new SqlTextBox();
			this.ts = new System.Windows.Forms.ToolStrip();
			this.cbServer = new System.Windows.Forms.ToolStripComboBox();
			this.cbDatabase = new System.Windows.Forms.ToolStripComboBox();
			this.lblStatus = new System.Windows.Forms.ToolStripLabel();
			this.tbExecutionTime = new System.Windows.Forms.ToolStripTextBox();
			this.btnCancel = new System.Windows.Forms.ToolStripButton();
			this.btnLoadToEnd = new System.Windows.Forms.ToolStripButton();
			this.btnNextResult = new System.Windows.Forms.ToolStripButton();
			this.sc = new System.Windows.Forms.SplitContainer();
			this.tabs = new System.Windows.Forms.TabControl();
			this.tpResults = new System.Windows.Forms.TabPage();
			this.tcResults = new System.Windows.Forms.TabControl();
			this.tpMessages = new System.Windows.Forms.TabPage();
			this.rtbMessages = new TextArea();
			this.ilTabs = new System.Windows.Forms.ImageList(this.components);
			this.cmDgv = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.miGenerateInserts = new System.Windows.Forms.ToolStripMenuItem();
			this.generateUPDATEsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.tmrExecutionTime = new System.Windows.Forms.Timer(this.components);
			this.ts.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.sc)).BeginInit();
			this.sc.Panel1.SuspendLayout();
			this.sc.Panel2.SuspendLayout();
			this.sc.SuspendLayout();
			this.tabs.SuspendLayout();
			this.tpResults.SuspendLayout();
			this.tpMessages.SuspendLayout();
			this.cmDgv.SuspendLayout();
			this.SuspendLayout();
			// 
			// rtbQuery
			// 
			this.rtbQuery.AcceptsTab = true;
			this.rtbQuery.AutoCompleteCommitChars = new char[] {
				'\t', '.', ',', '+', '-', '*', '/', '{', '}', '[', ']', '(', ')', ';', ':', '%', '&', '=', '<', '>'};
			this.rtbQuery.Database = null;
			this.rtbQuery.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rtbQuery.Font = new System.Drawing.Font("Courier New", 10F);
			this.rtbQuery.HideSelection = false;
			this.rtbQuery.LineNumbersBackColor = System.Drawing.Color.White;
			this.rtbQuery.LineNumbersFont = new System.Drawing.Font("Courier New", 10F);
			this.rtbQuery.LineNumbersForeColor = System.Drawing.Color.Blue;
			this.rtbQuery.Location = new System.Drawing.Point(0, 0);
			this.rtbQuery.Name = "rtbQuery";
			this.rtbQuery.Size = new System.Drawing.Size(600, 352);
			this.rtbQuery.TabIndex = 0;
			this.rtbQuery.Text = "";
			this.rtbQuery.WordWrap = false;
			this.rtbQuery.TextChanged += new System.EventHandler(this.rtbQuery_TextChanged);
			// 
			// ts
			// 
			this.ts.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.cbServer,
				this.cbDatabase,
				this.lblStatus,
				this.tbExecutionTime,
				this.btnCancel,
				this.btnLoadToEnd,
				this.btnNextResult});
			this.ts.Location = new System.Drawing.Point(0, 0);
			this.ts.Name = "ts";
			this.ts.Size = new System.Drawing.Size(600, 25);
			this.ts.TabIndex = 1;
			this.ts.Text = "toolStrip1";
			// 
			// cbServer
			// 
			this.cbServer.Name = "cbServer";
			this.cbServer.Size = new System.Drawing.Size(121, 25);
			this.cbServer.SelectedIndexChanged += new System.EventHandler(this.cbServer_SelectedIndexChanged);
			// 
			// cbDatabase
			// 
			this.cbDatabase.Name = "cbDatabase";
			this.cbDatabase.Size = new System.Drawing.Size(121, 25);
			this.cbDatabase.SelectedIndexChanged += new System.EventHandler(this.cbDatabase_SelectedIndexChanged);
			this.cbDatabase.TextUpdate += new System.EventHandler(this.cbDatabase_TextUpdate);
			this.cbDatabase.TextChanged += new System.EventHandler(this.cbDatabase_TextUpdate);
			// 
			// lblStatus
			// 
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(0, 22);
			// 
			// tbExecutionTime
			// 
			this.tbExecutionTime.Name = "tbExecutionTime";
			this.tbExecutionTime.ReadOnly = true;
			this.tbExecutionTime.Size = new System.Drawing.Size(50, 25);
			// 
			// btnCancel
			// 
			this.btnCancel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btnCancel.Image = ((System.Drawing.Image)(resources.GetObject("btnCancel.Image")));
			this.btnCancel.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(47, 22);
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Visible = false;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnLoadToEnd
			// 
			this.btnLoadToEnd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btnLoadToEnd.Image = ((System.Drawing.Image)(resources.GetObject("btnLoadToEnd.Image")));
			this.btnLoadToEnd.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnLoadToEnd.Name = "btnLoadToEnd";
			this.btnLoadToEnd.Size = new System.Drawing.Size(74, 22);
			this.btnLoadToEnd.Text = "Load to end";
			this.btnLoadToEnd.Visible = false;
			this.btnLoadToEnd.Click += new System.EventHandler(this.btnLoadToEnd_Click);
			// 
			// btnNextResult
			// 
			this.btnNextResult.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.btnNextResult.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnNextResult.Name = "btnNextResult";
			this.btnNextResult.Size = new System.Drawing.Size(67, 22);
			this.btnNextResult.Text = "Next result";
			this.btnNextResult.Visible = false;
			this.btnNextResult.Click += new System.EventHandler(this.btnNextResult_Click);
			// 
			// sc
			// 
			this.sc.Dock = System.Windows.Forms.DockStyle.Fill;
			this.sc.Location = new System.Drawing.Point(0, 25);
			this.sc.Name = "sc";
			this.sc.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// sc.Panel1
			// 
			this.sc.Panel1.Controls.Add(this.rtbQuery);
			// 
			// sc.Panel2
			// 
			this.sc.Panel2.Controls.Add(this.tabs);
			this.sc.Panel2Collapsed = true;
			this.sc.Size = new System.Drawing.Size(600, 352);
			this.sc.SplitterDistance = 176;
			this.sc.TabIndex = 2;
			// 
			// tabs
			// 
			this.tabs.Controls.Add(this.tpResults);
			this.tabs.Controls.Add(this.tpMessages);
			this.tabs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabs.ImageList = this.ilTabs;
			this.tabs.Location = new System.Drawing.Point(0, 0);
			this.tabs.Name = "tabs";
			this.tabs.SelectedIndex = 0;
			this.tabs.Size = new System.Drawing.Size(150, 46);
			this.tabs.TabIndex = 0;
			// 
			// tpResults
			// 
			this.tpResults.Controls.Add(this.tcResults);
			this.tpResults.ImageIndex = 0;
			this.tpResults.Location = new System.Drawing.Point(4, 23);
			this.tpResults.Name = "tpResults";
			this.tpResults.Padding = new System.Windows.Forms.Padding(3);
			this.tpResults.Size = new System.Drawing.Size(142, 19);
			this.tpResults.TabIndex = 0;
			this.tpResults.Text = "Results";
			this.tpResults.UseVisualStyleBackColor = true;
			// 
			// tcResults
			// 
			this.tcResults.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tcResults.Location = new System.Drawing.Point(3, 3);
			this.tcResults.Name = "tcResults";
			this.tcResults.SelectedIndex = 0;
			this.tcResults.Size = new System.Drawing.Size(136, 13);
			this.tcResults.TabIndex = 0;
			// 
			// tpMessages
			// 
			this.tpMessages.Controls.Add(this.rtbMessages);
			this.tpMessages.ImageKey = "TabQueryMessages.bmp";
			this.tpMessages.Location = new System.Drawing.Point(4, 23);
			this.tpMessages.Name = "tpMessages";
			this.tpMessages.Padding = new System.Windows.Forms.Padding(3);
			this.tpMessages.Size = new System.Drawing.Size(142, 19);
			this.tpMessages.TabIndex = 1;
			this.tpMessages.Text = "Messages";
			this.tpMessages.UseVisualStyleBackColor = true;
			// 
			// rtbMessages
			// 
			this.rtbMessages.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rtbMessages.Name = "rtbMessages";
			// 
			// ilTabs
			// 
			this.ilTabs.Images.AddStrip((System.Drawing.Image)resources.GetObject("ilTabs.Images"));
			this.ilTabs.TransparentColor = System.Drawing.Color.Transparent;
			this.ilTabs.Images.SetKeyName(0, "TabQueryResults.bmp");
			this.ilTabs.Images.SetKeyName(1, "TabQueryMessages.bmp");
			// 
			// cmDgv
			// 
			this.cmDgv.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.miGenerateInserts,
				this.generateUPDATEsToolStripMenuItem});
			this.cmDgv.Name = "cmDgv";
			this.cmDgv.Size = new System.Drawing.Size(174, 48);
			// 
			// miGenerateInserts
			// 
			this.miGenerateInserts.Name = "miGenerateInserts";
			this.miGenerateInserts.Size = new System.Drawing.Size(173, 22);
			this.miGenerateInserts.Text = "Generate INSERTs";
			this.miGenerateInserts.DropDownOpening += new System.EventHandler(this.miAnyGenerate_DropDownOpened);
			// 
			// generateUPDATEsToolStripMenuItem
			// 
			this.generateUPDATEsToolStripMenuItem.Name = "generateUPDATEsToolStripMenuItem";
			this.generateUPDATEsToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
			this.generateUPDATEsToolStripMenuItem.Text = "Generate UPDATEs";
			this.generateUPDATEsToolStripMenuItem.DropDownOpening += new System.EventHandler(this.miAnyGenerate_DropDownOpened);
			// 
			// tmrExecutionTime
			// 
			this.tmrExecutionTime.Enabled = true;
			this.tmrExecutionTime.Tick += new System.EventHandler(this.tmrExecutionTime_Tick);
			// 
			// QueryUC
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.sc);
			this.Controls.Add(this.ts);
			this.Name = "QueryUC";
			this.Size = new System.Drawing.Size(600, 377);
			this.ts.ResumeLayout(false);
			this.ts.PerformLayout();
			this.sc.Panel1.ResumeLayout(false);
			this.sc.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.sc)).EndInit();
			this.sc.ResumeLayout(false);
			this.tabs.ResumeLayout(false);
			this.tpResults.ResumeLayout(false);
			this.tpMessages.ResumeLayout(false);
			this.cmDgv.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
