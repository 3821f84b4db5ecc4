using System;
using System.Collections.Generic;

/// <summary>
/// Extension methods for <see cref="IDictionary{TKey, TValue}"/> given key and object value.
/// </summary>
public static class _IDictionary_TKey_object_Extensions
{
    /// <summary>
    /// Combines an existing value represented as a delegate with a proposed new value represented as a delegate.
    /// </summary>
    /// <typeparam name="TKey">The type of the <see cref="IDictionary{TKey, TValue}"/> key.</typeparam>
    /// <typeparam name="TDelegate">The type of the delegate.</typeparam>
    /// <param name="This">The <see cref="IDictionary{TKey, TValue}"/> instance that this method extends.</param>
    /// <param name="key">The key to be processed.</param>
    /// <param name="value">The new value.</param>
    public static void DelegateAdd<TKey, TDelegate>(this IDictionary<TKey, object> This, TKey key, TDelegate value)
        where TDelegate : class
    {
        object existing;
        // A missing key leaves existing null, and Delegate.Combine with null returns the other
        // argument, so the first add stores value itself.
        This.TryGetValue(key, out existing);
        // A non-delegate stored value fails the cast, and combining delegates of different types
        // throws ArgumentException.
        TDelegate combinedDelegate = (TDelegate)(object)Delegate.Combine((Delegate)existing, (Delegate)(object)value);
        This[key] = combinedDelegate;
    }

    /// <summary>
    /// Removes a specific value represented in the form of a delegate from the existing value(s) represented in the form of a delegate.
    /// </summary>
    /// <typeparam name="TKey">The type of the <see cref="IDictionary{TKey, TValue}"/> key.</typeparam>
    /// <typeparam name="T">The type of the <see cref="IDictionary{TKey, TValue}"/> value.</typeparam>
    /// <param name="This">The <see cref="IDictionary{TKey, TValue}"/> instance that this method extends.</param>
    /// <param name="key">The key to be processed.</param>
    /// <param name="value">The value to be removed.</param>
    public static void DelegateRemove<TKey, T>(this IDictionary<TKey, object> This, TKey key, T value)
    {
        object existing;
        if (This.TryGetValue(key, out existing))
        {
            // Delegate.Remove drops the last matching occurrence; removing the only delegate
            // stores null and keeps the key.
            This[key] = Delegate.Remove((Delegate)existing, (Delegate)(object)value);
        }
    }

    /// <summary>
    /// Invokes the specified delegate.
    /// </summary>
    /// <typeparam name="TKey">The type of the <see cref="IDictionary{TKey, TValue}"/> key.</typeparam>
    /// <param name="This">The <see cref="IDictionary{TKey, TValue}"/> instance that this method extends.</param>
    /// <param name="key">The key to be processed.</param>
    /// <param name="args">The argument array passed to the delegate.</param>
    /// <returns>The value returned from the delegate invokation.</returns>
    public static object DelegateInvoke<TKey>(this IDictionary<TKey, object> This, TKey key, params object[] args)
    {
        object del;
        // The null check covers keys whose delegates were all removed.
        if (This.TryGetValue(key, out del) && del != null)
        {
            Delegate d = (Delegate)del;
            // For a multicast delegate the result is the last handler's return value, and handler
            // exceptions arrive wrapped in TargetInvocationException.
            return d.DynamicInvoke(args);
        }
        return null;
    }
}
