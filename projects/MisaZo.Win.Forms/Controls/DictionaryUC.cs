/*
 * Edits an IDictionary through a working list of mutable key/value pairs. Setting SelectedObject
 * copies the entries into that list, and all edits change only the list until Save writes it back.
 * The key editor depends on the key type: a text box for general types, a drop-down list for
 * enums, and a drop-down check-box list for flags enums. The value of the selected pair is read
 * and replaced through DoGetItem and DoSetItem.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using MisaZo.Enums;
using MisaZo.Helpers;
using MisaZo.Types;

namespace MisaZo.Win.Forms.Controls
{
	public class DictionaryUC : CollectionUCBase
	{
		private Type _keyType;
		private KeyMode _keyMode;
		private IDictionary _selectedObject;
		/// <summary>
		/// KeyValuePair is a class, so changing the list box's selected item changes the entry in
		/// this list as well.
		/// </summary>
		private List<KeyValuePair> _items = new List<KeyValuePair>();
		private System.ComponentModel.IContainer components = null;
		private TextBox txtKey;
		private ComboBoxEx cmbKey;
		private DropDownCheckBoxList ddcblKey;
		private System.Windows.Forms.Panel pnl;

		public DictionaryUC()
		{
			InitializeComponent();
		}

		public override object CurrentObject
		{
			get
			{
				return _items;
			}
		}

		public Type KeyBaseType
		{
			set
			{
				// Select and the key handlers read the mode chosen here, so the key type must be
				// set before any item is selected.
				SetKeyType(value);
			}
		}

		public Type ValueBaseType
		{
			set
			{
				this.BaseType = value;
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IDictionary SelectedObject
		{
			get
			{
				return _selectedObject;
			}
			set
			{
				_selectedObject = value;

				_items.Clear();
				foreach (DictionaryEntry entry in _selectedObject)
				{
					_items.Add(new KeyValuePair(entry.Key, entry.Value));
				}

				PopulateListBox();
				this.UpdateRemoveButton();
			}
		}

		private enum KeyMode
		{
			Default,
			Enum,
			EnumFlags
		};

		public override void Save()
		{
			// The current entries are kept so the dictionary can be restored if writing back
			// fails.
			var original = new List<DictionaryEntry>();
			foreach (DictionaryEntry entry in _selectedObject)
			{
				original.Add(entry);
			}
			_selectedObject.Clear();
			try
			{
				foreach (KeyValuePair item in _items)
				{
					// Add throws on a duplicate key; for example, two new items both still keyed
					// "" fail here.
					_selectedObject.Add(item.Key, item.Value);
				}
			}
			catch
			{
				// Rollback: the dictionary gets its original entries back, and the exception is
				// rethrown to the caller.
				_selectedObject.Clear();
				foreach (DictionaryEntry entry in original)
				{
					_selectedObject.Add(entry.Key, entry.Value);
				}
				throw;
			}
		}

		private KeyValuePair SelectedItem
		{
			get
			{
				return (KeyValuePair)lb.GetSelectedItem();
			}
		}

		protected override Control ItemContainer
		{
			get
			{
				return pnl;
			}
		}

		protected override System.Collections.IEnumerable TempCollection
		{
			get { return _items; }
		}

		private void SetKeyType(Type keyType)
		{
			_keyType = keyType;
			if (_keyType.IsEnum)
			{
				// An enum type marked with [Flags] gets the multi-select key editor; any other
				// enum gets the single-choice list.
				if (_keyType.GetAttribute<FlagsAttribute>() != null)
				{
					_keyMode = DictionaryUC.KeyMode.EnumFlags;
					SetKeyType_EnumFlags();
				}
				else
				{
					_keyMode = DictionaryUC.KeyMode.Enum;
					SetKeyType_Enum();
				}
			}
			else
			{
				_keyMode = DictionaryUC.KeyMode.Default;
				SetKeyType_Default();
			}
		}

		private void SetKeyType_EnumFlags()
		{
			ddcblKey.Visible = true;
			txtKey.Visible = true;
			cmbKey.Visible = false;
			ddcblKey.BindEnumFlags(_keyType);
		}

		private void SetKeyType_Enum()
		{
			ddcblKey.Visible = false;
			txtKey.Visible = false;
			cmbKey.Visible = true;
			cmbKey.DropDownStyle = ComboBoxStyle.DropDownList;
			cmbKey.BindEnum(_keyType);
		}

		private void SetKeyType_Default()
		{
			ddcblKey.Visible = false;
			txtKey.Visible = true;
			cmbKey.Visible = false;

		}

		protected override void Select(int index)
		{
			var item = _items[index];
			switch (_keyMode)
			{
				case KeyMode.Default:
					txtKey.Text = item.Key.ToString();
					break;

				case KeyMode.Enum:
				case KeyMode.EnumFlags:

					// New items start with the key "" (see DoCreateNew). For enum keys it is
					// replaced by the enum's zero value, so the list can select it; for example,
					// "" becomes Enum.ToObject(type, 0).
					if (item.Key == null || item.Key.Equals(""))
					{
						item.Key = Enum.ToObject(_keyType, 0);
					}

					switch (_keyMode)
					{
						case KeyMode.Enum:
							cmbKey.SelectedItem = item.Key;
							break;

						case KeyMode.EnumFlags:
							ddcblKey.SetEnumFlagsValues(item.Key);
							break;
					}
					break;
			}

			base.Select(index);
		}

		protected override void DoRemove(int index)
		{
			_items.RemoveAt(index);
		}

		protected override void PopulateListBox()
		{
			lb.Items.Clear();
			foreach (var item in _items)
			{
				// Matching is on the exact runtime type, so instances of subclasses of TypeFilter
				// are left out.
				if (this.TypeFilter == null || item.Value.GetType().Equals(TypeFilter))
				{
					lb.AddItem(item);
				}
			}
		}

		protected override object DoCreateNew(ToolStripItem toolStripItem)
		{
			KeyValuePair item = new KeyValuePair(
				"",
				NewObjectHelper.Create((Type)toolStripItem.Tag));
			return item;
		}

		protected override void DoAddDataItem(object dataItem)
		{
			_items.Add((KeyValuePair)dataItem);
		}

		protected override object DoGetItem(int index)
		{
			return _items[index].Value;
		}

		protected override void DoSetItem(int index, object item)
		{
			// The pair is changed in place; the list holds the same object.
			_items[index].Value = item;
		}

		private void ucSingleObjectValue_EditComplete(object sender, EventArgs e)
		{
			RefreshListBox();
		}

		private void ucSingleObjectValue_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
		{
			RefreshListBox();
		}

		private void txtKey_TextChanged(object sender, EventArgs e)
		{
			if (this._keyMode == KeyMode.Default)
			{
				// Refreshing the list box disturbs the focus and caret, so the directed selection
				// is saved here and restored after the refresh.
				var selection = txtKey.GetSelectionDirected();
				KeyValuePair item = (KeyValuePair)lb.GetSelectedItem();
				try
				{
					// When the text does not convert to the key type, the raw string becomes the
					// key instead; for example, "12a" for an int key stays the string "12a".
					item.Key = Convert.ChangeType(txtKey.Text, _keyType);
				}
				catch
				{
					item.Key = txtKey.Text;
				}
				RefreshListBox();
				txtKey.Focus();
				txtKey.Select(selection);
			}
		}

		private void cmbKey_TextChanged(object sender, EventArgs e)
		{
			if (_keyMode == KeyMode.Enum)
			{
				var item = (KeyValuePair)lb.GetSelectedItem();
				try
				{
					try
					{
						// Tries the selected item first, then the typed text, and as a last resort
						// keeps the text itself as a string key.
						item.Key = Convert.ChangeType(cmbKey.SelectedItem, _keyType);
					}
					catch
					{
						item.Key = Convert.ChangeType(cmbKey.Text, _keyType);
					}
				}
				catch
				{
					item.Key = cmbKey.Text;
				}
				RefreshListBox();
				cmbKey.Focus();
			}
		}

		private void ddcblKey_ValuesChanged(object sender, EventArgs e)
		{
			// Stores the combined flags value of all ticked boxes as the key.
			SelectedItem.Key = ddcblKey.GetEnumFlagsValues();
			RefreshListBox();
		}

		private class KeyValuePair
		{
			public object Key;
			public object Value;

			public KeyValuePair(object key, object value)
			{
				Key = key;
				Value = value;
			}

			public override string ToString()
			{
				// The list box shows each pair by its key.
				return Key.ToString();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Desiger ignored

		private void InitializeComponent()
		{
			this.txtKey = new System.Windows.Forms.TextBox();
			this.cmbKey = new MisaZo.Win.Forms.Controls.ComboBoxEx();
			this.ddcblKey = new MisaZo.Win.Forms.Controls.DropDownCheckBoxList();
			this.pnl = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.spl)).BeginInit();
			this.spl.Panel1.SuspendLayout();
			this.spl.Panel2.SuspendLayout();
			this.spl.SuspendLayout();
			this.SuspendLayout();
			//
			// spl.Panel2
			//
			this.spl.Panel2.Controls.Add(this.pnl);
			this.spl.Panel2.Controls.Add(this.ddcblKey);
			this.spl.Panel2.Controls.Add(this.cmbKey);
			this.spl.Panel2.Controls.Add(this.txtKey);
			//
			// txtKey
			//
			this.txtKey.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.txtKey.Location = new System.Drawing.Point(0, 0);
			this.txtKey.Name = "txtKey";
			this.txtKey.Size = new System.Drawing.Size(305, 20);
			this.txtKey.TabIndex = 0;
			this.txtKey.TextChanged += new System.EventHandler(this.txtKey_TextChanged);
			//
			// cmbKey
			//
			this.cmbKey.DisplayMemberEx = null;
			this.cmbKey.FormattingEnabled = true;
			this.cmbKey.Location = new System.Drawing.Point(0, 0);
			this.cmbKey.Name = "cmbKey";
			this.cmbKey.Size = new System.Drawing.Size(305, 21);
			this.cmbKey.TabIndex = 3;
			this.cmbKey.TextChanged += new System.EventHandler(this.cmbKey_TextChanged);
			//
			// ddcblKey
			//
			this.ddcblKey.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.ddcblKey.DropDownHeight = 96;
			this.ddcblKey.Location = new System.Drawing.Point(0, 0);
			this.ddcblKey.Name = "ddcblKey";
			this.ddcblKey.Size = new System.Drawing.Size(305, 23);
			this.ddcblKey.TabIndex = 21;
			this.ddcblKey.Text = "dropDownCheckBoxList1";
			this.ddcblKey.ValuesChanged += new System.EventHandler(this.ddcblKey_ValuesChanged);
			//
			// pnl
			//
			this.pnl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.pnl.Location = new System.Drawing.Point(0, 27);
			this.pnl.Name = "pnl";
			this.pnl.Size = new System.Drawing.Size(305, 393);
			this.pnl.TabIndex = 24;
			//
			// DictionaryForm
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(492, 473);
			this.Name = "DictionaryForm";
			this.Text = "DictionaryForm";
			this.Controls.SetChildIndex(this.btnAdd, 0);
			this.Controls.SetChildIndex(this.btnRemove, 0);
			this.Controls.SetChildIndex(this.spl, 0);
			this.spl.Panel1.ResumeLayout(false);
			this.spl.Panel2.ResumeLayout(false);
			this.spl.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.spl)).EndInit();
			this.spl.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion Component Desiger ignored
	}
}
