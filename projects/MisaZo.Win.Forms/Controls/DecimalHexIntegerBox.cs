/*
 * Edits a long through a NumericUpDown, with D and H radio buttons that switch its display between
 * decimal and hexadecimal. ConfigureChild lays the children out once: the up-down fills all but
 * the right 60 pixels, and the two 25-pixel buttons sit in that strip. GetValue and SetValue
 * convert between the control's decimal value and long.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MisaZo.Win.Forms.Controls
{
	public class DecimalHexIntegerBox : EntityControlBase<long>
	{
		private readonly NumericUpDown _nud = new NumericUpDown()
		{
			Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
			Minimum = Decimal.MinValue,
			Maximum = Decimal.MaxValue
		};

		private readonly RadioButton _rbDec = new RadioButton()
		{
			Text = "D",
			Size = new Size(25, 20),
			Top = 0,
			Anchor = AnchorStyles.Top | AnchorStyles.Right,
			Checked = true
		};

		private readonly RadioButton _rbHex = new RadioButton()
		{
			Text = "H",
			Size = new Size(25, 20),
			Top = 0,
			Anchor = AnchorStyles.Top | AnchorStyles.Right,
		};

		public DecimalHexIntegerBox()
		{
		}

		#region EntityControlBase stuff

		protected override bool ChildCreated
		{
			get
			{
				return _nud.Created;
			}
		}

		protected override void ConfigureChild()
		{
			this.Controls.Add(this._nud);
			this._nud.Location = new Point(0, 0);
			// For example, a width of 200 gives an up-down 140 wide, D at 140 and H at 170.
			this._nud.Size = new Size(this.Width - 60, this.Height);
			this.Controls.Add(this._rbDec);
			this._rbDec.Height = this.Height;
			this._rbDec.Left = this.Width - 60;
			// H needs no handler of its own. Both buttons share one parent, so checking H unchecks
			// D, and this handler fires.
			this._rbDec.CheckedChanged += this._rbDec_CheckedChanged;
			this.Controls.Add(this._rbHex);
			this._rbHex.Height = this.Height;
			this._rbHex.Left = this.Width - 30;
		}

		private void _rbDec_CheckedChanged(object sender, EventArgs e)
		{
			// Hexadecimal is on exactly when D is unchecked.
			this._nud.Hexadecimal = !_rbDec.Checked;
		}

		protected override long GetValue()
		{
			return (long)this._nud.Value;
		}

		protected override void SetValue(long value)
		{
			this._nud.Value = value;
		}

		#endregion EntityControlBase stuff
	}
}
