/*
 * Pairs a list of included items with a list of excluded ones. It copies deeply or shallowly
 * depending on T, and its equality depends on order.
 */
namespace MisaZo.Types;

using System;
using System.Collections.Generic;
using System.Linq;

public class IncludeExcludeList<T> : ICloneable
{
  public IncludeExcludeList()
  {
    Included = new List<T>();
    Excluded = new List<T>();
  }

  public IncludeExcludeList(IncludeExcludeList<T> source)
  {
    // When T implements ICloneable every element is cloned. Otherwise only the lists are new and
    // elements are shared.
    if (typeof(ICloneable).IsAssignableFrom(typeof(T)))
    {
      Included = source.Included.Select(t => (T)((ICloneable)t).Clone()).ToList();
      Excluded = source.Excluded.Select(t => (T)((ICloneable)t).Clone()).ToList();
    }
    else
    {
      Included = new List<T>(source.Included);
      Excluded = new List<T>(source.Excluded);
    }
  }

  public IList<T> Included { get; set; }
  public IList<T> Excluded { get; set; }

  public object Clone() => new IncludeExcludeList<T>(this);

  public override bool Equals(object obj)
    => Equals(obj as IncludeExcludeList<T>);

  public virtual bool Equals(IncludeExcludeList<T> obj)
    => obj != null && Included.SequenceEqual(obj.Included) && Excluded.SequenceEqual(obj.Excluded);

  /// <summary>
  /// XORs the two lists' collection hashes.
  /// </summary>
  public override int GetHashCode() => Included.GetCollectionHashCode() ^ Excluded.GetCollectionHashCode();
}
