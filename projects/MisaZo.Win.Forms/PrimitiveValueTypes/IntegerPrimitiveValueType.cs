/*
 * Edits a long in a NumericUpDown spanning long.MinValue to long.MaxValue. The control stores a
 * decimal, so Load widens _value implicitly and Save narrows it back; edits are reported through
 * the joiner.
 */
using System;
using System.Windows.Forms;

namespace MisaZo.Win.Forms.PrimitiveValueTypes
{
    public class IntegerPrimitiveValueType : PrimitiveValueTypeBase<long>
    {
        private NumericUpDown _nud;

        protected override string TypeName => "Integer";

        protected override void CreateControls(Control container)
        {
            _nud = new NumericUpDown
            {
                Dock = DockStyle.Fill,
                Maximum = long.MaxValue,
                Minimum = long.MinValue,
            };
            container.Controls.Add(_nud);

            _nud.ValueChanged += _nud_ValueChanged;
        }

        protected override void Load()
        {
            _nud.Value = _value;
        }

        protected override void Save()
        {
            // The explicit decimal-to-long cast truncates toward zero, so a control value of 3.7
            // would be saved as 3.
            _value = (long)_nud.Value;
        }

        private void _nud_ValueChanged(object sender, EventArgs e)
        {
            _valueChangedEventJoiner.Raise(null);
        }
    }
}
