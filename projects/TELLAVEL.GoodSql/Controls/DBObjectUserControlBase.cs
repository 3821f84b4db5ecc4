using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TELLAVEL.GoodSql.Controls
{
	/// <summary> A tab that edits a database object: its Generate script button offers the save script (query tab or clipboard), its Save button runs it. </summary>
	public class DBObjectUserControlBase : UserControlBase
	{
		protected void btnGenerateScript_Click(object sender, EventArgs e)
		{
			// The menu opens just below the sender, at its left edge.
			var control = (Control)sender;
			ScriptToCM.Show(control, new Point(0, control.Height));
		}

		protected void btnSave_Click(object sender, EventArgs e)
		{
			ProcessCommand_Save();
		}

		/// <summary> Closing with unsaved changes asks whether to save them first (Yes), drop them (No) or keep the tab (Cancel). </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			if (!e.Cancel && Modified)
			{
				switch (MessageBox.Show(this, "Save the changes of " + GetTabPageText() + "?", "Close", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
				{
					case DialogResult.Yes:
						// A failed save keeps the tab open. No falls through and closes without
						// saving.
						e.Cancel = !ProcessCommand_Save();
						break;
					case DialogResult.Cancel:
						e.Cancel = true;
						break;
				}
			}
		}
	}
}
