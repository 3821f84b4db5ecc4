using System.Windows.Forms;

namespace MisaZo.Win.Forms.Forms
{
	/// <summary> A dialog with OK and Cancel buttons at its bottom right, which close it with their result (Enter and Escape press them). </summary>
	public class DialogFormBase : FormBase
	{
		protected Button btnOk;
		protected Button btnCancel;

		public DialogFormBase()
		{
			btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Size = new System.Drawing.Size(75, 23), Name = "btnOk" };
			btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Size = new System.Drawing.Size(75, 23), Name = "btnCancel" };
			// Cancel sits 12 px from the right edge (87 - 75), and OK sits 6 px left of it (168 -
			// 87 - 75). Both sit 12 px above the bottom (35 - 23). Anchoring keeps them there when
			// a subclass resizes the form.
			btnOk.Location = new System.Drawing.Point(ClientSize.Width - 168, ClientSize.Height - 35);
			btnCancel.Location = new System.Drawing.Point(ClientSize.Width - 87, ClientSize.Height - 35);
			Controls.Add(btnOk);
			Controls.Add(btnCancel);
			AcceptButton = btnOk;
			CancelButton = btnCancel;
			StartPosition = FormStartPosition.CenterParent;
		}
	}
}
