using System;
using System.Collections.Generic;

namespace MisaZo.Types
{
	/// <summary> A browsing history: Goto adds a step after the current one (dropping the steps ahead), Back and Forward move along it. </summary>
	public class HistoryPath<T>
	{
		private readonly List<T> _items = new List<T>();
		/// <summary>
		/// Always a valid position in _items. The list starts with one item and is never emptied,
		/// so Current does not throw.
		/// </summary>
		private int _index;

		public HistoryPath(T initial)
		{
			_items.Add(initial);
		}

		public event EventHandler CurrentChanged;

		public T Current => _items[_index];

		public bool CanGoBack => _index > 0;

		public bool CanGoForward => _index < _items.Count - 1;

		/// <summary> Adds a step after the current one and makes it current; CurrentChanged is raised unless the caller is already there (raiseCurrentChanged false). </summary>
		public void Goto(T item, bool raiseCurrentChanged = true)
		{
			// Drops everything ahead of the current step. With 5 items and _index 2, items 3 and 4
			// go, the new item becomes index 3.
			_items.RemoveRange(_index + 1, _items.Count - _index - 1);
			_items.Add(item);
			_index++;
			if (raiseCurrentChanged) OnCurrentChanged(EventArgs.Empty);
		}

		/// <summary> Moves back to the previous step (to the nearest one that matches, when a predicate is given); false at the start. </summary>
		public bool Back(out T item, Func<T, bool> predicate = null) => Move(-1, out item, predicate);

		/// <summary> Moves forward to the next step (to the nearest one that matches, when a predicate is given); false at the end. </summary>
		public bool Forward(out T item, Func<T, bool> predicate = null) => Move(1, out item, predicate);

		private bool Move(int step, out T item, Func<T, bool> predicate)
		{
			// Skips steps the predicate rejects. If none matches, _index stays where it was, item
			// is default and no event is raised.
			for (var i = _index + step; i >= 0 && i < _items.Count; i += step)
			{
				if (predicate == null || predicate(_items[i]))
				{
					_index = i;
					item = _items[i];
					OnCurrentChanged(EventArgs.Empty);
					return true;
				}
			}
			item = default;
			return false;
		}

		protected virtual void OnCurrentChanged(EventArgs e) => CurrentChanged?.Invoke(this, e);
	}
}
