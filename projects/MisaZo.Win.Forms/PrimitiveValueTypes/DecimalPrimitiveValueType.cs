/*
 * Edits a decimal in a NumericUpDown that fills its container, spans the full decimal range and
 * steps by 0.01 with two places shown. Load and Save copy _value to and from the control, and
 * edits are reported through the joiner.
 */
using System;
using System.Windows.Forms;

namespace MisaZo.Win.Forms.PrimitiveValueTypes
{
    public class DecimalPrimitiveValueType : PrimitiveValueTypeBase<decimal>
    {
        private NumericUpDown _nud;

        protected override string TypeName => "Decimal";

        protected override void CreateControls(Control container)
        {
            _nud = new NumericUpDown
            {
                Dock = DockStyle.Fill,
                Maximum = decimal.MaxValue,
                Minimum = decimal.MinValue,
                DecimalPlaces = 2,
                Increment = 0.01m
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
            // The control already holds a decimal, so no conversion is needed.
            _value = _nud.Value;
        }

        private void _nud_ValueChanged(object sender, EventArgs e)
        {
            _valueChangedEventJoiner.Raise(null);
        }
    }
}
