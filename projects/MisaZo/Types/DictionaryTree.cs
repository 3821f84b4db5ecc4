/*
 * A tree node that is itself a dictionary from keys to child nodes and also carries its own Value.
 * The optional comparer decides how child keys match.
 */
namespace MisaZo.Types
{
  using System.Collections.Generic;
  using Interfaces;

  public class DictionaryTree<TKey, TValue> : Dictionary<TKey, IDictionaryTree<TKey, TValue>>, IDictionaryTree<TKey, TValue>
  {
    public DictionaryTree()
    {
    }

    public DictionaryTree(IEqualityComparer<TKey> keyComparer)
      : base(keyComparer)
    {
    }

    public TValue Value { get; set; }
  }
}
