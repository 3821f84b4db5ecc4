using System;
using System.Linq;
using System.Windows.Forms;

namespace MisaZo.Win.Forms.Controls
{
	/// <summary>
	/// On Mono this grid raises the row events from mouse clicks and the Delete key itself. On .NET
	/// every override falls straight through to the base grid.
	/// </summary>
	public class DataGridViewEx : DataGridView
	{
		/// <summary> Mono's DataGridView raises neither RowHeaderMouseClick, RowContextMenuStripNeeded nor UserDeletingRow: there the click and the Delete key raise them, as .NET does. </summary>
		private static readonly bool _raiseRowEvents = Type.GetType("Mono.Runtime") != null;

		public DataGridViewEx()
		{
			this.DoubleBuffered = true;
		}

		/// <summary> The right button leaves the selection as it is, as in .NET (Mono's grid would select and edit the cell under it). </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (!_raiseRowEvents || e.Button != MouseButtons.Right) base.OnMouseDown(e);
			if (_raiseRowEvents && !ContainsFocus) Focus(); // Mono's grid, ending an edit, hands the focus back to the control that had it before
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			var hit = HitTest(e.X, e.Y);
			// Only clicks on a real row's cell or row header count. Column headers and the
			// new-column area give RowIndex below zero.
			if (!_raiseRowEvents || hit.RowIndex < 0 || (hit.Type != DataGridViewHitTestType.Cell && hit.Type != DataGridViewHitTestType.RowHeader)) return;
			if (e.Button == MouseButtons.Right)
			{
				var args = new DataGridViewRowContextMenuStripNeededEventArgs(hit.RowIndex);
				OnRowContextMenuStripNeeded(args);
				args.ContextMenuStrip?.Show(this, e.Location);
			}
			else if (hit.Type == DataGridViewHitTestType.RowHeader)
			{
				// Column index -1 marks the row header, matching what .NET passes.
				OnRowHeaderMouseClick(new DataGridViewCellMouseEventArgs(-1, hit.RowIndex, e.X, e.Y, e));
			}
		}

		protected override bool ProcessDataGridViewKey(KeyEventArgs e)
		{
			if (!_raiseRowEvents || e.KeyCode != Keys.Delete || IsCurrentCellInEditMode || !AllowUserToDeleteRows || SelectedRows.Count == 0) return base.ProcessDataGridViewKey(e);
			// The selection is copied first because Rows.Remove changes SelectedRows while the
			// loop runs. The new-row placeholder is never deleted.
			foreach (var row in SelectedRows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).ToList())
			{
				var deleting = new DataGridViewRowCancelEventArgs(row);
				OnUserDeletingRow(deleting);
				InvalidateRow(row.Index); // what the handler marked on the row (Mono repaints it no other way)
				if (deleting.Cancel) continue;
				Rows.Remove(row);
				OnUserDeletedRow(new DataGridViewRowEventArgs(row));
			}
			// Delete is consumed even when every handler cancelled, so the base grid never deletes
			// rows itself.
			return true;
		}
	}
}
