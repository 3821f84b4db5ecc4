/*
 * Wrapper that holds a class value checked as non-null at construction, throwing
 * NullReferenceException for null, and converts implicitly back to T.
 */
using System;

namespace MisaZo.Types;

public class Required<T> where T : class
{
    public static implicit operator T(Required<T> required) => required.Value;

    public Required(T value)
    {
        T temp = value;
        if (value == null)
        {
            throw new NullReferenceException();
        }
        else
        {
            Value = temp;
        }
    }

    /// <summary>
    /// The private setter is assigned only in the constructor, so Value stays non-null for the
    /// object's lifetime.
    /// </summary>
    public T Value
    {
        get;
        private set;
    }
}
