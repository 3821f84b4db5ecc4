/*
 * Edits one char in a one-character text box, with a label beside it showing the character's code;
 * the null character stands for an empty box in both directions.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MisaZo.Win.Forms.Controls
{
	/// <summary> One character, typed in a box, with its code beside it. </summary>
	public class CharacterUC : UserControl
	{
		private readonly TextBox _txt;
		private readonly Label _lblCode;

		public CharacterUC()
		{
			Size = new Size(120, 21);
			_txt = new TextBox { MaxLength = 1, Width = 30, Dock = DockStyle.Left };
			_lblCode = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
			Controls.Add(_lblCode);
			Controls.Add(_txt);
			// For example, 'A' shows U+0041; an empty box clears the label.
			_txt.TextChanged += (s, e) => _lblCode.Text = _txt.Text.Length == 1 ? "U+" + ((int)_txt.Text[0]).ToString("X4") : "";
		}

		public char Value
		{
			get => _txt.Text.Length == 1 ? _txt.Text[0] : '\0';
			set => _txt.Text = value == '\0' ? "" : value.ToString();
		}
	}
}
