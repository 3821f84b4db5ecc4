/*
 * A fixed-size modal dialog with a PropertyGrid, including an events tab, plus OK and Cancel
 * buttons; Value sets and reads the grid's selected object, and the title is taken from the first
 * assigned value's type name.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TELLAVEL.Win.Utils.Design
{
    public class PropertyDialog : Form
    {
        private PropertyGrid pg;
        private Button btnOk;
        private Button btnCancel;

        public PropertyDialog()
        {
            Size = new Size(220, 470);
            FormBorderStyle = FormBorderStyle.FixedDialog;

            pg = new PropertyGrid();
            pg.Location = new Point(5, 5);
            pg.Size = new Size(200, 400);
            pg.PropertyTabs.AddTabType(typeof(System.Windows.Forms.Design.EventsTab));
            Controls.Add(pg);

            btnOk = new Button() { Text = "OK", Location = new Point(5, 410) };
            btnOk.Click += btnOk_Click;
            Controls.Add(btnOk);

            btnCancel = new Button() { Text = "Cancel", Location = new Point(90, 410) };
            btnCancel.Click += btnCancel_Click;
            Controls.Add(btnCancel);
        }

        /// <summary>
        /// Set by any Text change, including the one in the Value setter. After it is set, later
        /// values no longer retitle the dialog, and neither does a value assigned after Text was
        /// set explicitly.
        /// </summary>
        bool _textChanged = false;

        public object Value
        {
            get
            {
                return pg.SelectedObject;
            }
            set
            {
                // The value must not be null here, because GetType is called on it.
                if (!_textChanged) Text = value.GetType().Name;
                pg.SelectedObject = value;
            }
        }

        protected override void OnTextChanged(System.EventArgs e)
        {
            base.OnTextChanged(e);
            _textChanged = true;
        }

        /// <summary>
        /// Setting DialogResult on a modal form closes it and makes ShowDialog return this result.
        /// </summary>
        private void btnOk_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }
    }
}
