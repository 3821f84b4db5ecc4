/*
 * A read-only list that can also report whether an item is present and where.
 */
using System.Collections.Generic;

namespace MisaZo.Interfaces {
    public interface IReadList<T> : IReadOnlyList<T> {
        bool Contains(T item);
        int IndexOf(T item);
    }
}
