/*
 * Provides the UI and flow of a list editor whose items live in a subclass, which overrides the
 * Do* methods and PopulateListBox; the base versions throw NotImplementedException. Setting
 * BaseType fills both the Add menu and the filter combo box with the creatable types. Add creates
 * an item, lets owners up the control tree cancel it through ItemAdding, then adds and selects it.
 * Selecting a single item clones it and raises EditProperty up the tree before EditPropertyHelper
 * shows an editor in ItemContainer, whose changes come back through SetItem. Adding, removing and
 * setting an item each raise ObjectModified.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Forms;
using MisaZo.Win.Forms.Helpers;
using MisaZo.Win.Forms.Interfaces;

namespace MisaZo.Win.Forms.Controls
{
	/// <summary>
	/// Edits a list of items in place: the list on the left (with a type filter), Add (of a chosen type) and Remove below it,
	/// and the editor of the selected item in <see cref="ItemContainer"/>. Subclasses hold the items.
	/// </summary>
	public class CollectionUCBase : UserControl, IEditControl
	{
		protected SplitContainer spl;
		protected ListBoxEx lb;
		protected ContextMenuStrip cmType;
		protected ComboBox cmbFilterTypes;
		protected Button btnAdd;
		protected Button btnRemove;
		private Type _baseType;

		public CollectionUCBase()
		{
			// The split container ends 29 pixels above the bottom, leaving a row for the buttons
			// placed at Height - 26.
			spl = new SplitContainer { Location = new Point(0, 0), Size = new Size(Width, Height - 29), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right, FixedPanel = FixedPanel.Panel1 };
			cmbFilterTypes = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name", Dock = DockStyle.Top };
			lb = new ListBoxEx { Dock = DockStyle.Fill, IntegralHeight = false, SelectionMode = SelectionMode.MultiExtended };
			spl.Panel1.Controls.Add(lb);
			spl.Panel1.Controls.Add(cmbFilterTypes);
			cmType = new ContextMenuStrip();
			btnAdd = new Button { Text = "&Add", Location = new Point(0, Height - 26), Size = new Size(75, 23), Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
			btnRemove = new Button { Text = "&Remove", Location = new Point(81, Height - 26), Size = new Size(75, 23), Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
			Controls.Add(spl);
			Controls.Add(btnAdd);
			Controls.Add(btnRemove);

			btnAdd.Click += (s, e) =>
			{
				// With a single creatable type, the menu is skipped and the item is created at
				// once.
				if (cmType.Items.Count == 1) CreateNew(cmType.Items[0]);
				else cmType.Show(this, new Point(btnAdd.Left, btnAdd.Bottom + 1));
			};
			btnRemove.Click += (s, e) => RemoveSelected();
			cmType.ItemClicked += (s, e) => CreateNew(e.ClickedItem);
			cmbFilterTypes.SelectedIndexChanged += (s, e) => PopulateListBox();
			lb.SelectedIndexChanged += lb_SelectedIndexChanged;
			// Item text requests are passed up the control tree, so an owner can supply item
			// names.
			lb.ItemTextNeeded += (s, e) => this.RaiseEventUpTree("CollectionListBoxItemTextNeeded", e);
		}

		public event EventHandler<EditPropertyEventArgs> EditProperty;
		public event EventHandler<NestedEventArgs> NestedEvent;
		public event EventHandler ObjectModified;

		public bool ReadOnly { get; set; }

		public INestedControl OwnerNestedControl { get; set; }

		public virtual object CurrentObject => null;

		/// <summary> The type of the items: Add offers it and its concrete subclasses. </summary>
		public Type BaseType
		{
			get => _baseType;
			set
			{
				_baseType = value;
				// A null base type clears the types, which also disables Add.
				SetTypesUI(value == null ? Type.EmptyTypes : ObjectEditFormBase.GetCreatableTypes(value));
			}
		}

		/// <summary>
		/// Null while the "All" entry is selected, since that entry is a string rather than a Type.
		/// </summary>
		protected Type TypeFilter => cmbFilterTypes.SelectedItem as Type;

		protected virtual Control ItemContainer => spl.Panel2;

		protected virtual IEnumerable TempCollection => throw new NotImplementedException();

		/// <summary> Writes the edited items back into the edited collection. </summary>
		public virtual void Save() { }

		protected void UpdateRemoveButton() => btnRemove.Enabled = !ReadOnly && lb.SelectedItems.Count > 0;

		protected void RefreshListBox()
		{
			// Unhooked around the refresh, so a selection change raised during it does not clear
			// and rebuild the item editor.
			lb.SelectedIndexChanged -= lb_SelectedIndexChanged;
			lb.RefreshItems();
			lb.SelectedIndexChanged += lb_SelectedIndexChanged;
		}

		protected virtual void Select(int index)
		{
			// The editor works on a clone, and the list changes only through the setter passed
			// below; in read-only mode no setter is passed.
			var value = ObjectEditFormBase.CloneValue(DoGetItem(index));
			var e = new EditPropertyEventArgs(this, null, ItemContainer, null, null, BaseType, value,
				ReadOnly ? null : new Action<object>(v => SetItem(index, v)));
			// Raised up the tree first, so an owner can handle or adjust the arguments before the
			// default editors try them.
			this.RaiseEventUpTree("EditProperty", e);
			EditPropertyHelper.TryEditProperty(e);
		}

		private void SetItem(int index, object value)
		{
			// Unhooked while the item is replaced, so refreshing its row does not clear the editor
			// that is still in use.
			lb.SelectedIndexChanged -= lb_SelectedIndexChanged;
			DoSetItem(index, value);
			lb.RefreshItem(index);
			lb.SelectedIndexChanged += lb_SelectedIndexChanged;
			OnObjectModified(EventArgs.Empty);
		}

		private void SetTypesUI(IEnumerable<Type> types)
		{
			cmType.Items.Clear();
			cmbFilterTypes.Items.Clear();
			cmbFilterTypes.Items.Add("All");
			foreach (var type in types)
			{
				cmType.Items.Add(new ToolStripMenuItem(type.Name) { Tag = type });
				cmbFilterTypes.Items.Add(type);
			}
			cmbFilterTypes.SelectedIndex = 0;
			btnAdd.Enabled = !ReadOnly && cmType.Items.Count > 0;
		}

		private void CreateNew(ToolStripItem toolStripItem)
		{
			var item = DoCreateNew(toolStripItem);
			var e = new ItemEventArgs(TempCollection, item);
			this.RaiseEventUpTree("ItemAdding", e);
			// A cancelled ItemAdding drops the new item before it reaches the items.
			if (e.Cancel) return;
			DoAddDataItem(item);
			lb.AddItem(item);
			// Other selections are cleared first, so only the new item, last in the list, is
			// selected and opened in the editor.
			lb.SelectedIndices.Clear();
			lb.SelectedIndex = lb.Items.Count - 1;
			OnObjectModified(EventArgs.Empty);
		}

		private void RemoveSelected()
		{
			// The editor is cleared first, since it may be showing one of the removed items.
			ItemContainer.Controls.Clear();
			// Copied and sorted from highest to lowest, so each removal leaves the lower indices
			// still to be removed in place; for example, with 1 and 3 selected, 3 goes first.
			foreach (var index in lb.SelectedIndices.Cast<int>().OrderByDescending(i => i).ToList())
			{
				DoRemove(index);
				lb.Items.RemoveAt(index);
			}
			UpdateRemoveButton();
			OnObjectModified(EventArgs.Empty);
		}

		private void lb_SelectedIndexChanged(object sender, EventArgs e)
		{
			ItemContainer.Controls.Clear();
			// No selection or several selected items show no editor.
			if (lb.SelectedItems.Count == 1)
				Select(lb.SelectedIndex);
			UpdateRemoveButton();
		}

		protected virtual object DoCreateNew(ToolStripItem toolStripItem) => throw new NotImplementedException();
		protected virtual void DoRemove(int index) => throw new NotImplementedException();
		protected virtual void PopulateListBox() => throw new NotImplementedException();
		protected virtual void DoAddDataItem(object dataItem) => throw new NotImplementedException();
		protected virtual void DoSetItem(int index, object item) => throw new NotImplementedException();
		protected virtual object DoGetItem(int index) => throw new NotImplementedException();

		protected virtual void OnEditProperty(EditPropertyEventArgs e) => EditProperty?.Invoke(this, e);
		protected virtual void OnNestedEvent(NestedEventArgs e) => NestedEvent?.Invoke(this, e);
		protected virtual void OnObjectModified(EventArgs e) => ObjectModified?.Invoke(this, e);
	}
}
