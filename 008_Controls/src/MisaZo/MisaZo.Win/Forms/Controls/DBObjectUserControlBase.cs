using System;
using System.Drawing;
using System.Windows.Forms;

namespace TELLAVEL.GoodSql.Controls
{
	/// <summary> A tab that edits a database object: its Generate script button offers the save script (query tab or clipboard), its Save button runs it. </summary>
	public class DBObjectUserControlBase : UserControlBase
	{
		protected void btnGenerateScript_Click(object sender, EventArgs e)
		{
			var control = (Control)sender;
			ScriptToCM.Show(control, new Point(0, control.Height));
		}

		protected void btnSave_Click(object sender, EventArgs e)
		{
			ProcessCommand_Save();
		}
	}
}
