/*
 * Modal editor for a list of strings. The ListBox holds the current items, the combo box offers
 * the remaining choices from Options and accepts new text, and Value copies the items in and out
 * as an array. After every change to the list, UpdateOptions rebuilds the combo so it offers only
 * choices that could still be added. AcceptButton follows focus, so Enter adds, removes or
 * confirms depending on where the user is.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TELLAVEL.Win.Utils.Design
{
	public class StringCollectionDialog : Form
	{
		private StringOptions _options = new StringOptions();
		private ListBox lb;
		private ComboBox cmb;
		private Button btnAdd;
		private Button btnRemove;
		private Button btnOk;
		private Button btnCancel;

		public StringCollectionDialog()
		{
			// Must run before the Options assignment because the setter touches cmb.
			InitializeComponent();

			Options = new StringOptions();
		}

		public StringOptions Options
		{
			get => _options;
			set
			{
				_options = value;

				UpdateComboBox();
				UpdateOptions();
			}
		}

		public string[] Value
		{
			get
			{
				var values = new List<string>();
				foreach (string o in lb.Items)
				{
					values.Add(o);
				}
				return values.ToArray();
			}
			set
			{
				lb.Items.Clear();
				foreach (string o in value)
				{
					lb.Items.Add(o);
				}

				UpdateOptions();
			}
		}


		private void btnAdd_Click(object sender, EventArgs e)
		{
			var newValue = cmb.Text;
			if (CanBeAdded(newValue))
			{
				lb.Items.Add(newValue);
				cmb.Text = "";
				UpdateOptions();
			}

			cmb.Focus();
		}

		private void btnRemove_Click(object sender, EventArgs e) =>
			DoRemove();

		private void cmb_Enter(object sender, EventArgs e)
		{
			UpdateAcceptButtonComboBox();
		}

		private void cmb_TextChanged(object sender, EventArgs e)
		{
			UpdateAcceptButtonComboBox();
		}

		private void cmb_Leave(object sender, EventArgs e)
		{
			this.AcceptButton = btnOk;
		}
		
		private void lb_Enter(object sender, EventArgs e)
		{
			this.AcceptButton = btnRemove;
		}

		private void lb_Leave(object sender, EventArgs e)
		{
			this.AcceptButton = btnOk;
		}
		
		private void lb_KeyPress(object sender, KeyPressEventArgs e)
		{
			switch ((int)e.KeyChar)
			{
				case '.':
					DoRemove();
					e.Handled = true;
					break;
			}
		}

		private void UpdateAcceptButtonComboBox()
		{
			this.AcceptButton = cmb.Text.Length > 0 ? btnAdd : btnOk;
		}

		private void UpdateOptions()
		{
			cmb.Items.Clear();
			foreach (var option in Options.Options)
			{
				// Unless duplicates are allowed, options already in the list are hidden: with
				// options a and b and with a already listed, the combo offers only b.
				if (CanBeAdded(option))
					cmb.Items.Add(option);
			}
		}

		private void UpdateComboBox() =>
			cmb.DropDownStyle = Options.CustomValueAllowed ?
				ComboBoxStyle.DropDown :
				ComboBoxStyle.DropDownList;

		private bool CanBeAdded(string value) =>
			(Options.DuplicatesAllowed || !IsItemAdded(value));

		private bool IsItemAdded(string value)
		{
		    foreach (string item in lb.Items)
		    {
		        // Matching uses Options.ValueComparison, so a case-insensitive comparison treats A
		        // and a as the same item.
		        if (string.Equals(item, value, Options.ValueComparison))
		        {
		            return true;
		        }
		    }

		    return false;
		}

		private void DoRemove()
		{
		    // Removing an item also drops it from SelectedItems, so taking index 0 until the
		    // collection is empty removes the whole selection without enumerating a changing
		    // collection.
		    while (lb.SelectedItems.Count > 0)
		    {
		        lb.Items.Remove(lb.SelectedItems[0]);
		    }

		    UpdateOptions();
		}

#region Windows Form Designer generated code
	    private System.ComponentModel.IContainer components = null;

	    protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if(components != null)
				{
                    components.Dispose();
                }
			}

		    base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			lb = new ListBox();
			cmb = new ComboBox();
			btnAdd = new Button();
			btnRemove = new Button();
			btnOk = new Button();
			btnCancel = new Button();
            var label1 = new Label();
            var label2 = new Label();
			SuspendLayout();
			// 
			// label1
			// 
			label1.AutoSize = true;
			label1.Location = new System.Drawing.Point(12, 9);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(32, 13);
			label1.TabIndex = 1;
			label1.Text = "Items";
			// 
			// label2
			// 
			label2.AutoSize = true;
			label2.Location = new System.Drawing.Point(165, 9);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(29, 13);
			label2.TabIndex = 7;
			label2.Text = "New";
			// 
			// lb
			// 
			lb.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom) 
						| AnchorStyles.Left) 
						| AnchorStyles.Right);
			lb.FormattingEnabled = true;
			lb.Location = new System.Drawing.Point(12, 25);
			lb.Name = "lb";
			lb.SelectionMode = SelectionMode.MultiExtended;
			lb.Size = new System.Drawing.Size(150, 238);
			lb.TabIndex = 0;
			lb.Enter += new EventHandler(lb_Enter);
			lb.KeyPress += new KeyPressEventHandler(lb_KeyPress);
			lb.Leave += new EventHandler(lb_Leave);
			// 
			// cmb
			// 
			cmb.Anchor = ((AnchorStyles.Top | AnchorStyles.Right));
			cmb.FormattingEnabled = true;
			cmb.Location = new System.Drawing.Point(168, 25);
			cmb.Name = "cmb";
			cmb.Size = new System.Drawing.Size(140, 21);
			cmb.TabIndex = 2;
			cmb.TextChanged += new EventHandler(cmb_TextChanged);
			cmb.Enter += new EventHandler(cmb_Enter);
			cmb.Leave += new EventHandler(cmb_Leave);
			// 
			// btnAdd
			// 
			btnAdd.Anchor = ((AnchorStyles.Top | AnchorStyles.Right));
			btnAdd.Location = new System.Drawing.Point(168, 52);
			btnAdd.Name = "btnAdd";
			btnAdd.Size = new System.Drawing.Size(70, 23);
			btnAdd.TabIndex = 3;
			btnAdd.TabStop = false;
			btnAdd.Text = "Add";
			btnAdd.UseVisualStyleBackColor = true;
			btnAdd.Click += new EventHandler(btnAdd_Click);
			// 
			// btnRemove
			// 
			btnRemove.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
			btnRemove.Location = new System.Drawing.Point(168, 240);
			btnRemove.Name = "btnRemove";
			btnRemove.Size = new System.Drawing.Size(70, 23);
			btnRemove.TabIndex = 4;
			btnRemove.TabStop = false;
			btnRemove.Text = "Remove";
			btnRemove.UseVisualStyleBackColor = true;
			btnRemove.Click += new EventHandler(btnRemove_Click);
			// 
			// btnOk
			// 
			btnOk.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
			btnOk.DialogResult = DialogResult.OK;
			btnOk.Location = new System.Drawing.Point(152, 269);
			btnOk.Name = "btnOk";
			btnOk.Size = new System.Drawing.Size(75, 23);
			btnOk.TabIndex = 5;
			btnOk.Text = "OK";
			btnOk.UseVisualStyleBackColor = true;
			// 
			// btnCancel
			// 
			btnCancel.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new System.Drawing.Point(233, 269);
			btnCancel.Name = "btnCancel";
			btnCancel.Size = new System.Drawing.Size(75, 23);
			btnCancel.TabIndex = 6;
			btnCancel.Text = "Cancel";
			btnCancel.UseVisualStyleBackColor = true;
			// 
			// StringCollectionDialog
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = btnCancel;
			ClientSize = new System.Drawing.Size(320, 304);
			Controls.Add(label2);
			Controls.Add(btnCancel);
			Controls.Add(btnOk);
			Controls.Add(btnRemove);
			Controls.Add(btnAdd);
			Controls.Add(cmb);
			Controls.Add(label1);
			Controls.Add(lb);
			Name = "StringCollectionDialog";
			SizeGripStyle = SizeGripStyle.Show;
			Text = "String Collection Editor";
			ResumeLayout(false);
			PerformLayout();

		}
#endregion
	}
}
