/*
 * Keeps a list of items added through it and mirrors each add, insert and remove into a window of
 * an underlying list that starts at the given index, with negative indexes counting from the end.
 */
using System.Collections.Generic;

namespace MisaZo.Types
{
    /// <summary>
    /// <para>Wraps an existing collection, performing modifications inside its constructed range on the existing collection.</para>
    /// <para>Decreases performance when making modifications to or when accessing the original collection.</para>
    /// </summary>
    public class CollectionSubset<T> : ObservableList<T>
    {
        private readonly int _index;
        /// <summary>
        /// The difference between the current underlying count and this value is how many items
        /// this subset has placed there.
        /// </summary>
        private readonly int _originalCount;
        private readonly IList<T> _underlyingCollection;

        public CollectionSubset(IList<T> underlyingCollection, int index)
        {
            _underlyingCollection = underlyingCollection;
            _index = index;
            _originalCount = _underlyingCollection.Count;
        }

        public override void Add(T item)
        {
            base.Add(item);
            // Items go after the subset's earlier items: with _index 3 on a 10-item list, the
            // first Add lands at 3 and the second at 4; _index -1 places the window at the end.
            _underlyingCollection.Insert((_index >= 0)
                ? (_index + _underlyingCollection.Count - _originalCount)
                : (_underlyingCollection.Count + _index + 1), item);
        }

        public override void AddRange(IEnumerable<T> collection)
        {
            foreach (T item in collection)
                Add(item);
        }

        public override void Insert(int index, T item)
        {
            base.Insert(index, item);
            // base.Insert runs first, so this.Count includes the new item; with items at 3 and 4
            // (underlying count 12), Insert(0, x) gives 3+12-10-3+0+1 = 3.
            _underlyingCollection.Insert((_index >= 0)
                ? (_index + _underlyingCollection.Count - _originalCount - this.Count + index + 1)
                : (_underlyingCollection.Count + _index + 1 - this.Count + index + 1), item);
        }

        public override bool Remove(T item)
        {
            int index = IndexOf(item);
            if (index < 0)
                return false;
            // Removes from the underlying list first, while this.Count still includes the item.
            _underlyingCollection.RemoveAt((_index >= 0)
                ? (_index + _underlyingCollection.Count - _originalCount - this.Count + index)
                : (_underlyingCollection.Count + _index + 1 - this.Count + index));
            return base.Remove(item);
        }
    }
}
