/*
 * Edits a TimeSpan through the TimeSpanUC control created in CreateControls. Load assigns _value
 * inside the joiner's Update call, Save reads the control's Value back, and the control's
 * ValueChanged event is forwarded to the joiner as a change notification.
 */
using System;
using System.Windows.Forms;
using MisaZo.Win.Forms.Controls;

namespace MisaZo.Win.Forms.PrimitiveValueTypes
{
    public class TimeSpanPrimitiveValueType : PrimitiveValueTypeBase<TimeSpan>
    {
        protected override string TypeName => "Time span";

        private TimeSpanUC _ucTimeSpan;

        protected override void CreateControls(Control container)
        {
            _ucTimeSpan = new TimeSpanUC();
            container.Controls.Add(_ucTimeSpan);

            _ucTimeSpan.ValueChanged += _ucTimeSpan_ValueChanged;
        }

        protected override void Load()
        {
            _valueChangedEventJoiner.Update(() =>
            {
                _ucTimeSpan.Value = _value;

            }, true);
        }

        protected override void Save()
        {
            _value = _ucTimeSpan.Value;
        }

        private void _ucTimeSpan_ValueChanged(object sender, EventArgs e)
        {
            _valueChangedEventJoiner.Raise(null);
        }
    }
}
