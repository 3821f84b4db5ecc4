using System;
using System.Collections.Generic;

/// <summary>
/// Extension methods for <see cref="Stack{T}"/>.
/// </summary>
public static class _Stack_T_Extensions
{
    /// <summary>
    /// Pops an item from the <see cref="Stack{T}"/>, creating a new item if the <see cref="Stack{T}"/> is empty.
    /// </summary>
    /// <typeparam name="T">The stack item type.</typeparam>
    /// <param name="This">The <see cref="Stack{T}"/> instance that this method extends.</param>
    /// <param name="initialize">An optional delegate initializing a newly created item.</param>
    /// <returns>The popped item.</returns>
    public static T PopOrCreate<T>(this Stack<T> This, Action<T> initialize = null)
        where T : new()
    {
        // A popped item is returned as it is; initialize runs only on newly created items.
        if (This.Count > 0)
        {
            return This.Pop();
        }

        T t = new T();
        if (initialize != null)
            initialize(t);

        return t;
    }

    /// <summary>
    /// Peeks the top element in the <see cref="Stack{T}"/>, returning a default if the <see cref="Stack{T}"/> is empty.
    /// </summary>
    /// <typeparam name="T">The stack item type.</typeparam>
    /// <param name="This">The <see cref="Stack{T}"/> instance that this method extends.</param>
    /// <returns>The item or <see cref="Nullable{T}"/> with a value of false.</returns>
    public static T? PeekOrDefaultStruct<T>(this Stack<T> This)
        where T : struct
    {
        // Nullable separates an empty stack from a stored default such as 0.
        if (This.Count > 0)
            return This.Peek();
        else
            return default(T?);
    }

    /// <summary>
    /// Peeks the top element in the <see cref="Stack{T}"/>, returning a default if the <see cref="Stack{T}"/> is empty.
    /// </summary>
    /// <typeparam name="T">The stack item type.</typeparam>
    /// <param name="This">The <see cref="Stack{T}"/> instance that this method extends.</param>
    /// <returns>The item or the default value of <typeparamref name="T"/>.</returns>
    public static T PeekOrDefault<T>(this Stack<T> This)
    {
        // For value types an empty stack returns default(T), for example 0, which cannot be told
        // apart from a stored 0.
        if (This.Count > 0)
            return This.Peek();
        else
            return default(T);
    }
}
