using System.Collections.Generic;

namespace MisaZo.Interfaces;

/// <summary>
/// A dictionary that is a tree. Each node has a value and key and also a collection of child nodes.
/// </summary>
/// <typeparam name="TKey">The key type used in each node to look up child nodes under that node.</typeparam>
/// <typeparam name="TValue">The type of the value of each node.</typeparam>
public interface IDictionaryTree<TKey, TValue> : IDictionary<TKey, IDictionaryTree<TKey, TValue>>
{
    /// <summary>
    /// Children are found by key through the inherited dictionary members; Value belongs to this
    /// node alone.
    /// </summary>
    TValue Value { get; set; }
}
