using System;
using System.Linq;

namespace MisaZo.Types
{
  /// <summary>
  /// Wraps a value of T and records that a value was assigned. Provides an implicit cast from T.
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public struct Required<T>
  {
    /// <summary>
    /// Stays false in default(Required&lt;T&gt;), so an unassigned field differs from one assigned
    /// any value, even null.
    /// </summary>
    private bool hasValue;
    private T val;

    public Required(T item)
    {
      val = item;
      hasValue = true;
    }

    public static implicit operator Required<T>(T item)
    {
      return new Required<T>(item);
    }
  }

  class RequiredTest
  {
    private Required<Uri> _uri;

    private void foo(Required<Uri> uri)
    {

    }
  }
}
