using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MisaZo.Enums;
using MisaZo.Win.Forms.Forms;
using TELLAVEL.Databases.Objects;

namespace TELLAVEL.GoodSql.Win.Forms.Forms
{
	/// <summary> Chooses the columns of an index (with their direction) or its included columns, among the table's columns: the chosen ones first, in their order. </summary>
	public class TableIndexColumnsForm : DialogFormBase
	{
		private readonly DataGridView _dgv;
		private readonly DataGridViewCheckBoxColumn _colChosen = new DataGridViewCheckBoxColumn { HeaderText = "Use", Width = 40 };
		private readonly DataGridViewTextBoxColumn _colName = new DataGridViewTextBoxColumn { HeaderText = "Column", ReadOnly = true, AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill };
		private readonly DataGridViewCheckBoxColumn _colDescending = new DataGridViewCheckBoxColumn { HeaderText = "Descending", Width = 70 };

		public TableIndexColumnsForm()
		{
			Text = "Index columns";
			ClientSize = new System.Drawing.Size(320, 300);
			_dgv = new DataGridView
			{
				Location = new System.Drawing.Point(12, 12),
				Size = new System.Drawing.Size(ClientSize.Width - 24, ClientSize.Height - 59),
				Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
				AllowUserToAddRows = false,
				AllowUserToDeleteRows = false,
				RowHeadersVisible = false,
			};
			_dgv.Columns.AddRange(_colChosen, _colName, _colDescending);
			Controls.Add(_dgv);
		}

		public bool Edit(IList<Index.IndexedColumn> indexedColumns, IEnumerable<Column> tableColumns)
			=> Edit(indexedColumns, tableColumns, true, c => c.Direction == Direction.Descending,
				(column, descending) => new Index.IndexedColumn(column, descending ? Direction.Descending : Direction.Ascending));

		public bool Edit(IList<Index.IncludedColumn> includedColumns, IEnumerable<Column> tableColumns)
			=> Edit(includedColumns, tableColumns, false, c => false, (column, descending) => new Index.IncludedColumn { Column = column });

		/// <summary>
		/// Rows list the chosen columns first, in their order, then the rest in table order. On
		/// Cancel the list is left as it was. On OK the list is rebuilt from the checked rows, in
		/// grid order.
		/// </summary>
		private bool Edit<T>(IList<T> columns, IEnumerable<Column> tableColumns, bool directions, Func<T, bool> isDescending, Func<Column, bool, T> create) where T : Index.ColumnBase
		{
			_colDescending.Visible = directions;
			_dgv.Rows.Clear();
			var chosen = columns.Select(c => c.Column.Name).ToList();
			// OrderBy is stable, so unchosen columns (key int.MaxValue) keep the table's order.
			// Example: chosen [B, A] and table [A, B, C] give rows B, A, C.
			foreach (var column in tableColumns.OrderBy(c => chosen.IndexOf(c.Name) is var i && i >= 0 ? i : int.MaxValue))
			{
				var current = columns.FirstOrDefault(c => c.Column.Name == column.Name);
				// The row's Tag keeps the table's Column, so the new entries are built from it. A
				// chosen column missing from tableColumns gets no row and is gone after OK.
				_dgv.Rows[_dgv.Rows.Add(current != null, column.Name, current != null && isDescending(current))].Tag = column;
			}
			if (ShowDialog() != DialogResult.OK)
				return false;
			// Commits a check box still in edit, so the last click counts.
			_dgv.EndEdit();
			columns.Clear();
			foreach (DataGridViewRow row in _dgv.Rows)
				if (row.Cells[0].Value is true)
					columns.Add(create((Column)row.Tag, row.Cells[2].Value is true));
			return true;
		}
	}
}
