/*
 * Edits a copy of a collection object in a dialog. Edit copies the items into the private _list,
 * and the inherited dialog edits that copy. Only on OK is the original cleared and refilled,
 * through its own Clear and Add methods found by reflection. The list box can show a type-filtered
 * subset, so _shown maps each list box row to its position in _list, and every row-based override
 * (DoGetItem, DoSetItem, DoRemove) translates through it. Moving items up or down works only while
 * no rows are hidden.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MisaZo.Enums;
using MisaZo.Helpers;
using MisaZo.Types;
using MisaZo.Win.Forms.Events;
using Type=System.Type;

namespace MisaZo.Win.Forms.Forms
{
	public class CollectionForm : CollectionFormBase
	{
		#region Designer Generator

		protected System.Windows.Forms.Button btnMoveUp;
		protected System.Windows.Forms.Button btnMoveDown;
		/// <summary>
		/// Working copy that the dialog edits; the caller's collection is not changed until OK.
		/// </summary>
		private readonly ArrayList _list = new ArrayList();
		private readonly List<int> _shown = new List<int>(); // the index in _list of each item of the list box, which shows only the type filter's items and those added since
		private System.ComponentModel.IContainer components;
		public CollectionForm()
		{
			this.InitializeComponent();
		}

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
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.btnMoveUp = new System.Windows.Forms.Button();
            this.btnMoveDown = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.spl)).BeginInit();
            this.spl.Panel1.SuspendLayout();
            this.spl.SuspendLayout();
            this.SuspendLayout();
            // 
            // spl
            // 
            this.spl.Size = new System.Drawing.Size(760, 508);
            this.spl.SplitterDistance = 224;
            // 
            // lb
            // 
            this.lb.Size = new System.Drawing.Size(224, 481);
            // 
            // btnRemove
            // 
            this.btnRemove.Location = new System.Drawing.Point(93, 526);
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(12, 526);
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(616, 526);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(697, 526);
            // 
            // btnMoveUp
            // 
            this.btnMoveUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnMoveUp.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnMoveUp.Location = new System.Drawing.Point(174, 526);
            this.btnMoveUp.Name = "btnMoveUp";
            this.btnMoveUp.Size = new System.Drawing.Size(23, 23);
            this.btnMoveUp.TabIndex = 13;
            this.btnMoveUp.Text = "▲";
            this.btnMoveUp.UseVisualStyleBackColor = true;
            this.btnMoveUp.Click += new System.EventHandler(this.btnMoveUp_Click);
            // 
            // btnMoveDown
            // 
            this.btnMoveDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnMoveDown.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnMoveDown.Location = new System.Drawing.Point(203, 526);
            this.btnMoveDown.Name = "btnMoveDown";
            this.btnMoveDown.Size = new System.Drawing.Size(23, 23);
            this.btnMoveDown.TabIndex = 14;
            this.btnMoveDown.Text = "▼";
            this.btnMoveDown.UseVisualStyleBackColor = true;
            this.btnMoveDown.Click += new System.EventHandler(this.btnMoveDown_Click);
            // 
            // CollectionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 561);
            this.Controls.Add(this.btnMoveUp);
            this.Controls.Add(this.btnMoveDown);
            this.Name = "CollectionForm";
            this.Text = "CollectionForm";
            this.Controls.SetChildIndex(this.btnCancel, 0);
            this.Controls.SetChildIndex(this.btnOk, 0);
            this.Controls.SetChildIndex(this.btnAdd, 0);
            this.Controls.SetChildIndex(this.btnRemove, 0);
            this.Controls.SetChildIndex(this.btnMoveDown, 0);
            this.Controls.SetChildIndex(this.btnMoveUp, 0);
            this.Controls.SetChildIndex(this.spl, 0);
            this.spl.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.spl)).EndInit();
            this.spl.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		#endregion
		#region Properties

		#region CurrentObject

		public override object CurrentObject
		{
			get { return this._list; }
		}

		#endregion

		#endregion
		#region Methods

		/// <summary>
		/// Clear and Add are looked up on the runtime type of list, so that type needs public
		/// methods with those names; Add is invoked once per item, in _list order.
		/// </summary>
		public virtual bool Edit(IEnumerable list, Type baseType = null)
		{
			return base.Edit(baseType, 
				() =>
				{
					this._list.Clear();
					foreach (var o in list)
						this._list.Add(o);
				}, 
				() =>
				{
					list.GetType().GetMethod("Clear").Invoke(list, null);
					var add = list.GetType().GetMethod("Add");
					foreach (var o in _list)
						add.Invoke(list, new[] { o });
				});
		}


		protected override Control ItemContainer
		{
			get { return this.spl.Panel2; }
		}

		protected override IEnumerable TempCollection
		{
			get { return this._list; }
		}

		protected override void PopulateListBox()
		{
			this.lb.Items.Clear();
			this._shown.Clear();
			// TypeFilter is matched by exact runtime type, so subclasses of the chosen type are
			// hidden; with "All" selected, TypeFilter is null and every item is shown.
			for (var i = 0; i < this._list.Count; i++)
				if (this.TypeFilter == null || this._list[i].GetType().Equals(this.TypeFilter))
				{
					this.lb.AddItem(this._list[i]);
					this._shown.Add(i);
				}
		}

		protected override object DoCreateNew(ToolStripItem toolStripItem)
		{
			var type = (Type)toolStripItem.Tag;
			// Strings get an empty string instead of going through NewObjectHelper.
			return type == typeof(string) ? "" : NewObjectHelper.Create(type);
		}

		protected override void DoAddDataItem(object dataItem)
		{
			// ArrayList.Add returns the new item's index, so the new row maps to the end of _list
			// even while a filter hides other items.
			this._shown.Add(this._list.Add(dataItem));
		}

		protected override void DoRemove(int index)
		{
			// Example: with _shown = [0, 2, 5], removing row 1 deletes _list[2] and leaves [0, 5];
			// the loop then makes it [0, 4], because the later items moved down by one.
			var listIndex = this._shown[index];
			this._list.RemoveAt(listIndex);
			this._shown.RemoveAt(index);
			for (var i = 0; i < this._shown.Count; i++)
				if (this._shown[i] > listIndex)
					this._shown[i]--;
		}

		protected override object DoGetItem(int index)
		{
			return this._list[this._shown[index]];
		}

		protected override void DoSetItem(int index, object item)
		{
			this._list[this._shown[index]] = item;
            this.lb.SetItem(index, item);
		}

		#region MoveItems

		private void MoveItems(Direction direction)
		{
			// Row indexes equal _list indexes only when the list box shows every item, so moving
			// is skipped while a filter hides any.
			if (this.lb.Items.Count == this._list.Count)
			{
				var indexes = this.lb.SelectedIndices.Cast<int>().ToList();

				foreach (var index in indexes)
				{
					// ItemMoving is raised for each selected row before anything moves, with its
					// current index and its target index.
					var eventArgs = new ItemMovingEventArgs(this._list, this._list[index], index, index + (int)direction);

					this.RaiseEventUpTree("ItemMoving", eventArgs);
				}
                this.lb.SelectedIndices.Clear();
				// The same shift is applied to _list and to the list box rows so they keep the
				// same order; the returned indexes are used to reselect the moved items.
				var newIndexes = LoopHelper.ShiftItems(direction, indexes, this._list.Count, i => this._list[i], (i,o) => this._list[i] = o);
				LoopHelper.ShiftItems(direction, indexes, this.lb.Items.Count, i => this.lb.Items[i], (i,o) => this.lb.Items[i] = o);
				foreach (var index in newIndexes)
                    this.lb.SelectedIndices.Add(index);
			}
		}

		#endregion

		#region Event Handlers

		private void btnMoveUp_Click(object sender, EventArgs e)
		{
			this.MoveItems(Direction.Backward);
		}

		private void btnMoveDown_Click(object sender, EventArgs e)
		{
			this.MoveItems(Direction.Forward);
		}

		/// <summary>
		/// Re-reads the row texts after an item edit without running UpdateEdit (see
		/// RefreshListBox).
		/// </summary>
		private void ucSingleObject_EditComplete(object sender, EventArgs e)
		{
			this.RefreshListBox();
		}

		private void ucSingleObject_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
		{
			this.RefreshListBox();
		}


		#endregion

		#endregion
	}
}
