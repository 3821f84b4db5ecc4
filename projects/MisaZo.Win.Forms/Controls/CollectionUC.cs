/*
 * Keeps a working copy of an IList in an ArrayList, which the base editor's add, remove and set
 * operations change. The original list is rewritten only by Save, which clears it and adds the
 * copied items back. While the base's type filter is set, the list box shows only items of exactly
 * that type, so list box indices are mapped to copy indices through ToItemIndex.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using MisaZo.Helpers;

namespace MisaZo.Win.Forms.Controls
{
	/// <summary> Edits the items of a list in place; <see cref="Save"/> writes them back into it. </summary>
	public class CollectionUC : CollectionUCBase
	{
		private readonly ArrayList _items = new ArrayList();
		private IList _selectedObject;

		public Type ItemBaseType
		{
			get => BaseType;
			set => BaseType = value;
		}

		public IList SelectedObject
		{
			get => _selectedObject;
			set
			{
				_selectedObject = value;
				_items.Clear();
				if (value != null)
					_items.AddRange(value);
				PopulateListBox();
				UpdateRemoveButton();
			}
		}

		public override object CurrentObject => _items;

		protected override IEnumerable TempCollection => _items;

		public override void Save()
		{
			if (_selectedObject == null) return;
			_selectedObject.Clear();
			foreach (var item in _items)
				_selectedObject.Add(item);
		}

		protected override void PopulateListBox()
		{
			lb.Items.Clear();
			foreach (var item in _items)
				if (IsShown(item))
					lb.AddItem(item);
		}

		protected override object DoCreateNew(ToolStripItem toolStripItem)
		{
			var type = (Type)toolStripItem.Tag;
			// String has no parameterless constructor, so it starts as an empty string; every
			// other type goes to NewObjectHelper.Create.
			return type == typeof(string) ? "" : NewObjectHelper.Create(type);
		}

		protected override void DoAddDataItem(object dataItem) => _items.Add(dataItem);
		protected override void DoRemove(int index) => _items.RemoveAt(ToItemIndex(index));
		protected override object DoGetItem(int index) => _items[ToItemIndex(index)];

		/// <summary>
		/// The match is exact, so items of a subclass of the filter type are hidden.
		/// </summary>
		private bool IsShown(object item) => TypeFilter == null || item.GetType() == TypeFilter;

		/// <summary> The index in the items of the list box's item at this index. </summary>
		private int ToItemIndex(int index)
		{
			if (TypeFilter == null) return index;
			// Counts index down over shown items only; for example, items [A, B, A] filtered to A
			// map list index 1 to item index 2, and an index past the shown items gives -1.
			for (int i = 0; i < _items.Count; i++)
				if (IsShown(_items[i]) && index-- == 0)
					return i;
			return -1;
		}

		protected override void DoSetItem(int index, object item)
		{
			_items[ToItemIndex(index)] = item;
			lb.SetItem(index, item);
		}
	}
}
