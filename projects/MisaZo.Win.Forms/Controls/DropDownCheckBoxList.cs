/*
 * Shows a read-only text box listing the checked items of a hidden CheckedListBox, separated by
 * commas, beside a button that drops the list down below the control. Every check change, whether
 * it comes from the user or from the methods here, goes through the ItemCheck handler, which
 * refreshes the text and raises ValuesChanged. Helper methods convert between the checked items
 * and a single Flags enum value.
 */
namespace MisaZo.Win.Forms.Controls;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Windows.Forms.Design;

public class DropDownCheckBoxList : Control
	{
	private readonly TextBox _txt = new TextBox { Multiline = true, ReadOnly = true };
	private readonly Button _btn = new Button { Text = "...", Width = 25 };
	private readonly CheckedListBox _clb = new CheckedListBox { Visible = false };

	/// <summary>
	/// Holds the item whose check is changing while ItemCheck runs, because that event fires before
	/// CheckedItems shows the change. Values reads these two fields to report the new state, and
	/// the item is null outside that handler.
	/// </summary>
	private object _unaccountedItem;
	private bool _unaccountedChecked;

	public DropDownCheckBoxList()
		{
		Controls.Add(_txt);
		Controls.Add(_btn);

		_btn.Click += this._btn_Click;
		_clb.ItemCheck += this._clb_ItemCheck;
		_clb.Leave += this._clb_Leave;

		DoSetSizes();
		}

	public event EventHandler ValuesChanged;

	public int DropDownHeight
		{
		get { return _clb.Height; }
		set { _clb.Height = value; }
		}

	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Editor("System.Windows.Forms.Design.ListControlStringCollectionEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
	[Localizable(true)]
	public CheckedListBox.ObjectCollection Items
		{
		get { return _clb.Items; }
		}

	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	[Bindable(BindableSupport.Yes, BindingDirection.TwoWay)]
	[Browsable(false)]
	public IEnumerable<object> Values
		{
		get
			{
			// The index keeps the results in list order. For example, with B checked and C being
			// checked, B(1) and C(2) sort to B, C.
			var selectedItems = _clb.CheckedItems.Cast<object>().Select(o => new { Item = o, Index = _clb.Items.IndexOf(o) }).ToList();

			if (this._unaccountedItem != null)
				{
				if (this._unaccountedChecked)
					{
					selectedItems.Add(new { Item = this._unaccountedItem, Index = _clb.Items.IndexOf(this._unaccountedItem) });
					selectedItems.Sort((x, y) => x.Index.CompareTo(y.Index));
					}
				else
					{
					selectedItems.RemoveAll(x => Equals(x.Item, _unaccountedItem));
					}
				}

			return selectedItems.Select(x => x.Item);
			}
		set
			{
			// SetItemChecked raises ItemCheck, which updates the text box for each change. A null
			// value unchecks everything.
			for (int i = 0; i < this.Items.Count; i++)
				_clb.SetItemChecked(i, value != null && value.Contains(this.Items[i]));
			}
		}

	[DefaultValue(false)]
	public bool CheckOnClick
		{
		get { return _clb.CheckOnClick; }
		set { _clb.CheckOnClick = value; }
		}

	public void ClearValues()
		{
		DoClearValues();
		UpdateTextBox();
		}

	public void AddValue(object value)
		{
		// The value must be in Items, since IndexOf returns -1 otherwise.
		_clb.SetItemChecked(_clb.Items.IndexOf(value), true);
		UpdateTextBox();
		}

	public void RemoveValue(object value)
		{
		_clb.SetItemChecked(_clb.Items.IndexOf(value), false);
		UpdateTextBox();
		}

	public void BindEnumFlags(Type type)
		{
		if (type.GetAttribute<FlagsAttribute>() == null)
			throw new ArgumentException("Specified type is not enum.");

		this.Items.Clear();

		foreach (var item in Enum.GetValues(type))
			{
			if ((int) Convert.ChangeType(item, typeof(int)) != 0)
                {
                _clb.Items.Add(item);
            }
		}
        }

	public void SetEnumFlagsValues(object enumValue)
		{
		if (!(enumValue.GetType().IsEnum && enumValue.GetType().GetAttribute<FlagsAttribute>() != null))
			throw new ArgumentException("Specified value is not a 'Flags' enum value.");

		int intEnumValue = (int)Convert.ChangeType(enumValue, typeof(int));

		DoClearValues();

		// Walking from the last item lets later items claim bits first, and each checked item
		// clears its bits. For example, with items 1, 2 and 3 and a value of 3, item 3 is checked
		// and leaves 0, so items 1 and 2 stay unchecked. Items with a value of zero are skipped.
		foreach (var item in this.Items.Cast<object>().Reverse())
			{
			int intItemValue = (int)Convert.ChangeType(item, typeof(int));

			if (intItemValue > 0 && (intEnumValue & intItemValue) == intItemValue)
				{
				intEnumValue &= ~intItemValue;

				_clb.SetItemChecked(_clb.Items.IndexOf(item), true);
				}
			}

		UpdateTextBox();
		}

	public object GetEnumFlagsValues()
		{
		int i = 0;

		foreach (var value in this.Values)
			i |= (int) Convert.ChangeType(value, typeof(int));

		// The enum type comes from the first item, so Items must not be empty.
		return Enum.ToObject(this.Items[0].GetType(), i);
		}

	private void DoClearValues()
		{
		// Index 0 is used every time because CheckedIndices shrinks as each item is unchecked.
		while (_clb.CheckedIndices.Count > 0)
			_clb.SetItemChecked(_clb.CheckedIndices[0], false);
		}

	private void DoSetSizes()
		{
		// With a Width of 200 and the 25-pixel button, the text box gets 170 and the button starts
		// at 175, which leaves a 5-pixel gap.
		_txt.Width = Width - _btn.Width - 5;
		_txt.Height = Height;
		_btn.Left = Width - _btn.Width;
		_clb.Width = Width;
		}

	private void UpdateTextBox()
		{
		_txt.Text = this.Values.ToDelimitedString(", ", (sb, o) => sb.Append(o));
		}

	protected override void OnSizeChanged(EventArgs e)
		{
		base.OnSizeChanged(e);
		DoSetSizes();
		}

	protected virtual void OnValuesChanged(EventArgs e)
		{
		 this.ValuesChanged?.Invoke(this, e);
		}

	private void _btn_Click(object sender, EventArgs e)
		{
		// Hosting the list in the parent lets it extend below this control's bounds. This requires
		// Parent to be set.
		Parent.Controls.Add(_clb);

		_clb.Left = Left;
		_clb.Top = Top + Height;

		_clb.Show();
		_clb.BringToFront();
		_clb.Focus();
		}

	private void _clb_ItemCheck(object sender, ItemCheckEventArgs e)
		{
		_unaccountedItem = _clb.Items[e.Index];
		_unaccountedChecked = e.NewValue == CheckState.Checked;

		UpdateTextBox();

		OnValuesChanged(EventArgs.Empty);

		_unaccountedItem = null;
		}

	private void _clb_Leave(object sender, EventArgs e)
		{
		_clb.Hide();
		}
}
