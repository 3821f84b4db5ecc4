/*
 * Wraps a List<T> and raises ItemAdded and ItemRemoved, each with the item and its index. Every
 * change is made to the inner list before its event fires, so handlers see the updated list.
 * AddRange, Remove and Clear reduce to Add and RemoveAt, and the non-generic IList members cast
 * and forward to the typed ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MisaZo.Events;
using MisaZo.Interfaces;

namespace MisaZo.Types
{
	/// <summary> A list that raises ItemAdded and ItemRemoved for each item added, inserted, removed or cleared. </summary>
	public class ObservableList<T> : IObservableList<T>, IList
	{
		public class ItemEventArgs : ParameterEventArgs<T>
		{
			public ItemEventArgs(T item, int index) : base(item)
			{
				Index = index;
			}

			public int Index { get; }
		}

		private readonly List<T> _list = new List<T>();

		public event EventHandler<ItemEventArgs> ItemAdded;
		public event EventHandler<ItemEventArgs> ItemRemoved;

		public ObservableList() { }

		public ObservableList(IEnumerable<T> items) => AddRange(items);

		public T this[int index]
		{
			get => _list[index];
			set
			{
				var old = _list[index];
				_list[index] = value;
				// Replacing an item reports the old one as removed and the new one as added at the
				// same index; there is no separate replace event.
				OnItemRemoved(new ItemEventArgs(old, index));
				OnItemAdded(new ItemEventArgs(value, index));
			}
		}

		public int Count => _list.Count;
		public bool IsReadOnly => false;

		public virtual void Add(T item)
		{
			_list.Add(item);
			OnItemAdded(new ItemEventArgs(item, _list.Count - 1));
		}

		public virtual void AddRange(IEnumerable<T> collection)
		{
			// Each item raises its own ItemAdded; there is no single bulk event.
			foreach (var item in collection)
				Add(item);
		}

		public virtual void Insert(int index, T item)
		{
			_list.Insert(index, item);
			OnItemAdded(new ItemEventArgs(item, index));
		}

		public virtual bool Remove(T item)
		{
			// Only the first equal item is removed; when none is found the method returns false
			// and raises no event.
			var index = _list.IndexOf(item);
			if (index < 0)
				return false;
			RemoveAt(index);
			return true;
		}

		public void RemoveAt(int index)
		{
			var item = _list[index];
			_list.RemoveAt(index);
			OnItemRemoved(new ItemEventArgs(item, index));
		}

		public void Clear()
		{
			// Removing from the end keeps each event's index valid and shifts no items. For
			// example, a list of three raises ItemRemoved for indexes 2, 1 and 0.
			for (var i = _list.Count - 1; i >= 0; i--)
				RemoveAt(i);
		}

		public bool Contains(T item) => _list.Contains(item);
		public int IndexOf(T item) => _list.IndexOf(item);
		public void CopyTo(T[] array, int arrayIndex) => _list.CopyTo(array, arrayIndex);
		public IEnumerator<T> GetEnumerator() => _list.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		protected virtual void OnItemAdded(ItemEventArgs e) => ItemAdded?.Invoke(this, e);
		protected virtual void OnItemRemoved(ItemEventArgs e) => ItemRemoved?.Invoke(this, e);

		/// <summary>
		/// A value that is not a T throws from the cast.
		/// </summary>
		object IList.this[int index] { get => this[index]; set => this[index] = (T)value; }
		bool IList.IsFixedSize => false;
		bool ICollection.IsSynchronized => false;
		object ICollection.SyncRoot => _list;
		int IList.Add(object value) { Add((T)value); return _list.Count - 1; }
		/// <summary>
		/// Contains, IndexOf and Remove treat null or a value of another type as absent instead of
		/// throwing.
		/// </summary>
		bool IList.Contains(object value) => value is T t && Contains(t);
		int IList.IndexOf(object value) => value is T t ? IndexOf(t) : -1;
		void IList.Insert(int index, object value) => Insert(index, (T)value);
		void IList.Remove(object value) { if (value is T t) Remove(t); }
		void ICollection.CopyTo(Array array, int index) => ((ICollection)_list).CopyTo(array, index);
	}
}
