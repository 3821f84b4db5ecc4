/*
 * Wraps a collection so callers can count, search and enumerate it but not change it.
 */
using System.Collections;
using System.Collections.Generic;

namespace MisaZo.Interfaces {
    /// <summary> A read-only view of a collection. </summary>
    public class ReadCollection<T> : IReadOnlyCollection<T> {
        /// <summary>
        /// The source is held, not copied, so later changes to it show through this view.
        /// </summary>
        readonly ICollection<T> _source;

        public ReadCollection(ICollection<T> source) {
            _source = source;
        }

        public int Count => _source.Count;

        public bool Contains(T item) => _source.Contains(item);

        public IEnumerator<T> GetEnumerator() => _source.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
