using System.Collections.Generic;
using System;
using System.Runtime.CompilerServices;
public static class _IDictionary_TKey_TValue_Extensions
{
    /// <summary>
    ///     Performs a deep clone of a dictionary.
    /// </summary>
    /// <typeparam name="TKey">The type of the dictionary's Key.</typeparam>
    /// <typeparam name="TValue">
    ///     The type of the dictionary's Value. This must support the ICloneable interface.
    /// </typeparam>
    /// <param name="This">The dictionary to clone.</param>
    public static Dictionary<TKey, TValue> Clone<TKey, TValue>(this IDictionary<TKey, TValue> This) where TValue : ICloneable
    {
        // Uses the default key comparer; keys distinct only under the source's comparer make Add
        // throw.
        var ret = new Dictionary<TKey, TValue>();
        // Keys are shared; default-valued entries skip Clone.
        foreach (KeyValuePair<TKey, TValue> kvp in This)
            ret.Add(kvp.Key, !object.Equals(kvp.Value, default(TValue)) ? (TValue)kvp.Value.Clone() : default(TValue));
        return ret;
    }
}
