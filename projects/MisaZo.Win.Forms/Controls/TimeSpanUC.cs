/*
 * Edits a TimeSpan as text parsed with the invariant culture. The text turns red while it fails to
 * parse, and _value keeps the last valid value.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace MisaZo.Win.Forms.Controls
{
	/// <summary> A time span typed as [d.]hh:mm[:ss]; the text shows red while it does not parse. </summary>
	public class TimeSpanUC : UserControl
	{
		private readonly TextBox _txt;
		private TimeSpan _value;

		public TimeSpanUC()
		{
			Size = new Size(120, 21);
			_txt = new TextBox { Dock = DockStyle.Fill, Text = TimeSpan.Zero.ToString() };
			Controls.Add(_txt);
			_txt.TextChanged += (s, e) =>
			{
				var valid = TimeSpan.TryParse(_txt.Text, CultureInfo.InvariantCulture, out var value);
				_txt.ForeColor = valid ? SystemColors.WindowText : Color.Red;
				// Fires only for a parsed value that differs; for example, typing 1:30 over
				// 01:30:00 raises nothing.
				if (valid && value != _value)
				{
					_value = value;
					ValueChanged?.Invoke(this, EventArgs.Empty);
				}
			};
		}

		public event EventHandler ValueChanged;

		public TimeSpan Value
		{
			get => _value;
			set
			{
				// Set before the text, so the text handler sees no change and stays quiet.
				_value = value;
				_txt.Text = value.ToString();
			}
		}
	}
}
