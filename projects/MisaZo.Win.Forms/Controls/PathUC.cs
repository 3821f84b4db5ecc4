/*
 * Edits a path as text next to a browse button. Mode picks a folder dialog or an open-file dialog,
 * each started from the current text. A path chosen with OK replaces the text, which raises
 * ValueChanged through the text box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MisaZo.Win.Forms.Controls
{
	public enum PathBrowsingMode
	{
		File,
		Folder,
	}

	/// <summary> A path in a text box, with a button that browses for a file or a folder. </summary>
	public class PathUC : UserControl
	{
		private readonly TextBox _txtPath;
		private readonly Button _btnBrowse;

		public PathUC()
		{
			Size = new Size(300, 21);
			_btnBrowse = new Button { Text = "...", Size = new Size(30, 21), Dock = DockStyle.Right };
			_txtPath = new TextBox { Dock = DockStyle.Fill };
			Controls.Add(_txtPath);
			Controls.Add(_btnBrowse);
			_txtPath.TextChanged += (s, e) => ValueChanged?.Invoke(this, EventArgs.Empty);
			_btnBrowse.Click += (s, e) => Browse();
		}

		public event EventHandler ValueChanged;

		public PathBrowsingMode Mode { get; set; }

		public string Value
		{
			get => _txtPath.Text;
			// Null is stored as an empty string.
			set => _txtPath.Text = value ?? "";
		}

		private void Browse()
		{
			if (Mode == PathBrowsingMode.Folder)
			{
				using (var dialog = new FolderBrowserDialog { SelectedPath = Value })
					if (dialog.ShowDialog(this) == DialogResult.OK)
						Value = dialog.SelectedPath;
			}
			else
			{
				// CheckFileExists is off, so a file that does not exist yet can be chosen.
				using (var dialog = new OpenFileDialog { FileName = Value, CheckFileExists = false })
					if (dialog.ShowDialog(this) == DialogResult.OK)
						Value = dialog.FileName;
			}
		}
	}
}
