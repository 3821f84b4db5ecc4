/*
 * A tree node with child groups and entries; both lists exist from construction and are exposed
 * directly for editing.
 */
using System.Collections.Generic;

namespace MisaZo.Types
{
    public class EntryGroup<T>
    {
        private List<EntryGroup<T>> _subGroups = new List<EntryGroup<T>>();
        private List<T> _entries = new List<T>();

        public List<EntryGroup<T>> SubGroups { get { return _subGroups; } }
        public List<T> EntryIndexes { get { return _entries; } }
    }
}
