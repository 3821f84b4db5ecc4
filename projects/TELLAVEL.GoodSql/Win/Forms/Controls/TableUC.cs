/*
 * Edits one table's definition: a grid shows one row per column (name, type, length, nullability,
 * default), filled and written back through virtual-mode callbacks that map row indexes onto
 * bsColumns, and a side panel binds the table's schema, name and identity. BindSchemas and
 * BindTypes must run before SelectedObject is set, because the setter's null case reads _schemas
 * and the row styling looks up _types; BindTables feeds the foreign-key table list. Reading
 * SelectedObject drops unnamed column rows and writes the identity back before returning the
 * table. Edits raise TableModified, and the index and constraint buttons open collection forms
 * whose property editors list this table's columns, or a referenced table's columns obtained
 * through TableDetailsNeeded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TELLAVEL.Databases.Objects;
using TELLAVEL.GoodSql.Data.Helpers;
using TELLAVEL.GoodSql.Data.Interfaces;
using TELLAVEL.GoodSql.Win.Forms.Forms;
using MisaZo.Enums;
using MisaZo.Events;
using MisaZo.Helpers;
using MisaZo.Types;
using MisaZo.Win.Forms.Controls;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Forms;
using MisaZo.Win.Forms.Helpers;
using MisaZo.Win.Forms.Types;

namespace TELLAVEL.GoodSql.Win.Forms.Controls
{
	public partial class TableUC : UserControl
	{
		/// <summary>
		/// Each created on first use by IndexesForm, ConstraintsForm or TableIndexColumnsForm, then
		/// reused for every later edit.
		/// </summary>
		private CollectionForm _cfIndexes;
		private CollectionForm _cfConstraints;
		private TableIndexColumnsForm _tableIndexColumnsForm;

		/// <summary>
		/// Mono's grid bound to the columns neither adds, removes nor keeps its rows in step with them (and fails on its new row):
		/// there its rows are virtual, one per column and one after them for a new column.
		/// </summary>
		private static readonly bool _unboundRows = Type.GetType("Mono.Runtime") != null;

		/// <summary>
		/// The table being edited; grid row i stands for _table.Columns[i] through bsColumns.
		/// </summary>
		private Table _table;
		/// <summary>
		/// Keyed by type name, because the Type cell's value is the name; pushed values and
		/// UpdateMaxLength look types up here, and an unknown name throws KeyNotFoundException.
		/// </summary>
		private Dictionary<string, SystemType> _types;
		private IEnumerable<Schema> _schemas;
		/// <summary>
		/// Offered as the choices for a foreign key's referenced table.
		/// </summary>
		private IEnumerable<Table> _tables;

		public TableUC()
		{
			InitializeComponent();

			// Only the five designer columns are kept, so the cell indexes the handlers use are
			// fixed: 0 Name, 1 Type, 2 Length, 3 Null, 4 Default.
			dgv.AutoGenerateColumns = false;
			if (_unboundRows)
			{
				dgv.AllowUserToAddRows = false;
				bsColumns.ListChanged += (s, e) =>
				{
					// One row per column plus the new-column row, e.g. 3 columns give 4 rows; the
					// length cells are then restyled for their types.
					dgv.RowCount = bsColumns.Count + 1;
					foreach (DataGridViewRow row in dgv.Rows)
						UpdateMaxLength(row);
					dgv.Invalidate();
				};
			}
			else
				dgv.DataSource = bsColumns;
			// the identity column is one of the columns the table has when the list drops down, those added since it was shown too
			cbIdentityColumn.DropDown += (s, e) =>
			{
				// The selection is saved and set again by reference after the refill, so a column
				// already chosen stays chosen if it is still in the list.
				var selected = cbIdentityColumn.SelectedItem;
				FillIdentityColumns();
				cbIdentityColumn.SelectedItem = selected;
			};
		}

		/// <summary> The identity combo's items: a blank one (no identity), then the table's named columns. </summary>
		private void FillIdentityColumns()
		{
			// The blank Column at index 0 has an empty name, which is what the SelectedObject
			// getter reads as no identity.
			cbIdentityColumn.Items.Clear();
			cbIdentityColumn.Items.Add(new Column());
			cbIdentityColumn.Items.AddRange(_table.Columns.Where(c => !string.IsNullOrEmpty(c.Name)).ToArray());
		}

		/// <summary>
		/// Decides whether a type shows a length and whether a column may be deleted; the grid asks
		/// it for length cells of typed columns, so it must be set before such rows are drawn.
		/// </summary>
		public IDatabaseEditor DatabaseEditor { protected get; set; }

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Table SelectedObject
		{
			get
			{
				// The returned table never keeps a column whose row has no name, unless that row
				// is selected.
				EnsureNoEmptyColumnRows();

				// Only a named column in the combo means an identity; WriteValue pushes the
				// combo's selection into the Identity's Column now, instead of waiting for the
				// binding's own update.
				if (!String.IsNullOrEmpty(((Column) cbIdentityColumn.SelectedItem)?.Name))
				{
					_table.Identity = (Identity) bsIdentity[0];
					cbIdentityColumn.DataBindings[0].WriteValue();
				}
				else
					_table.Identity = null;
				
				return _table;
			}
			set
			{
				// A null value makes a new table in the schema named dbo, or else the first
				// non-system schema; that fallback is computed eagerly, so _schemas needs a
				// non-system schema even when dbo exists.
				_table = value ?? new Table { Schema = _schemas.Where(s => s.Name == "dbo").DefaultIfEmpty(_schemas.First(s => !s.System)).First() };

				// Detached so that showing the table's schema neither writes it back nor raises
				// TableModified.
				cbSchema.TextChanged -= cbSchema_TextChanged;
				cbSchema.SelectedItem = _table.Schema;
				cbSchema.TextChanged += cbSchema_TextChanged;

				// A schema that is not among the bound items is added so it can still be shown.
				if (cbSchema.SelectedItem == null)
				{
					cbSchema.Items.Add(_table.Schema);
					cbSchema.SelectedItem = _table.Schema;
				}

				// bs holds just this one table, as the source of tbName's binding.
				bs.Clear();
				bs.Add(_table);

				// Rebinding also rebuilds Mono's virtual rows through the ListChanged handler;
				// every row is then restyled for its type.
				bsColumns.DataSource = _table.Columns;
				foreach (DataGridViewRow row in dgv.Rows)
					UpdateMaxLength(row);

				bsIdentity.Clear();
				// Detached so the refill and reselection below do not raise TableModified.
				cbIdentityColumn.SelectedIndexChanged -= cbIdentityColumn_SelectedIndexChanged;
				FillIdentityColumns();
				// Starts at the blank item; the identity reset below then selects the identity's
				// column when the table has one.
				cbIdentityColumn.SelectedIndex = 0;
				bsIdentity.SetSingleItem(_table.Identity ?? new Identity());
				bsIdentity.ResetBindings(false); // the column and numbers of the identity shown (Mono pushes nothing when the binding resumes)
				cbIdentityColumn.SelectedIndexChanged += cbIdentityColumn_SelectedIndexChanged;
				
				// On Mono the new-column row is one of the virtual rows, so the grid's own adding
				// stays off.
				dgv.AllowUserToAddRows = !_unboundRows;
			}
		}

		public event EventHandler TableModified;
		/// <summary>
		/// The foreign-key column editor reads the Columns of the Value a handler sets for the
		/// given referenced table.
		/// </summary>
		public event EventHandler<ParameterNeedValueEventArgs<Table, Table>> TableDetailsNeeded;

		public void BindTables(IEnumerable<Table> tables) { _tables = tables; }

		public void BindTypes(IEnumerable<SystemType> systemTypes)
		{
			// ToDictionary throws on two types that Distinct keeps but that share a name.
			_types = systemTypes.Distinct().ToDictionary(t => t.Name);
			bsSystemType.Clear();
			bsSystemType.AddRange(systemTypes.OrderBy(t => t.Name));
		}

		public void BindSchemas(IEnumerable<Schema> schemas)
		{
			_schemas = schemas;
			cbSchema.Items.Clear();
			cbSchema.Items.AddRange(schemas);
		}

		/// <summary>
		/// The Length cell is editable only when the row's type has a variable length; a row with
		/// no type counts as fixed. Otherwise the cell is read-only and its text is drawn white,
		/// and when selected in the selection's back colour, so it is hidden.
		/// </summary>
		private void UpdateMaxLength(DataGridViewRow row)
		{
			bool variableLength = false;
			if (row.Cells[1].Value != null)
			{
				string typeName = (string) row.Cells[1].Value;
				SystemType type = _types[typeName];
				variableLength = type.VariableLength;
			}
			row.Cells[2].Style.SelectionForeColor = variableLength ? Color.White : row.Cells[2].InheritedStyle.SelectionBackColor;
			row.Cells[2].Style.ForeColor = variableLength ? Color.Black : Color.White;
			row.Cells[2].ReadOnly = !variableLength;
		}

		/// <summary>
		/// Parses the Length text: any case of "MAX" stores -1; "18, 2" stores MaxLength 18 and
		/// Precision 2; "50" stores MaxLength 50 and leaves Precision as it is.
		/// </summary>
		private void StoreMaxLength(int rowIndex, object value = null)
		{
			if (value == null)
				value = dgv.Rows[rowIndex].Cells[2].Value;

			Column column = (Column) bsColumns[rowIndex];
			bool isMax = String.Equals((string) value, "MAX", StringComparison.InvariantCultureIgnoreCase);
			if (isMax)
			{
				column.TypeWithLength.MaxLength = -1;
			}
			else
			{
				string[] split = ((string) value).Split(new[] { ", ", ",", " " }, StringSplitOptions.RemoveEmptyEntries);
				if (split.Length > 0)
				{
					// A first part IntHelper.Parse gives no value for becomes 0; a bad second part
					// makes Int32.Parse throw FormatException.
					column.TypeWithLength.MaxLength = IntHelper.Parse(split[0]).GetValueOrDefault();
					if (split.Length > 1)
					{
						column.TypeWithLength.Precision = Int32.Parse(split[1]);
					}
				}
			}
		}

		private void UpdateAllowUserToAddRows()
		{
			if (_unboundRows) return; // there the row for a new column is always there
			// Another new-column row is offered only while every existing row has a name; Take
			// leaves out the current new row when there is one, e.g. 3 rows plus the new row check
			// only the 3.
			dgv.AllowUserToAddRows = dgv.Rows.Cast<DataGridViewRow>().Take(dgv.AllowUserToAddRows ? dgv.Rows.Count - 1 : dgv.Rows.Count).All(r => !r.IsNameEmpty());
		}

		private void EnsureNoEmptyColumnRows()
		{
			for (int i = 0; i < bsColumns.Count; i++)
			{
				// The new row and selected rows are kept even without a name; i-- makes the loop
				// check the column that moved into index i.
				if (!dgv.Rows[i].IsNewRow && !dgv.Rows[i].Selected && dgv.Rows[i].IsNameEmpty())
				{
					bsColumns.RemoveAt(i); // the row goes with its column
					i--;
				}
			}
		}

		private void dgv_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
		{
			// Rows past the columns (the new-column row) get no values.
			if (e.RowIndex >= _table.Columns.Count) return;
			Column column = (Column) bsColumns[e.RowIndex];
			switch (e.ColumnIndex)
			{
				case 0: // the bound columns too where the rows are not bound
					e.Value = column.Name;
					break;
				case 3:
					e.Value = column.Nullable;
					break;
				case 1:
					e.Value = column.TypeWithLength.Type?.Name; // the name as the value: Mono's combo cell shows and gives back the value, not the name of the item it stands for
					break;
				case 2:
					// Length text only for variable-length types: "18, 2" with a precision, "MAX"
					// for -1, else the number; fixed-length types leave the cell empty.
					if (column.TypeWithLength.Type != null)
					{
						if (DatabaseEditor.IsTypeVariableLength(column.TypeWithLength.Type))
						{
							if (column.TypeWithLength.Precision != null)
								e.Value = $"{column.TypeWithLength.MaxLength}, {column.TypeWithLength.Precision}";
							else
								e.Value = $"{(column.TypeWithLength.MaxLength != -1 ? column.TypeWithLength.MaxLength.ToString() : "MAX")}";
						}
					}
					break;
				case 4:
					// The default shown is the definition of the default constraint on this
					// column, if the table has one.
					DefaultConstraint constraint = _table.Constraints.OfType<DefaultConstraint>().FirstOrDefault(df => Equals(df.Column, column));
					if (constraint != null)
					{
						e.Value = constraint.Definition;
					}
					else
					{
						e.Value = null;
					}
					break;
			}
		}

		private void dgv_CellEndEdit(object sender, DataGridViewCellEventArgs e)
		{
			if (e.ColumnIndex == 1)
			{
				DataGridViewRow row = dgv.Rows[e.RowIndex];
				// After a type change the Length cell's editability follows the new type.
				UpdateMaxLength(row);
			}
			// Queued with BeginInvoke, so it runs after this handler returns and not from inside
			// the grid's own edit event.
			this.BeginInvoke(new Action(UpdateAllowUserToAddRows));
			OnTableModified(EventArgs.Empty);
		}

		private void dgv_CellValuePushed(object sender, DataGridViewCellValueEventArgs e)
		{
			// On Mono, typing in the row after the columns first creates the column it stands for.
			if (e.RowIndex == bsColumns.Count)
				bsColumns.Add(new Column()); // the row after the columns where the rows are not bound
			Column column = (Column) bsColumns[e.RowIndex];
			switch (e.ColumnIndex)
			{
				case 0: // the bound columns too where the rows are not bound (and Mono pushes them here even where they are)
					column.Name = (string) e.Value;
					break;
				case 3:
					column.Nullable = Convert.ToBoolean(e.Value);
					break;
				case 1:
					// A fresh TypeDefinition, so a type change drops the old length and precision.
					column.TypeWithLength = new TypeDefinition { Type = _types[(string) e.Value] };
					break;
				case 2:
					StoreMaxLength(e.RowIndex, e.Value);
					break;
				case 4:
					DefaultConstraint constraint = _table.Constraints.OfType<DefaultConstraint>().FirstOrDefault(df => Equals(df.Column, column));
					// A blank default removes the column's default constraint; otherwise one is
					// updated or created.
					string value = $"{e.Value}".Trim();
					if (!String.IsNullOrWhiteSpace(value))
					{
						if (constraint != null)
						{
							constraint.Definition = value;
						}
						else
						{
							// Named when created, e.g. table Orders and column Total give
							// DF_Orders_Total; later renames leave the name as it is.
							constraint = new DefaultConstraint { Name = "DF_" + _table.Name + "_" + column.Name, Column = column, Definition = value, Table = _table };
							_table.Constraints.Add(constraint);
						}
					}
					else
					{
						if (constraint != null)
						{
							_table.Constraints.Remove(constraint);
						}
					}
					break;
			}
		}

		private void dgv_NewRowNeeded(object sender, DataGridViewRowEventArgs e)
		{
			// Refreshes the column list's currency manager, then rechecks whether another
			// new-column row may be offered.
			bsColumns.CurrencyManager.Refresh();
			UpdateAllowUserToAddRows();
		}

		private void dgv_CellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
		}

		private void dgv_RowContextMenuStripNeeded(object sender, DataGridViewRowContextMenuStripNeededEventArgs e)
		{
			e.ContextMenuStrip = cmColumns;
		}

		private void dgv_SelectionChanged(object sender, EventArgs e)
		{
		}

		private void dgv_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
		{
			// Deleting the row after the columns is cancelled and nothing else is done.
			if (e.Cancel = e.Row.Index == bsColumns.Count) return; // the row for a new column where the rows are not bound
			Column column = (Column) bsColumns[e.Row.Index];
			if (DatabaseEditor.CanRemoveColumn(_table, column))
			{
				DatabaseEditor.RemoveColumn(_table, column, false);
				// On Mono the grid's own deletion is cancelled and the column is removed from
				// bsColumns, whose ListChanged handler rebuilds the rows; where bound, the grid's
				// deletion goes ahead.
				if (e.Cancel = _unboundRows)
					bsColumns.RemoveAt(e.Row.Index); // the grid's rows follow the columns where they are not bound
			}
			else
			{
				// A column the editor will not remove keeps its row.
				e.Cancel = true;
			}
		}

		private void btnIndexes_Click(object sender, EventArgs e)
		{
			IndexesForm.Edit(_table.Indexes, typeof(Index));
			// TableModified is raised once Edit returns, with no check for changes.
			OnTableModified(EventArgs.Empty);
		}

		private void btnConstraints_Click(object sender, EventArgs e)
		{
			ConstraintsForm.Edit(_table.Constraints, typeof(ConstraintBase));
			OnTableModified(EventArgs.Empty);
		}

		protected CollectionForm IndexesForm
		{
			get
			{
				// Created once with its handlers attached, then reused for every later edit.
				if (_cfIndexes == null)
				{
					_cfIndexes = new CollectionForm();
					_cfIndexes.EditProperty += _cfIndexes_EditProperty;
					_cfIndexes.NestedEvent += _cfIndexes_NestedEvent;
				}
				return _cfIndexes;
			}
		}

		private TableIndexColumnsForm TableIndexColumnsForm
		{
			get
			{
				if (_tableIndexColumnsForm == null)
				{
					_tableIndexColumnsForm = new TableIndexColumnsForm();
				}
				return _tableIndexColumnsForm;
			}
		}

		protected CollectionForm ConstraintsForm
		{
			get
			{
				if (_cfConstraints == null)
				{
					_cfConstraints = new CollectionForm();
					_cfConstraints.EditProperty += _cfConstraints_EditProperty;
					_cfConstraints.NestedEvent += _cfConstraints_NestedEvent;
				}
				return _cfConstraints;
			}
		}

		private void _cfIndexes_EditProperty(object sender, EditPropertyEventArgs e)
		{
			switch (e.PropertyName)
			{
				// Both column lists of an index open TableIndexColumnsForm with this table's
				// columns to choose from.
				case nameof(Index.Columns):
					EditPropertyHelper.TryEditProperty_ByButton(e, () =>
					{
						TableIndexColumnsForm.Edit((IList<Index.IndexedColumn>) e.Value, _table.Columns);
					});
					break;
				case nameof(Index.IncludedColumns):
					EditPropertyHelper.TryEditProperty_ByButton(e, () =>
					{
						TableIndexColumnsForm.Edit((IList<Index.IncludedColumn>) e.Value, _table.Columns);
					});
					break;
			}
		}

		private void _cfIndexes_NestedEvent(object sender, NestedEventArgs e)
		{
			switch (e.Name)
			{
				case nameof(CollectionForm.ExcludedPropertiesNeeded):
					_cfIndexes_ExcludedPropertiesNeeded(sender, (ExcludedPropertiesEventArgs) e.Args);
					break;
			}
		}

		private void _cfIndexes_ExcludedPropertiesNeeded(object sender, ExcludedPropertiesEventArgs e)
		{
			if (e.EditProperty.Value == null) return;

			switch (e.EditProperty.Value.GetType().Name)
			{
				case nameof(Index):
					// An index's editor hides its Table, Id, GenericId and System properties.
					e.Value = new[] { nameof(Table), nameof(ObjectBase<int>.Id), nameof(ObjectBase<int>.GenericId), nameof(ObjectBase<int>.System) };
					break;
			}
		}

		private void _cfConstraints_EditProperty(object sender, EditPropertyEventArgs e)
		{
			if (e.Container == null) return;

			// The key joins the container's type name and the property, e.g.
			// "ForeignKeyConstraint.ReferencedTable" or "ColumnPair.Local" for a column pair.
			switch (e.Container.GetType().Name + "." + e.PropertyName)
			{
				case nameof(ForeignKeyConstraint) + "." + nameof(ForeignKeyConstraint.ReferencedTable):
					_cfConstraints_EditProperty_ForeignKeyConstraint_ReferencedTable(e);
					break;
				case nameof(ForeignKeyConstraint.ColumnPair) + "." + nameof(ForeignKeyConstraint.ColumnPair.Local):
					_cfConstraints_EditProperty_ColumnPair_Local(e);
					break;
				case nameof(ForeignKeyConstraint.ColumnPair) + "." + nameof(ForeignKeyConstraint.ColumnPair.Referenced):
					_cfConstraints_EditProperty_ColumnPair_Referenced(e);
					break;
			}
		}

		private void _cfConstraints_EditProperty_ForeignKeyConstraint_ReferencedTable(EditPropertyEventArgs e)
		{
			EditPropertyHelper.TryEditProperty_Control_ComboBox(e, ControlPool<ComboBoxEx>.Default, null, cb =>
			{
				cb.Items.Clear();
				cb.DisplayMember = nameof(Table.Name);
				cb.DropDownStyle = ComboBoxStyle.DropDownList;
				// The referenced table is picked from the bound tables, sorted by name.
				cb.Items.AddRange(_tables.OrderBy(t => t.Name).ToArray());
			}, null);
		}

		private void _cfConstraints_EditProperty_ColumnPair_Local(EditPropertyEventArgs e)
		{
			EditPropertyHelper.TryEditProperty_Control_ComboBox(e, ControlPool<ComboBoxEx>.Default, null, cb =>
			{
				cb.Items.Clear();
				cb.DisplayMember = nameof(Column.Name);
				cb.DropDownStyle = ComboBoxStyle.DropDownList;
				// Local columns are this table's columns, including any without a name.
				cb.Items.AddRange(_table.Columns);
			}, null);
		}

		private void _cfConstraints_EditProperty_ColumnPair_Referenced(EditPropertyEventArgs e)
		{
			EditPropertyHelper.TryEditProperty_Control_ComboBox(e, ControlPool<ComboBoxEx>.Default, null, cb =>
			{
				// The foreign key is the object edited two owner edit controls above the column
				// pair.
				ForeignKeyConstraint constraint = (ForeignKeyConstraint) e.Owner.GetOwnerEditControl().GetOwnerEditControl().CurrentObject;
				Table table;
				if (constraint.ReferencedTable != null)
				{
					ParameterNeedValueEventArgs<Table, Table> args = new ParameterNeedValueEventArgs<Table, Table>(constraint.ReferencedTable);
					OnTableDetailsNeeded(args);
					table = args.Value;
				}
				else
				{
					// With no referenced table the list is empty.
					table = new Table();
				}
				cb.Items.Clear();
				cb.DisplayMember = nameof(Column.Name);
				cb.DropDownStyle = ComboBoxStyle.DropDownList;
				cb.Items.AddRange(table.Columns);
			}, null);
		}

		private void _cfConstraints_NestedEvent(object sender, NestedEventArgs e)
		{
			switch (e.Name)
			{
				case nameof(CollectionForm.ExcludedPropertiesNeeded):
					_cfConstraints_ExcludedPropertiesNeeded(sender, (ExcludedPropertiesEventArgs) e.Args);
					break;
			}
		}

		private void _cfConstraints_ExcludedPropertiesNeeded(object sender, ExcludedPropertiesEventArgs e)
		{
			if (e.EditProperty.Value == null) return;

			switch (e.EditProperty.Value.GetType().Name)
			{
				case nameof(ForeignKeyConstraint):
					// Only a foreign key's editor hides these properties; other constraints show
					// all of theirs.
					e.Value = new[] { nameof(Table), nameof(ObjectBase<int>.Id), nameof(ObjectBase<int>.GenericId), nameof(ObjectBase<int>.System) };
					break;
			}
		}

		protected virtual void OnTableModified(EventArgs e)
		{
			TableModified?.Invoke(this, e);
		}

		private void cbSchema_TextChanged(object sender, EventArgs e)
		{
			// The typed text is matched case-insensitively to a bound schema, e.g. "DBO" picks
			// dbo; an unknown name makes a new Schema with that name.
			_table.Schema = _schemas.Where(s => String.Equals(s.Name, cbSchema.Text, StringComparison.InvariantCultureIgnoreCase)).DefaultIfEmpty(new Schema { Name = cbSchema.Text }).First();

			OnTableModified(EventArgs.Empty);
		}

		protected virtual void OnTableDetailsNeeded(ParameterNeedValueEventArgs<Table, Table> e)
		{
			TableDetailsNeeded?.Invoke(this, e);
		}

		private void miPrimaryKeySet_Click(object sender, EventArgs e)
		{
			// the row for a new column (the last one, where the rows are not bound) is no column
			var columns = dgv.SelectedRows.Cast<DataGridViewRow>().DefaultIfEmpty(dgv.CurrentRow).Where(r => r != null && r.Index < bsColumns.Count).Select(r => (Column) bsColumns[r.Index]).ToList();
			if (columns.Count == 0) return;
			// Any primary key is replaced by a clustered unique index over the chosen columns, all
			// ascending, in the order dgv.SelectedRows gives; EnsureIndexNames then names it.
			_table.Indexes.RemoveWhere(i => i.Style == IndexStyle.PrimaryKey);
			Index index = new Index { Table = _table, Type = IndexType.ClusteredUnique, Style = IndexStyle.PrimaryKey };
			index.Columns.AddRange(columns.Select(c => new Index.IndexedColumn { Column = c, Direction = Direction.Ascending }));
			_table.Indexes.Add(index);
			IndexHelper.EnsureIndexNames(_table);
		}

		private void miPrimaryKeyRemove_Click(object sender, EventArgs e)
		{
			_table.Indexes.RemoveWhere(i => i.Style == IndexStyle.PrimaryKey);
		}

		private void miInsertBefore_Click(object sender, EventArgs e)
		{
			// Inserts a blank column at the first selected row or else the current row; it is
			// dropped when SelectedObject is read unless it gets a name or its row is selected.
			bsColumns.Insert(dgv.SelectedRows.Cast<DataGridViewRow>().DefaultIfEmpty(dgv.CurrentRow).First().Index, new Column());
		}

		private void cbIdentityColumn_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Only marks the table modified; the Identity is written to the table when
			// SelectedObject is read.
			OnTableModified(EventArgs.Empty);
		}
	}
}
