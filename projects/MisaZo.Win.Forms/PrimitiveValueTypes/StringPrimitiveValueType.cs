/*
 * Edits a string with either a multiline TextBox or a ComboBoxEx, choosing by whether
 * StringOptions is null. Both controls are built in the constructor, so the public properties can
 * be set before CreateControls, which adds both to the container and wires both TextChanged events
 * to the joiner. UpdateDisplay keeps only one of them visible, and Load and Save test
 * StringOptions the same way to pick which control's text they use.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using MisaZo.Win.Forms.Controls;

namespace MisaZo.Win.Forms.PrimitiveValueTypes
{
    public class StringPrimitiveValueType : PrimitiveValueTypeBase<string>
    {
        private string[] _stringOptions;

        private readonly TextBox _tb;
        private readonly ComboBoxEx _cb;

        public StringPrimitiveValueType()
        {
            _tb = new TextBox
            {
                Multiline = true,
                Dock = DockStyle.Fill
            };
            _cb = new ComboBoxEx
            {
                FormattingEnabled = true,
                Dock = DockStyle.Fill,
                Visible = false
            };

            // True selects DropDown, letting the user type text not among the options; false
            // restricts the combo to its items.
            StringEditableWithOptions = true;
        }

        [DefaultValue(true)]
        public bool StringEditableWithOptions
        {
            get => _cb.DropDownStyle == ComboBoxStyle.DropDown;
            set => _cb.DropDownStyle = value
                ? ComboBoxStyle.DropDown
                : ComboBoxStyle.DropDownList;
        }

        [DefaultValue(null)]
        public string[] StringOptions
        {
            get => _stringOptions;
            set
            {
                // Items are replaced wholesale. A non-null empty array still switches to the
                // combo, just with no items, while null switches back to the text box.
                _stringOptions = value;

                _cb.Items.Clear();

                if (_stringOptions != null)
                    _cb.Items.AddRange(_stringOptions);

                UpdateDisplay();
            }
        }

        [DefaultValue(true)]
        public bool StringMultiLine
        {
            get => _tb.Multiline;
            set => _tb.Multiline = value;
        }

        protected override string TypeName => "String";

        protected override void CreateControls(Control container)
        {
            container.Controls.Add(_tb);
            _tb.TextChanged += tb_TextChanged;

            container.Controls.Add(_cb);
            _cb.TextChanged += cb_TextChanged;
        }

        protected override void Load()
        {
            _valueChangedEventJoiner.Update(() =>
            {
                if (StringOptions != null)
                    _cb.Text = _value;
                else
                    _tb.Text = _value;

            }, true);
        }

        protected override void Save()
        {
            // Changing StringOptions between Load and Save switches which control is read, so text
            // typed into the other one is not saved.
            if (StringOptions != null)
                _value = _cb.Text;
            else
                _value = _tb.Text;
        }

        private void UpdateDisplay()
        {
            _cb.Visible = StringOptions != null;
            _tb.Visible = StringOptions == null;
        }

        private void tb_TextChanged(object sender, EventArgs e)
        {
            _valueChangedEventJoiner.Raise(null);
        }

        private void cb_TextChanged(object sender, EventArgs e)
        {
            _valueChangedEventJoiner.Raise(null);
        }
    }
}
