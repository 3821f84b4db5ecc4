/*
 * Exposes a list of derived items TChild as IList<TBase>. It fetches the underlying list through
 * the getter on every call, so it follows whatever list the getter currently returns. Reads need
 * no check. Writes and lookups cast each TBase to TChild, so an item of another TBase subtype
 * throws InvalidCastException, while null passes.
 */
namespace MisaZo.Types;
using System;
using System.Collections;
using System.Collections.Generic;

public class ListWrapper<TBase, TChild> : IList<TBase> where TBase : class where TChild : class, TBase
{
  public ListWrapper(Func<IList<TChild>> getSource) => _getSource = getSource;

  private Func<IList<TChild>> _getSource;

  public int IndexOf(TBase item)
  {
    return _getSource().IndexOf((TChild)(object)item);
  }

  public void Insert(int index, TBase item)
  {
    _getSource().Insert(index, (TChild)(object)item);
  }

  public void RemoveAt(int index)
  {
    _getSource().RemoveAt(index);
  }

  public TBase this[int index]
  {
    get
    {
      return (TBase)(object)_getSource()[index];
    }
    set
    {
      _getSource()[index] = (TChild)(object)value;
    }
  }

  public void Add(TBase item)
  {
    _getSource().Add((TChild)(object)item);
  }

  public void Clear()
  {
    _getSource().Clear();
  }

  public bool Contains(TBase item)
  {
    return _getSource().Contains((TChild)(object)item);
  }

  public void CopyTo(TBase[] array, int arrayIndex)
  {
    // Copies one element at a time. The array needs room for Count items from arrayIndex on.
    IList<TChild> source = _getSource();
    for (int i = 0; i < source.Count; i++)
      array[arrayIndex + i] = source[i];
  }

  public int Count
  {
    get
    {
      return _getSource().Count;
    }
  }

  public bool IsReadOnly
  {
    get
    {
      return _getSource().IsReadOnly;
    }
  }

  public bool Remove(TBase item)
  {
    return _getSource().Remove((TChild)(object)item);
  }

  public IEnumerator<TBase> GetEnumerator()
  {
    // The IEnumerator<TChild> serves as IEnumerator<TBase> through covariance, allowed because
    // both are reference types.
    return _getSource().GetEnumerator();
  }

  IEnumerator IEnumerable.GetEnumerator()
  {
    return _getSource().GetEnumerator();
  }
}
