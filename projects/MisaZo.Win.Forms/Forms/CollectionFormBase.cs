/*
 * A dialog for editing a collection, with a list box of items in the left panel of a split
 * container and an editor for the selected item in the right. Subclasses store the items and
 * supply the Do* methods, ItemContainer and TempCollection; this class drives the UI and calls
 * them with list box row indexes. Edit runs the cycle: load the working copy, fill the type UI and
 * list box, show the dialog modally, and save only on OK. Selecting one row clones its item and
 * offers it to listeners up the control tree, then to EditPropertyHelper, for editing in
 * ItemContainer; changes come back through SetItem. Adding and pasting raise cancelable events up
 * the tree before the collection changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MisaZo.Types;
using MisaZo.Win.Forms.Controls;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Forms;
using MisaZo.Win.Forms.Helpers;
using MisaZo.Win.Forms.Interfaces;
using MisaZo.Win.Helpers;
using MisaZo.Win.Settings;
using Type = System.Type;

namespace MisaZo.Win.Forms.Forms
{
	public class CollectionFormBase : ObjectEditFormBase
	{
		protected System.Windows.Forms.SplitContainer spl;
        protected ListBoxEx lb;
		protected System.Windows.Forms.ContextMenuStrip cmType;
		private System.Windows.Forms.ComboBox cmbFilterTypes;
		protected System.Windows.Forms.Button btnRemove;
		protected System.Windows.Forms.Button btnAdd;

		private System.ComponentModel.IContainer components;

		/// <summary> The name under which NestedEvent asks for the properties that an item's editor leaves out (<see cref="ExcludedPropertiesEventArgs"/>). </summary>
		public const string ExcludedPropertiesNeeded = nameof(ExcludedPropertiesNeeded);

		/// <summary> Raised before an item, or a property of it, is edited (RaiseEventUpTree calls OnEditProperty): a handler may edit it itself. </summary>
		public event EventHandler<EditPropertyEventArgs> EditProperty;

		protected virtual void OnEditProperty(EditPropertyEventArgs e) => EditProperty?.Invoke(this, e);

		protected CollectionFormBase()
		{
			this.InitializeComponent();
		}

		#region SetState, SaveState

		public override void SetState(object state)
		{
			base.SetState(state);
			// Expects the CollectionFormState that SaveState produces; a null width keeps the
			// designer's splitter distance.
			var wndState = (CollectionFormState)state;
			if (wndState.ListBoxWidth != null) this.spl.SplitterDistance = wndState.ListBoxWidth.Value;
		}

		public override void SaveState(ref object state)
		{
			// When state is null or of another type, a new CollectionFormState replaces it before
			// base.SaveState runs, so the base settings and the list box width land in the same
			// object.
			var wndState = state as CollectionFormState; if (wndState == null) state = wndState = new CollectionFormState();
			base.SaveState(ref state);
			wndState.ListBoxWidth = this.spl.SplitterDistance;
		}

		#endregion


		#region Properties

		protected Type TypeFilter
		{
			// The combo's first entry is the string "All", which is not a Type, so it yields null,
			// meaning no filter.
			get { return this.cmbFilterTypes.SelectedItem as Type; }
		}

		#region ItemContainer

		/// <summary>
		/// Panel that hosts the selected item's editor; subclasses must override it, because the
		/// base getter throws.
		/// </summary>
		protected virtual Control ItemContainer
		{
			get { throw new NotImplementedException(); }
		}

		#endregion

		#region TempCollection

		/// <summary>
		/// Collection passed with the ItemAdding and ItemPasting events; like ItemContainer, it
		/// must be overridden.
		/// </summary>
		protected virtual IEnumerable TempCollection
		{
			get { throw new NotImplementedException(); }
		}

		#endregion



		#endregion

		#region Methods

		#region UpdateRemoveButton

        protected void UpdateRemoveButton()
		{
            this.btnRemove.Enabled = this.lb.SelectedItems.Count > 0;
		}

		#endregion

		#region Edit

		/// <summary>
		/// load fills the subclass's working copy and must run before PopulateListBox reads it;
		/// save runs only when the dialog closes with OK. ItemContainer is cleared after the dialog
		/// closes either way, so the editor controls of the last selection are removed.
		/// </summary>
		protected virtual bool Edit(Type baseType, Action load, Action save)
		{
			load();
			SetBaseType(baseType);
			PopulateListBox();
			UpdateRemoveButton();
			DialogResult result = ShowDialog();
			ItemContainer.Controls.Clear();
			if (result == DialogResult.OK)
			{
				save();
				return true;
			}
			return false;
		}

		#endregion

		#region SetTypesUI

		protected override void SetTypesUI(IEnumerable<Type> types)
		{
			this.cmType.Items.Clear();
			this.cmbFilterTypes.Items.Clear();
			this.cmbFilterTypes.Items.Add("All");
			var typeList = new List<Type>(types);
			// Places a subclass after its base class and otherwise sorts by Name: a base Shape and
			// its subclass Circle give Shape, Circle, while unrelated Box and Arrow give Arrow,
			// Box.
			typeList.Sort(
				(x, y) => x.IsSubclassOf(y)
					          ? 1
					          : y.IsSubclassOf(x) ? -1 : x.Name.CompareTo(y.Name));
			foreach (var t in typeList)
			{
				this.cmType.Items.Add(new ToolStripMenuItem(t.Name) { Tag = t });
				this.cmbFilterTypes.Items.Add(t);
			}

			// The handler is detached while "All" is selected, so resetting the filter doesn't
			// call PopulateListBox from here.
			this.cmbFilterTypes.SelectedIndexChanged -= this.cmbFilterTypes_SelectedIndexChanged;
			this.cmbFilterTypes.SelectedIndex = 0;
			this.cmbFilterTypes.SelectedIndexChanged += this.cmbFilterTypes_SelectedIndexChanged;

			this.btnAdd.Enabled = types.Any();
		}

		#endregion

		#region CreateNew

		protected virtual void CreateNew(ToolStripItem toolStripItem)
		{
			var dataItem = DoCreateNew(toolStripItem);
			// An ItemAdding handler can set Cancel to drop the new item before it reaches the
			// collection.
			var eventArgs = new ItemEventArgs(TempCollection, dataItem);

			this.RaiseEventUpTree("ItemAdding", eventArgs);
			if (eventArgs.Cancel) return;

			this.AddDataItem(dataItem);
			this.lb.SelectedIndices.Clear();
			// Selecting the last row raises SelectedIndexChanged, which opens that row's editor
			// through UpdateEdit.
			this.lb.SelectedIndex = this.lb.Items.Count - 1;
		}

        private void AddDataItem(object dataItem)
        {
            // The data item is stored first, so a subclass's row mapping (as in CollectionForm)
            // already covers the new row when it appears in the list box.
            this.DoAddDataItem(dataItem);
            this.lb.AddItem(this.GetListBoxItemFromDataItem(dataItem));
        }

		#endregion

		#region Remove

		private void RemoveSelected()
		{
			// The editor is cleared first because it may be showing one of the items about to be
			// removed.
			this.ItemContainer.Controls.Clear();
            if (this.lb.SelectedIndices.Count > 0)
			{
                var count = this.lb.Items.Count;
                var bottomIndex = this.lb.SelectedIndices[this.lb.SelectedIndices.Count - 1];
                // Rows are removed from the highest selected index down, so lower indexes stay
                // valid, and each removed row leaves SelectedIndices. DoRemove runs before the row
                // is removed because it translates that same row index.
                while (this.lb.SelectedIndices.Count > 0)
				{
                    this.DoRemove(this.lb.SelectedIndices[this.lb.SelectedIndices.Count - 1]);
                    this.lb.Items.RemoveAt(this.lb.SelectedIndices[this.lb.SelectedIndices.Count - 1]);
				}
                if (this.lb.Items.Count > 0)
				{
                    // Selects the row after the last removed one. Example: 5 rows with rows 1 and
                    // 3 selected leave 3 rows, and 3 + 3 - 5 + 1 = 2 is the former row 4; removing
                    // only row 4 gives 4 + 4 - 5 + 1 = 4, capped to 3.
                    this.lb.SelectedIndex = Math.Min(bottomIndex + this.lb.Items.Count - count + 1, this.lb.Items.Count - 1);
				}
				this.UpdateRemoveButton();
			}
		}

		#endregion

		#region Cut, Copy, Paste

		private void CutSelected()
		{
			this.CopySelected();
			this.RemoveSelected();
		}

        private void CopySelected()
        {
            var data = new ArrayList();
            foreach (var item in this.lb.GetSelectedItems())
            {
                data.Add(this.GetDataItemFromListBoxItem(item));
            }
            // One selected item is stored alone under "AnyObject"; otherwise the items go as an
            // ArrayList under "AnyObjects", which is an empty list when nothing is selected.
            if (data.Count == 1)
            {
				ClipboardHelper.SetData<ArrayList>("AnyObject", data[0]);
            }
            else
            {
				ClipboardHelper.SetData<ArrayList>("AnyObjects", data);
            }
        }

		private void Paste()
		{
			ArrayList items;
			object item;
			// The multi-item format is checked first; each pasted item gets its own ItemPasting
			// event, and a cancel skips only that item.
			if ((items = ClipboardHelper.GetData<ArrayList>("AnyObjects")) != null)
			{
				foreach (var dataItem in items)
				{
					var eventArgs = new ItemEventArgs(TempCollection, dataItem);

					this.RaiseEventUpTree("ItemPasting", eventArgs);
					if (eventArgs.Cancel)
						continue;
					this.AddDataItem(dataItem);
				}
			}
			else if ((item = ClipboardHelper.GetData<object>("AnyObject")) != null)
			{
				var eventArgs = new ItemEventArgs(this.TempCollection, item);

				this.RaiseEventUpTree("ItemPasting", eventArgs);
				if (eventArgs.Cancel)
					return;
				this.AddDataItem(item);
			}
		}

		#endregion

		protected void RefreshListBox()
		{
            // SelectedIndexChanged is unhooked during the refresh so that any change it raises
            // doesn't run UpdateEdit, which would clear and rebuild the item editor.
            this.lb.SelectedIndexChanged -= this.lb_SelectedIndexChanged;
            this.lb.RefreshItems();
            this.lb.SelectedIndexChanged += this.lb_SelectedIndexChanged;
		}

		/// <summary>
		/// Called by the setter that Select hands to the editor; the handler is unhooked so that
		/// writing the value back doesn't rebuild the editor in use.
		/// </summary>
		protected void SetItem(int index, object value)
		{
            this.lb.SelectedIndexChanged -= this.lb_SelectedIndexChanged;
			this.DoSetItem(index, value);
            this.lb.RefreshItem(index);
            this.lb.SelectedIndexChanged += this.lb_SelectedIndexChanged;
		}

		/// <summary>
		/// Maps a list box row object to the stored item, and the next method maps back; by default
		/// both are the same object.
		/// </summary>
		protected virtual object GetDataItemFromListBoxItem(object lbItem)
		{
			return lbItem;
		}

		protected virtual object GetListBoxItemFromDataItem(object dataItem)
		{
			return dataItem;
		}

		protected virtual void UpdateEdit()
		{
			this.ItemContainer.Controls.Clear();
            // An editor is shown only when exactly one row is selected; with none or several, the
            // panel stays empty.
            if (this.lb.SelectedItems.Count == 1)
			{
                this.Select(this.lb.SelectedIndex);
			}
		}

		protected virtual void Select(int index)
		{
			var value = this.DoGetItem(index);
			// The editor works on a clone; changes reach the collection only through the setter,
			// which is null when the form is ReadOnly.
			value = CloneValue(value);
            var eventArgs = new EditPropertyEventArgs(this, null, this.ItemContainer, null, null, BaseType, value,
				this.ReadOnly ? null : new Action<object>(v => this.SetItem(index, v)));
			// Listeners up the control tree see the request first, then TryEditProperty runs with
			// the same args.
			this.RaiseEventUpTree("EditProperty", eventArgs);
			EditPropertyHelper.TryEditProperty(eventArgs);
		}		

		#region virtuals

		/// <summary>
		/// Each Do* method below takes list box row indexes and must be overridden; the base
		/// versions throw.
		/// </summary>
		protected virtual object DoCreateNew(ToolStripItem toolStripItem)
		{
			throw new NotImplementedException();
		}

		protected virtual void DoRemove(int index)
		{
			throw new NotImplementedException();
		}

		protected virtual void PopulateListBox()
		{
			throw new NotImplementedException();
		}

		protected virtual void DoAddDataItem(object dataItem)
		{
			throw new NotImplementedException();
		}

		protected virtual void DoSetItem(int index, object item)
		{
			throw new NotImplementedException();
		}

		protected virtual object DoGetItem(int index)
		{
			throw new NotImplementedException();
		}

		#endregion

		#endregion

		#region Event Handlers

		#region btnAdd_Click

		private void btnAdd_Click(object sender, EventArgs e)
		{
			// With a single creatable type, the item is created at once; otherwise the type menu
			// opens just below the Add button.
			if (this.cmType.Items.Count == 1)
			{
				this.CreateNew(this.cmType.Items[0]);
			}
			else
			{
				this.cmType.Show(this, new Point(this.btnAdd.Left, this.btnAdd.Bottom + 1));
			}
		}

		#endregion

		#region btnRemove_Click

		private void btnRemove_Click(object sender, EventArgs e)
		{
			this.RemoveSelected();
		}

		#endregion

		#region cmType_ItemClicked

		private void cmType_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			this.CreateNew(e.ClickedItem);
		}

		#endregion

		#region cmbFilterTypes_SelectedIndexChanged

		private void cmbFilterTypes_SelectedIndexChanged(object sender, EventArgs e)
		{
			PopulateListBox();
		}

		#endregion

		#region lb_SelectedIndexChanged

		protected void lb_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateEdit();
			UpdateRemoveButton();
		}

		private void lb_ItemTextNeeded(object sender, ItemTextEventArgs e)
		{
			// Row text is requested from listeners up the control tree under the name
			// CollectionListBoxItemTextNeeded.
			this.RaiseEventUpTree("CollectionListBoxItemTextNeeded", e);
		}

		private void lb_MouseDoubleClick(object sender, MouseEventArgs e)
		{
		}

		#endregion


		#region ProcessCmdKey

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
            // Shortcuts apply only while the list box or the Add or Remove button has focus, so
            // the same keys keep their usual meaning inside the item editor; returning true marks
            // the key as handled.
            if ((this.lb.Focused || this.btnAdd.Focused || this.btnRemove.Focused))
			{
				var ctrlPressed = (keyData & Keys.Control) == Keys.Control;
				switch (keyData & Keys.KeyCode)
				{
					// Delete needs no Ctrl and acts whatever modifiers are held.
					case Keys.Delete:
						this.RemoveSelected();
						return true;
					case Keys.X:
						if (ctrlPressed)
						{
							this.CutSelected();
							return true;
						}
						break;
					case Keys.C:
						if (ctrlPressed)
						{
							this.CopySelected();
							return true;
						}
						break;
					case Keys.V:
						if (ctrlPressed)
						{
							this.Paste();
							return true;
						}
						break;
				}
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}
		#endregion

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion
		#region InitializeComponent

		/// <summary>
		/// Designer layout; the sample rows put in lb are cleared by a subclass's PopulateListBox,
		/// as in CollectionForm.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.spl = new System.Windows.Forms.SplitContainer();
            this.cmbFilterTypes = new System.Windows.Forms.ComboBox();
            this.lb = new MisaZo.Win.Forms.Controls.ListBoxEx();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnAdd = new System.Windows.Forms.Button();
            this.cmType = new System.Windows.Forms.ContextMenuStrip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.spl)).BeginInit();
            this.spl.Panel1.SuspendLayout();
            this.spl.SuspendLayout();
            this.SuspendLayout();
            // 
            // spl
            // 
            this.spl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.spl.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.spl.Location = new System.Drawing.Point(12, 12);
            this.spl.Name = "spl";
            // 
            // spl.Panel1
            // 
            this.spl.Panel1.Controls.Add(this.cmbFilterTypes);
            this.spl.Panel1.Controls.Add(this.lb);
            this.spl.Size = new System.Drawing.Size(468, 420);
            this.spl.SplitterDistance = 159;
            this.spl.TabIndex = 3;
            // 
            // cmbFilterTypes
            // 
            this.cmbFilterTypes.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbFilterTypes.DisplayMember = "Name";
            this.cmbFilterTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbFilterTypes.FormattingEnabled = true;
            this.cmbFilterTypes.Location = new System.Drawing.Point(0, 0);
            this.cmbFilterTypes.Name = "cmbFilterTypes";
            this.cmbFilterTypes.Size = new System.Drawing.Size(159, 21);
            this.cmbFilterTypes.TabIndex = 1;
            this.cmbFilterTypes.SelectedIndexChanged += new System.EventHandler(this.cmbFilterTypes_SelectedIndexChanged);
            // 
            // lb
            // 
            this.lb.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lb.DisplayMemberEx = null;
            this.lb.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.lb.FormattingEnabled = true;
            this.lb.IntegralHeight = false;
            this.lb.ItemHeight = 30;
            this.lb.Items.AddRange(new object[] {
            "Preceded by bla bla blabl abl balablablabla bla bla blabl abl balablablabla",
            "Preceded by bla bla blabl abl balablablabla bla bla blabl abl balablablabla",
            "Preceded by bla bla blabl abl balablablabla bla bla blabl abl balablablabla",
            "Preceded by bla bla blabl abl balablablabla bla bla blabl abl balablablabla",
            "Preceded by bla bla blabl abl balablablabla bla bla blabl abl balablablabla",
            "Preceded by bla bla blabl abl balablablabla bla bla blabl abl balablablabla",
            "Preceded by bla bla blabl abl balablablabla bla bla blabl abl balablablabla",
            "Preceded by bla bla blabl abl balablablabla bla bla blabl abl balablablabla"});
            this.lb.Location = new System.Drawing.Point(0, 27);
            this.lb.MaxItemHeight = 48;
            this.lb.Name = "lb";
            this.lb.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lb.Size = new System.Drawing.Size(159, 393);
            this.lb.TabIndex = 2;
            this.lb.TextWrapped = true;
            this.lb.ItemTextNeeded += new System.EventHandler<MisaZo.Win.Forms.Events.ItemTextEventArgs>(this.lb_ItemTextNeeded);
            this.lb.SelectedIndexChanged += new System.EventHandler(this.lb_SelectedIndexChanged);
            this.lb.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lb_MouseDoubleClick);
            // 
            // btnRemove
            // 
            this.btnRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnRemove.Location = new System.Drawing.Point(93, 438);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(75, 23);
            this.btnRemove.TabIndex = 12;
            this.btnRemove.Text = "&Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnAdd.Location = new System.Drawing.Point(12, 438);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(75, 23);
            this.btnAdd.TabIndex = 11;
            this.btnAdd.Text = "&Add";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // cmType
            // 
            this.cmType.Name = "cmType";
            this.cmType.Size = new System.Drawing.Size(61, 4);
            this.cmType.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.cmType_ItemClicked);
            // 
            // CollectionFormBase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(492, 473);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.spl);
            this.Name = "CollectionFormBase";
            this.Text = "BaseCollectionForm";
            this.Controls.SetChildIndex(this.btnCancel, 0);
            this.Controls.SetChildIndex(this.btnOk, 0);
            this.Controls.SetChildIndex(this.spl, 0);
            this.Controls.SetChildIndex(this.btnAdd, 0);
            this.Controls.SetChildIndex(this.btnRemove, 0);
            this.spl.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spl)).EndInit();
            this.spl.ResumeLayout(false);
            this.ResumeLayout(false);

		}

		#endregion

		#endregion
	}

	/// <summary>
	/// Window settings plus the splitter distance, which is the list box width; null means none was
	/// saved.
	/// </summary>
	class CollectionFormState : WindowSettings
	{
		public int? ListBoxWidth { get; set; }
	}
}
