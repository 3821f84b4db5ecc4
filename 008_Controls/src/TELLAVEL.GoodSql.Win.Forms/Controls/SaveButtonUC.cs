using System;
using System.Drawing;
using System.Windows.Forms;

namespace TELLAVEL.GoodSql.Win.Forms.Controls
{
	/// <summary> The "Generate script" and "Save" buttons of an editing tab. </summary>
	public class SaveButtonUC : UserControl
	{
		public SaveButtonUC()
		{
			var btnGenerateScript = new Button { Text = "Generate script", Name = "btnGenerateScript", Location = new Point(0, 0), Size = new Size(100, 23) };
			var btnSave = new Button { Text = "Save", Name = "btnSave", Location = new Point(102, 0), Size = new Size(60, 23) };
			btnGenerateScript.Click += (s, e) => GenerateScript?.Invoke(this, e);
			btnSave.Click += (s, e) => Save?.Invoke(this, e);
			Controls.Add(btnGenerateScript);
			Controls.Add(btnSave);
			Size = new Size(162, 23);
		}

		public event EventHandler GenerateScript;

		public event EventHandler Save;
	}
}
