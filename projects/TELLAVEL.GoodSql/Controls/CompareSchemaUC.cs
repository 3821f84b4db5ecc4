/*
 * Compares two database schemas. On a background thread it loads the objects from the left and
 * right sides of a comparison definition, pairs them, and sorts the pairs into four lists shown on
 * the Identical, Different, Created and Deleted tabs. The file saving manager reads and writes
 * definitions as XML. When a definition first arrives, the edit dialog opens, and if the user
 * accepts it a comparison starts. Selecting a pair shows both create scripts side by side, and
 * GetSaveScript hands the created, different and deleted pairs to the scripter. `_state` holds the
 * shared state, and a non-null `_compareThread` marks a running comparison, which decides which
 * toolbar buttons are available.
 */
using System;
using System.Collections.Generic;
using MisaZo.Win.Forms.Types;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TELLAVEL.GoodSql.Forms;
using TELLAVEL.GoodSql.Business.Interfaces;
using TELLAVEL.Databases.Objects;
using TELLAVEL.GoodSql.Business.Types;
using System.Drawing;
using System.IO;
using MisaZo.Objects;
using MisaZo.Types;
using MisaZo.Xml;
using MisaZo.Helpers;
using MisaZo.Win.Settings;
using TELLAVEL.GoodSql.Data.Interfaces;
using MisaZo.Win.Forms.Controls;

namespace TELLAVEL.GoodSql.Controls
{
	public partial class CompareSchemaUC : CompareSchemaUCDesignable
	{
		/// <summary>
		/// Created on first use by the CompareSchemaForm property and reused for every later edit.
		/// </summary>
		private CompareSchemaForm _compareForm = null;

		/// <summary>
		/// Holds the database editor, file path and edited definition; GetState returns this same
		/// instance and SetState copies into it.
		/// </summary>
		private State _state = new State();
		/// <summary>
		/// Non-null while a comparison runs. UpdateButtons disables Edit, Re-compare and Generate
		/// script and shows Cancel while it is set, and DoCompare resets it to null in its finally
		/// block.
		/// </summary>
		private Thread _compareThread = null;
		/// <summary>
		/// Every pair from the latest comparison; cleared at the start of each DoCompare run.
		/// </summary>
		private readonly List<ComparedObject> _allComparedObjects = new List<ComparedObject>();
		private ICompareScripter _compareScripter = null;
		/// <summary>
		/// While true, a finished comparison switches to the Different tab. It turns false after
		/// that switch or as soon as the user changes tabs.
		/// </summary>
		private bool _firstCompare = true;

		public CompareSchemaUC()
		{
			InitializeComponent();
		}

		#region State, filesaving

		public override IDatabaseEditor DatabaseEditor
		{
			get
			{
				return _state.DatabaseEditor;
			}
			protected set
			{
				_state.DatabaseEditor = value;
			}
		}

		public override ConnectionString ContextConnectionString
		{
			get 
			{
				// The context comes only from the right side, and only when that side is a
				// DatabaseSide. The returned copy has its database cleared.
				var cs = (_state.Edited.Compare.Right as Objects.Compare.DatabaseSide)?.ConnectionString;
				if (cs != null)
				{
					return new ConnectionString(cs) { Database = null };
				}
				return null;
			}
		}

		public override Database ContextDatabase
		{
			get
			{
				var cs = (_state.Edited.Compare.Right as Objects.Compare.DatabaseSide)?.ConnectionString;
				if (cs != null)
				{
					return new Database() { Name = cs.Database };
				}
				return null;
			}
		}

		public void New()
		{
			// _fileSavingManager_ObjectChanged adopts a state only while Edited is null, so
			// clearing it here lets the new definition be taken up.
			_state.Edited = null;
			_state.DatabaseEditor = MainForm.GetDatabaseEditor(@"SqlServer");
			_fileSavingManager.New(new CompareSchemaUCState());
		}
		public void Edit(string filePath)
		{
			_state.Edited = null;
			DatabaseEditor = MainForm.GetDatabaseEditor(@"SqlServer");
			_fileSavingManager.Open(filePath);
		}

		public override ICloneable GetState()
		{
			// Copies the manager's current path and definition into _state so the returned object
			// reflects what is open now.
			_state.FilePath = _fileSavingManager.FilePath;
			_state.Edited = _fileSavingManager.Edited;
			return _state;
		}

		public override void SetState(ICloneable state)
		{
			var s = (State)state;
			_state.Edited = s.Edited;
			_state.DatabaseEditor = s.DatabaseEditor;
			// The scripter must be rebuilt for the restored editor. Edited is already set, so
			// ObjectChanged will not replace it or reopen the edit dialog.
			_compareScripter = new CompareScripter(_state.DatabaseEditor);
			if (s.FilePath == null)
			{
				_fileSavingManager.New(new CompareSchemaUCState());
			}
			else
			{
				_fileSavingManager.Open(s.FilePath);
			}
		}

		#endregion State, filesaving

		#region Dialogs

		private CompareSchemaForm CompareSchemaForm
		{
			get
			{
				if (_compareForm == null)
				{
					_compareForm = new CompareSchemaForm();
				}
				return _compareForm;
			}
		}

		#endregion Dialogs

		#region File operations

		protected override FileDialogFilter FileFilter
		{
			get
			{
				return new FileDialogFilter(@"Schema comparisons", new string[] { @"*.gsqlsc" });
			}
		}
		protected override string FilePath
		{
			get
			{
				return _fileSavingManager.FilePath;
			}
			set
			{
				// The path changes only through the file saving manager.
				throw new NotSupportedException();
			}
		}
		protected override string GetTabPageText()
		{
			if (_fileSavingManager.FilePath == null)
				return "(new schema comparison)";
			return Path.GetFileNameWithoutExtension(_fileSavingManager.FilePath);
		}

		#endregion File operations

		#region UI operations

		private void UpdatePreview()
		{
			// Each tab's first control is its object list. When nothing is selected, both text
			// boxes keep their previous text.
			var uc = tc.SelectedTab.Controls[0] as CompareSchemaObjectsUC;
			if (uc.SelectedObject != null)
			{
				stbLeft.Text = uc.SelectedObject.LeftCreateScript;
				stbRight.Text = uc.SelectedObject.RightCreateScript;
			}
		}
		private void UpdateButtons()
		{
			btnGenerateScript.Enabled = _compareThread == null;
			btnReCompare.Enabled = _compareThread == null;
			btnEdit.Enabled = _compareThread == null;
			btnCancel.Visible = _compareThread != null;
		}

		private void tc_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Changing tabs counts as the user's own choice, so later comparisons no longer jump
			// to the Different tab.
			_firstCompare = false;
			UpdatePreview();
		}
		private void ucIdentical_SelectedObjectChanged(object sender, EventArgs e)
		{
			UpdatePreview();
		}
		private void ucDifferent_SelectedObjectChanged(object sender, EventArgs e)
		{
			UpdatePreview();
		}
		private void ucCreated_SelectedObjectChanged(object sender, EventArgs e)
		{
			UpdatePreview();
		}
		private void ucDeleted_SelectedObjectChanged(object sender, EventArgs e)
		{
			UpdatePreview();
		}
		private void btnEdit_Click(object sender, EventArgs e)
		{
			// Only marks the control modified when the dialog returns true. No comparison runs
			// until Re-compare is pressed.
			if (CompareSchemaForm.Edit(_state.Edited.Compare))
			{
				UpdateModifiedFlag();
			}
		}
		private void btnReCompare_Click(object sender, EventArgs e)
		{
			Compare();
		}
		private void btnGenerateScript_Click(object sender, EventArgs e)
		{
			// Opens the script menu just below the button, at its bottom-left corner within the
			// toolbar.
			ScriptToCM.Show(btnGenerateScript.GetCurrentParent(), new Point(btnGenerateScript.Bounds.Left, btnGenerateScript.Bounds.Bottom));
		}
		private void btnCancel_Click(object sender, EventArgs e)
		{
			_compareThread.Abort();
		}

		#endregion UI operations

		#region Compare thread

		private void Compare()
		{
			// The field is assigned before UpdateButtons so the toolbar is already disabled when
			// the thread starts.
			_compareThread = new Thread(DoCompare);
			UpdateButtons();
			_compareThread.Start();
		}
		private void DoCompare()
		{
			// Runs on the background thread, so every control update below goes through
			// BeginInvoke.
			try
			{
				CompareLoader loader = new CompareLoader();
				List<ObjectBase> leftObjects = new List<ObjectBase>(loader.GetObjects(DatabaseEditor, _state.Edited.Compare, _state.Edited.Compare.Left));
				List<ObjectBase> rightObjects = new List<ObjectBase>(loader.GetObjects(DatabaseEditor, _state.Edited.Compare, _state.Edited.Compare.Right));

				_allComparedObjects.Clear();
				List<ComparedObject> createdObjects = new List<ComparedObject>();
				List<ComparedObject> deletedObjects = new List<ComparedObject>();
				List<ComparedObject> identicalObjects = new List<ComparedObject>();
				List<ComparedObject> modifiedObjects = new List<ComparedObject>();
				var comparer = new ObjectComparer<SecureObjectBase>();
				foreach (var leftObject in leftObjects)
				{
					// Pairing relies on the equality IndexOf uses. A matched right object is
					// removed so it cannot pair twice, and whatever remains becomes the deleted
					// set. Example: left {A,B}, right {B,C} gives A created, B identical or
					// different, C deleted.
					int index = rightObjects.IndexOf(leftObject);
					var rightObject = index != -1 ? rightObjects[index] : null;
					var comparedObject = new ComparedObject()
					{
						Left = leftObject,
						Right = rightObject,
						LeftCreateScript = DoCompare_GetCreateScript(leftObject),
						RightCreateScript = rightObject != null ? DoCompare_GetCreateScript(rightObject) : "",
						SaveScript = DoCompare_GetSaveScript(leftObject, rightObject),
					};
					_allComparedObjects.Add(comparedObject);
					if (rightObject != null)
					{
						rightObjects.RemoveAt(index);
						// An empty save script means nothing needs changing, so the pair counts as
						// identical.
						if (string.IsNullOrEmpty(comparedObject.SaveScript))
						{
							identicalObjects.Add(comparedObject);
						}
						else
						{
							modifiedObjects.Add(comparedObject);
						}
					}
					else
					{
						createdObjects.Add(comparedObject);
					}
				}
				foreach (var rightObject in rightObjects)
				{
					var comparedObject = new ComparedObject()
					{
						Left = null,
						Right = rightObject,
						LeftCreateScript = "",
						RightCreateScript = DoCompare_GetCreateScript(rightObject),
						SaveScript = DoCompare_GetSaveScript(null, rightObject),
					};
					_allComparedObjects.Add(comparedObject);
					deletedObjects.Add(comparedObject);
				}

				// The lists are built locally and bound in one UI-thread call, so the tabs never
				// show partly filled lists.
				BeginInvoke(new Action(() =>
				{
					ucIdentical.Bind(identicalObjects);
					ucDifferent.Bind(modifiedObjects);
					ucCreated.Bind(createdObjects);
					ucDeleted.Bind(deletedObjects);

					if (_firstCompare)
					{
						tc.SelectedTab = tpDifferent;
						_firstCompare = false;
					}
				}));
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				// Errors are shown on the UI thread; the finally block still runs afterwards.
				BeginInvoke(new Action(() =>
				{
					ExceptionForm.ShowDialog(ex, @"Error occurred while comparing databases.");
				}));
			}
			finally
			{
				// Re-enables the toolbar after success, error or cancel alike.
				_compareThread = null;
				BeginInvoke(new Action(() =>
				{
					UpdateButtons();
				}));
			}
		}

		/// <summary>
		/// Tables are scripted by the editor with the definition's create options, programmable
		/// objects return their stored text, and schemas are scripted by the editor. Any other type
		/// throws.
		/// </summary>
		private string DoCompare_GetCreateScript(ObjectBase obj)
		{
			if (obj is Table table)
			{
				return DatabaseEditor.GetTableCreateScript(table, _state.Edited.Compare.TableCreateOptions);
			}
			if (obj is ProgObjectBase pob)
			{
				return pob.Text;
			}
			if (obj is Schema schema)
			{
				return DatabaseEditor.GetSchemaCreateScript(schema);
			}
			throw new NotImplementedException();
		}
		/// <summary>
		/// Left is the side to reach: a left-only object gets its create script, a right-only
		/// object gets a drop script, and objects on both sides get an alter script.
		/// </summary>
		private string DoCompare_GetSaveScript(ObjectBase left, ObjectBase right)
		{
			if (left == null)
			{
				// appears in right, not in left - delete
				if (right is Table table1)
				{
					return DatabaseEditor.GetTableDropScript(table1);
				}
				if (right is ProgObjectBase pob1)
				{
					return DatabaseEditor.GetProgObjectDropScript(pob1);
				}
				if (right is Schema schema1)
				{
					return DatabaseEditor.GetSchemaDropScript(schema1);
				}
				throw new NotImplementedException();
			}
			else
			{
				if (right == null)
				{
					// appears in left, dont exist
					return DoCompare_GetCreateScript(left);
				}
				else
				{
					// exist both => (left!=null && right!=null) - alter
					if (right is Table table2)
					{
						// The right object goes first and the left second, the same order as for
						// programmable objects.
						return DatabaseEditor.GetTableSaveScript(table2, (Table)left, _state.Edited.Compare.TableCompareOptions);
					}
					if (right is ProgObjectBase pob2)
					{
						var lpob = (ProgObjectBase)left;
						return DatabaseEditor.GetProgObjectSaveScript(pob2, lpob);
					}
					if (right is Schema schema2)
					{
						var ls = (Schema)left;
						// Schemas found on both sides always yield an empty script, so they always
						// land in Identical.
						return "";
					}
					throw new NotImplementedException();
				}
			}
		}

		protected override string GetSaveScript()
		{
			// Identical pairs are left out. The scripter receives every candidate plus the checked
			// subset.
			var all =
				ucCreated.AllObjects
				.Concat(ucDifferent.AllObjects)
				.Concat(ucDeleted.AllObjects).ToArray();
			var checkedObjects =
				ucCreated.CheckedObjects
				.Concat(ucDifferent.CheckedObjects)
				.Concat(ucDeleted.CheckedObjects).ToArray();
			return _compareScripter.Script(all, checkedObjects);
		}

		#endregion Compare thread

		private void ucDifferent_CompareNeeded(object sender, EventArgs e)
		{
			// Reads the selected tab's list rather than the sender.
			var uc = tc.SelectedTab.Controls[0] as CompareSchemaObjectsUC;
			if (uc.SelectedObject != null)
			{
				if (string.IsNullOrEmpty(SettingsProvider<Settings>.Settings.TextCompareFilePath))
				{
					MessageBox.Show(@"Comparer not configured.");
				}
				else
				{
					// Both create scripts go to temporary files. Each configured argument template
					// is then filled with the file paths and the two side names as titles, and the
					// external tool is started asynchronously with launch errors discarded.
					string file1 = System.IO.Path.GetTempFileName();
					string file2 = System.IO.Path.GetTempFileName();
					File.WriteAllText(file1, uc.SelectedObject.LeftCreateScript);
					File.WriteAllText(file2, uc.SelectedObject.RightCreateScript);
					var formatArguments = new Dictionary<string, object>
				{
					{ "leftFilePath", file1 },
					{ "rightFilePath", file2 },
					{ "leftTitle", _state.Edited.Compare.Left.ToString() },
					{ "rightTitle", _state.Edited.Compare.Right.ToString() },
				};
					var textCompareArguments = SettingsProvider<Settings>.Settings.TextCompareArguments.Select(a => a.Format(formatArguments)).ToArray();
					Async.Call(() => { try { ShellHelper.Run(SettingsProvider<Settings>.Settings.TextCompareFilePath, textCompareArguments); } catch { } });
				}
			}
		}

		private void ucCreated_CompareNeeded(object sender, EventArgs e)
		{

		}

		private void ucDeleted_CompareNeeded(object sender, EventArgs e)
		{

		}

		private void ucIdentical_CompareNeeded(object sender, EventArgs e)
		{

		}
		protected override void _fileSavingManager_ObjectChanged(CompareSchemaUCState obj)
		{
			// Only a state arriving while Edited is null is adopted. If the user cancels the
			// dialog the control closes; otherwise it is marked modified and a comparison starts.
			if (_state.Edited == null)
			{
				_state.Edited = obj;
				_compareScripter = new CompareScripter(_state.DatabaseEditor);
				if (!CompareSchemaForm.Edit(_state.Edited.Compare))
				{
					Close();
				}
				else
				{
					UpdateModifiedFlag();
					Compare();
				}
			}
		}
		protected override CompareSchemaUCState _fileSavingManager_ReadFile(string filePath)
		{
			var d = new XmlDeserializer();
			// The file holds only the comparison definition, which is wrapped in a new state
			// object.
			var cb = (Objects.Compare)d.Deserialize(filePath, typeof(Objects.Compare));
			return new CompareSchemaUCState() {Compare = cb};
		}
		protected override bool _fileSavingManager_WriteFile(string filePath, CompareSchemaUCState obj)
		{
			var d = new XmlSerializer();
			d.Serialize(filePath, obj.Compare, typeof(Objects.Compare));
			// Always reports success; any error from the serializer propagates to the caller.
			return true;
		}

		/// <summary>
		/// Snapshot exchanged through GetState and SetState.
		/// </summary>
		class State : ControlStateBase
		{
			public IDatabaseEditor DatabaseEditor;
			public string FilePath;
			public CompareSchemaUCState Edited { get; set; }
		}
	}
}
