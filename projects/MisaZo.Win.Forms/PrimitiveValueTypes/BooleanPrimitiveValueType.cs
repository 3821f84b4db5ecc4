/*
 * Edits a bool with a single CheckBox: Load copies _value into the box, Save copies the box state
 * back, and every check-state change is passed to the event joiner inherited from
 * PrimitiveValueTypeBase.
 */
using System;
using System.Windows.Forms;

namespace MisaZo.Win.Forms.PrimitiveValueTypes
{
    public class BooleanPrimitiveValueType : PrimitiveValueTypeBase<bool>
    {
        private CheckBox _ckb;

        protected override string TypeName => "Boolean";

        protected override void CreateControls(Control container)
        {
            _ckb = new CheckBox();
            container.Controls.Add(_ckb);

            _ckb.CheckStateChanged += _nud_CheckStateChanged;
        }

        protected override void Load()
        {
            _ckb.Checked = _value;
        }

        protected override void Save()
        {
            _value = _ckb.Checked;
        }

        private void _nud_CheckStateChanged(object sender, EventArgs e)
        {
            _valueChangedEventJoiner.Raise(null);
        }
    }
}
