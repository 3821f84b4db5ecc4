/*
 * Describes a set of items by Mode plus a list, with + and - returning new collections and leaving
 * the operand unchanged. In OnlyIncluded mode, + adds to List and - removes from it. In any other
 * mode the list works the reverse way: + removes from it and - adds to it. Equality ignores order.
 */
namespace MisaZo.Types;

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

public class InclusionCollection<T>
{
  public static InclusionCollection<T> operator +(InclusionCollection<T> left, T right)
    => left + new[] { right };

  public static InclusionCollection<T> operator +(InclusionCollection<T> left, T[] right)
  {
    if (left.Mode == Enums.InclusionMode.OnlyIncluded)
    {
      // Concat may repeat items, but the constructor's HashSet drops the duplicates.
      return new InclusionCollection<T>(left.Mode, left.List.Concat(right).ToArray());
    }
    else
    {
      return new InclusionCollection<T>(left.Mode, left.List.Except(right).ToArray());
    }
  }

  public static InclusionCollection<T> operator -(InclusionCollection<T> left, T right)
    => left - new[] { right };

  public static InclusionCollection<T> operator -(InclusionCollection<T> left, T[] right)
  {
    if (left.Mode == Enums.InclusionMode.OnlyIncluded)
    {
      return new InclusionCollection<T>(left.Mode, left.List.Except(right).ToArray());
    }
    else
    {
      return new InclusionCollection<T>(left.Mode, left.List.Concat(right).ToArray());
    }
  }

  /// <summary>
  /// Mode keeps the enum's zero value, since the DefaultValue attribute does not assign anything.
  /// </summary>
  public InclusionCollection() => List = new HashSet<T>();
  public InclusionCollection(params T[] list)
    : this(Enums.InclusionMode.OnlyIncluded, list)
  {
  }
  public InclusionCollection(Enums.InclusionMode mode, params T[] list)
  {
    Mode = mode;
    List = new HashSet<T>(list);
  }
  public InclusionCollection(InclusionCollection<T> source)
  {
    // Copies the items into a new set so the two collections don't share one.
    List = new HashSet<T>(source.List);
    Mode = source.Mode;
  }

  [DefaultValue(Enums.InclusionMode.OnlyIncluded)]
  public Enums.InclusionMode Mode { get; set; }

  public ICollection<T> List { get; set; }

  public override bool Equals(object obj)
    => Equals(obj as InclusionCollection<T>);

  public virtual bool Equals(InclusionCollection<T> obj)
    => obj != null && new HashSet<T>(List).SetEquals(obj.List) && Mode == obj.Mode;

  /// <summary>
  /// XOR over the items doesn't depend on order, matching the set comparison. Null items add 0.
  /// </summary>
  public override int GetHashCode() => Mode.GetHashCode() ^ List.Aggregate(0, (hash, item) => hash ^ (item?.GetHashCode() ?? 0));
}
