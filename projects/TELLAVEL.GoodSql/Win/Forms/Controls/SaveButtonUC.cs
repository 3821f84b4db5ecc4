using System;
using System.Drawing;
using System.Windows.Forms;

namespace TELLAVEL.GoodSql.Win.Forms.Controls
{
	/// <summary>
	/// The save button of an editing tab, small enough for the size its designers give it (49 × 23, a grid's corner):
	/// "Save", and beside it an arrow whose menu offers "Generate script".
	/// </summary>
	public class SaveButtonUC : UserControl
	{
		private readonly ContextMenuStrip cmMore = new ContextMenuStrip();

		public SaveButtonUC()
		{
			var btnSave = new Button { Text = "Save", Name = "btnSave", Dock = DockStyle.Fill, Padding = Padding.Empty };
			var btnMore = new Button { Text = "▾", Name = "btnMore", Dock = DockStyle.Right, Width = 12, Padding = Padding.Empty };
			cmMore.Items.Add(new ToolStripMenuItem("Generate script", null, (s, e) => GenerateScript?.Invoke(this, e)) { Name = "miGenerateScript" });
			btnSave.Click += (s, e) => Save?.Invoke(this, e);
			// The menu opens under the arrow, aligned with its left edge.
			btnMore.Click += (s, e) => cmMore.Show(btnMore, new Point(0, btnMore.Height));
			// The filling button is added first because docking lays out the controls added last
			// first. The arrow takes its 12 pixels at the right, and Save fills what is left.
			Controls.Add(btnSave);
			Controls.Add(btnMore);
			Size = new Size(49, 23);
		}

		public event EventHandler GenerateScript;

		public event EventHandler Save;
	}
}
