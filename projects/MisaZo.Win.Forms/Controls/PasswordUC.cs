/*
 * Wraps a text box that masks its characters with the system password character, exposing its text
 * as Value and raising ValueChanged on every change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MisaZo.Win.Forms.Controls
{
	/// <summary> A password typed into a masked text box. </summary>
	public class PasswordUC : UserControl
	{
		private readonly TextBox _txt;

		public PasswordUC()
		{
			Size = new Size(120, 20);
			_txt = new TextBox { Dock = DockStyle.Fill, UseSystemPasswordChar = true };
			Controls.Add(_txt);
			_txt.TextChanged += (s, e) => ValueChanged?.Invoke(this, EventArgs.Empty);
		}

		public event EventHandler ValueChanged;

		public string Value
		{
			get => _txt.Text;
			// Null is stored as an empty string.
			set => _txt.Text = value ?? "";
		}
	}
}
