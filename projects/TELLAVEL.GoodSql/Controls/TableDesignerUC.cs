/*
 * Edits a database table definition. Edit packs the connection, database and table into a State
 * and passes it to SetState. SetState picks the database editor, fills the embedded TableUC with
 * types, schemas and tables, and reloads the original table from the database. It then binds a
 * working copy. The modified flag compares that copy against the reloaded original. Saving runs a
 * save or create script, then makes the saved edit the new baseline.
 */
using System.ComponentModel;

using MisaZo;
using MisaZo.Events;
using MisaZo.Types;
using MisaZo.Win.Forms;
using MisaZo.Win.Forms.Forms;
using MisaZo.Win.Settings;

using TELLAVEL.Databases.Objects;

using TELLAVEL.GoodSql.Objects;
using TELLAVEL.GoodSql.Win.Forms;
using TELLAVEL.GoodSql.Win.Forms.Controls;

namespace TELLAVEL.GoodSql.Controls
{
	public class TableDesignerUC : DBObjectUserControlBase
	{
		#region Nested Types

		/// <summary>
		/// Everything SetState needs to rebuild the editor. GetState returns this instance itself,
		/// not a clone.
		/// </summary>
		class State : ControlStateBase
		{
			public Table OriginalTable;
			public Table Table;

			public Database Database;
			public Connection Connection;
		}

		#endregion

		#region Fields

		/// <summary>
		/// The baseline reloaded from the database, used for comparison and script generation. It
		/// is null when creating a new table.
		/// </summary>
		Table _originalTable;

		State _state = new();

		#endregion

		#region Constructors

		public TableDesignerUC()
		{
			InitializeComponent();

			btnGenerateScript.Click += btnGenerateScript_Click;
			btnSave.Click += btnSave_Click;
		}

		#endregion

		public void Edit(Connection connection, TELLAVEL.Databases.Objects.Database databaseInfo, Table table)
		{
			// Table starts as the same reference as OriginalTable. This tells SetState to build a
			// fresh working copy.
			SetState(new State()
			{
				Connection = connection,
				Database = databaseInfo,
				OriginalTable = table,
				Table = table
			});
		}

		#region Event Members

		public override bool ProcessCommand_Save()
		{
			try
			{
				DatabaseEditor.ExecuteReader(_connectionString, _state.Database, GetSaveScript());

				// Copying the edited table into the baseline clears the modified flag after a
				// successful save.
				_originalTable = new Table(ucTable.SelectedObject);

				UpdateModifiedFlag();

				MainForm.DisplayMessage("Table changes saved.");

				return true;
			}
			catch (Exception ex)
			{
				ExceptionForm.ShowDialog(ex, "Error occurred while executing the save script.");
				return false;
			}
		}

		#endregion

		#region State members

		public override ICloneable GetState() => _state;
		public override void SetState(ICloneable state)
		{
			_state = (State)state;

			_connectionString = _state.Connection.String;
			DatabaseEditor = MainForm.GetDatabaseEditor(_state.Connection.Type);

			ucTable.DatabaseEditor = DatabaseEditor;

			var types = DatabaseEditor.GetSystemTypes(_connectionString, _state.Database).Distinct();
			ucTable.BindTypes(types);

			var schemas = DatabaseEditor.GetSchemas(_connectionString, _state.Database);
			ucTable.BindSchemas(schemas);

			var tables = DatabaseEditor.GetTables(_connectionString, _state.Database);
			ucTable.BindTables(tables);

			// The baseline is fetched again from the database rather than taken from the passed
			// object.
			_originalTable = _state.OriginalTable != null ?
				DatabaseEditor.GetTable(_connectionString, _state.Database, _state.OriginalTable) :
				null;

			// This is a reference comparison. It is true after Edit, including Edit with a null
			// table. For example, with null, the new table gets schema "dbo", or else the first
			// non-system schema. A restored state with a distinct Table keeps its edits.
			if (_state.OriginalTable == _state.Table)
			{
				_state.Table = _originalTable != null ?
					new Table(_originalTable) :
					new Table() { Schema = schemas.FirstOrDefault(s => s.Name == "dbo") ?? schemas.FirstOrDefault(s => !s.System) };
			}

			ucTable.SelectedObject = _state.Table;

			UpdateModifiedFlag();
		}

		#endregion

		protected override string GetTabPageText() => _originalTable != null ? _originalTable.Name : "(new table)";
		protected override bool GetModifiedFlag()
		{
			var current = new Table(ucTable.SelectedObject);
			// Columns with Id 0 and a blank name are dropped, so they do not count as a
			// modification.
			current.Columns.RemoveWhere(c => c.Id == 0 && string.IsNullOrWhiteSpace(c.Name));

			var comparer = new MisaZo.Types.ObjectComparer<Table>();

			return !comparer.Compare(_originalTable, current);
		}
		/// <summary>
		/// Compare and create options come from settings, with defaults when unset. An existing
		/// table gets an alter-style script; a new one gets a create script.
		/// </summary>
		protected override string GetSaveScript()
		{
			if (_originalTable != null)
				return DatabaseEditor
					.GetTableSaveScript(_originalTable, ucTable.SelectedObject, SettingsProvider<Settings>.Settings.TableCompareOptions ?? new TableCompareOptions());
			else
				return DatabaseEditor.GetTableCreateScript(ucTable.SelectedObject, SettingsProvider<Settings>.Settings.TableCreateOptions ?? new TableCreateOptions());
		}

		#region Event members

		private void ucTable_TableModified(object sender, EventArgs e)
		{
			UpdateModifiedFlag();
		}
		/// <summary>
		/// Supplies full table details on demand from the table control, using the current state's
		/// connection and database.
		/// </summary>
		private void ucTable_TableDetailsNeeded(object sender, ParameterNeedValueEventArgs<Table, Table> e)
		{
			e.Value = DatabaseEditor.GetTable(_state.Connection.String, _state.Database, e.Parameter);
		}

		#endregion

		#region UI

		#region Designer

		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ucTable = new Win.Forms.Controls.TableUC();
			btnGenerateScript = new System.Windows.Forms.Button();
			btnSave = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// ucTable
			// 
			this.ucTable.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ucTable.Location = new System.Drawing.Point(0, 0);
			this.ucTable.Name = "ucTable";
			this.ucTable.Size = new System.Drawing.Size(585, 462);
			this.ucTable.TabIndex = 1;
			this.ucTable.TableModified += new System.EventHandler(this.ucTable_TableModified);
			this.ucTable.TableDetailsNeeded += new System.EventHandler<ParameterNeedValueEventArgs<Table, Table>>(this.ucTable_TableDetailsNeeded);
			// 
			// btnGenerateScript
			// 
			this.btnGenerateScript.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnGenerateScript.Image = global::TELLAVEL.GoodSql.Properties.Resources.ToolbarGenerateScript;
			this.btnGenerateScript.Location = new System.Drawing.Point(534, 2);
			this.btnGenerateScript.Name = "btnGenerateScript";
			this.btnGenerateScript.Size = new System.Drawing.Size(23, 23);
			this.btnGenerateScript.TabIndex = 2;
			this.btnGenerateScript.UseVisualStyleBackColor = true;
			// 
			// btnSave
			// 
			this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSave.Image = global::TELLAVEL.GoodSql.Properties.Resources.ToolbarSave;
			this.btnSave.Location = new System.Drawing.Point(560, 2);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(23, 23);
			this.btnSave.TabIndex = 2;
			this.btnSave.UseVisualStyleBackColor = true;
			// 
			// TableDesignerUC
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.btnGenerateScript);
			this.Controls.Add(this.ucTable);
			this.Name = "TableDesignerUC";
			this.Size = new System.Drawing.Size(585, 462);
			this.ResumeLayout(false);

		}

		#endregion



		private TELLAVEL.GoodSql.Win.Forms.Controls.TableUC ucTable;
		private System.Windows.Forms.Button btnGenerateScript;
		private System.Windows.Forms.Button btnSave;

		#endregion
	}
}
