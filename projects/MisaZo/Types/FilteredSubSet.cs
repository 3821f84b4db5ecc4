/*
 * Presents the items of an underlying list that satisfy a predicate as a live collection. Every
 * read fetches the full list through the getter and filters it again, so nothing is cached. Add
 * first runs makeToMatch so the item satisfies the filter, then appends it to the full list.
 * Remove and Clear delete from the full list. SingleItem gives a Ref over the first matching item;
 * setting it replaces all matches. IndexOf, Insert, RemoveAt and the indexer setter throw
 * NotSupportedException.
 */
namespace MisaZo.Types;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class FilteredSubSet<T> : IList<T>, IList
{
  private readonly Func<T, bool> _isMatch;
  private readonly Action<T> _makeToMatch;
  /// <summary>
  /// Used by Contains and Remove in place of default equality.
  /// </summary>
  private readonly Func<T, T, bool> _equals;

  private readonly Func<IList<T>> _getFullCollection;

  public static Ref<T> SingleItem(Func<IList<T>> getFullCollection, Func<T, bool> isMatch, Action<T> makeToMatch)
  {
    // Reading gives default when the collection getter returns null. Setting first removes every
    // match; assigning default adds nothing, which leaves no matching item.
    Ref<T> res = new Ref<T>(getValue: () => getFullCollection() == null ? default(T) : getFullCollection().FirstOrDefault(isMatch), setValue: item =>
    {
      ItemClear(getFullCollection, isMatch);
      if (!Equals(item, default(T)))
      {
        ItemAdd(getFullCollection, makeToMatch, item);
      }
    });

    return res;
  }

  public static Ref<T> SingleItem(IList<T> fullCollection, Func<T, bool> isMatch, Action<T> makeToMatch)
    => SingleItem(getFullCollection: () => fullCollection, isMatch: isMatch, makeToMatch: makeToMatch);

  public FilteredSubSet(Func<IList<T>> getFullCollection, Func<T, bool> isMatch, Action<T> makeToMatch, Func<T, T, bool> equals)
  {
    _getFullCollection = getFullCollection;
    _isMatch = isMatch;
    _makeToMatch = makeToMatch;
    _equals = equals;
  }

  public FilteredSubSet(IList<T> fullCollection, Func<T, bool> isMatch, Action<T> makeToMatch, Func<T, T, bool> equals)
    : this(getFullCollection: () => fullCollection, isMatch: isMatch, makeToMatch: makeToMatch, equals: equals)
  {
  }

  /// <summary>
  /// Scans the whole list on each call.
  /// </summary>
  public int Count => _getFullCollection().Count(_isMatch);

  public T this[int index]
  {
    // The index counts matching items only. For the full list [a, B, c, D] with matches B and D,
    // index 1 gives D.
    get => _getFullCollection().Where(_isMatch).ElementAt(index);
    set => throw new NotSupportedException();
  }
  bool IList.IsReadOnly => IsReadOnly;
  bool IList.IsFixedSize => false;
  int ICollection.Count => Count;
  object ICollection.SyncRoot => this;
  bool ICollection.IsSynchronized => false;
  object IList.this[int index] { get => this[index]; set => throw new NotSupportedException(); }
  public bool IsReadOnly => false;

  /// <summary>
  /// Does not check for duplicates.
  /// </summary>
  public void Add(T item)
  {
    ItemAdd(_getFullCollection, _makeToMatch, item);
  }

  public void Clear()
  {
    ItemClear(_getFullCollection, _isMatch);
  }

  public bool Contains(T item) => _getFullCollection().Any(r => _isMatch(r) && _equals(r, item));

  /// <summary>
  /// Copies a snapshot of the matching items.
  /// </summary>
  public void CopyTo(T[] array, int arrayIndex) => _getFullCollection().Where(_isMatch).ToArray().CopyTo(array, arrayIndex);

  /// <summary>
  /// Scans the full list in order and removes only the first item that both matches and equals
  /// item.
  /// </summary>
  public bool Remove(T item)
  {
    IList<T> fullCollection = _getFullCollection();
    for (int i = 0; i < fullCollection.Count; i++)
      if (_isMatch(fullCollection[i]) && _equals(fullCollection[i], item))
      {
        fullCollection.RemoveAt(i);
        return true;
      }
    return false;
  }

  public IEnumerator<T> GetEnumerator()
    => _getFullCollection().Where(_isMatch).GetEnumerator();

  public int IndexOf(T item)
  {
    throw new NotSupportedException();
  }

  public void Insert(int index, T item)
  {
    throw new NotSupportedException();
  }

  public void RemoveAt(int index)
  {
    throw new NotSupportedException();
  }

  private static void ItemAdd(Func<IList<T>> getFullCollection, Action<T> makeToMatch, T item)
  {
    // Called before the add, so the item already satisfies the filter when it enters the list.
    makeToMatch(item);
    getFullCollection().Add(item);
  }

  private static void ItemClear(Func<IList<T>> getFullCollection, Func<T, bool> isMatch)
  {
    IList<T> fullCollection = getFullCollection();
    for (int i = 0; i < fullCollection.Count; i++)
      if (isMatch(fullCollection[i]))
      {
        fullCollection.RemoveAt(i);
        // Steps back so the item shifted into slot i is tested too. Two adjacent matches are
        // therefore both removed.
        i--;
      }
  }

  int IList.Add(object value)
  {
    Add((T)value);
    // Always returns 0, not the item's position.
    return 0;
  }

  bool IList.Contains(object value) => Contains((T)value);

  void IList.Clear() => Clear();

  int IList.IndexOf(object value) => IndexOf((T)value);

  void IList.Insert(int index, object value) => Insert(index, (T)value);

  void IList.Remove(object value) => Remove((T)value);

  void IList.RemoveAt(int index) => RemoveAt(index);

  /// <summary>
  /// The array must really be a T[], or the cast throws InvalidCastException.
  /// </summary>
  void ICollection.CopyTo(Array array, int index) => CopyTo((T[])array, index);

  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
