/*
 * Tree node that maps keys to child trees and holds its own value.
 */
using System.Collections.Generic;

namespace MisaZo.Interfaces
{
    public interface ITree<TKey, TValue> : IDictionary<TKey, ITree<TKey, TValue>>
    {
        TValue Value { get; set; }
    }
}
