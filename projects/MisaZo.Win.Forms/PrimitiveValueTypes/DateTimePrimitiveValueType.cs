/*
 * Edits a DateTime through a DateTimePicker whose range is widened to the limits the control
 * supports. Load writes _value into the picker inside the joiner's Update call, Save reads the
 * picker back, and picker changes are forwarded to the joiner.
 */
using System;
using System.Windows.Forms;
using MisaZo.Helpers;

namespace MisaZo.Win.Forms.PrimitiveValueTypes
{
    public class DateTimePrimitiveValueType : PrimitiveValueTypeBase<DateTime>
    {
        protected override string TypeName => "Date/time";

        private DateTimePicker _dtp;

        protected override void CreateControls(Control container)
        {
            _dtp = new DateTimePicker
            {
                MinDate = DateTimePicker.MinimumDateTime,
                MaxDate = DateTimePicker.MaximumDateTime
            };
            container.Controls.Add(_dtp);

            _dtp.ValueChanged += _dtp_ValueChanged;
        }

        protected override void Load()
        {
            _valueChangedEventJoiner.Update(() =>
            {
                // The picker rejects values outside MinDate..MaxDate, so _value is bounded first:
                // DateTime.MinValue, which is earlier than DateTimePicker.MinimumDateTime, is
                // assigned as that minimum.
                _dtp.Value = FlowHelper.Min(_dtp.MaxDate, 
                    FlowHelper.Max(_dtp.MinDate, 
                        _value));
            }, true);
        }

        protected override void Save()
        {
            _value = _dtp.Value;
        }

        private void _dtp_ValueChanged(object sender, EventArgs e)
        {
            _valueChangedEventJoiner.Raise(null);
        }
    }
}
