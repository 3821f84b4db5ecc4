using System.Collections.Generic;

/// <summary>
/// Extension methods for <see cref="IEnumerable{T}"/> of <see cref="KeyValuePair{TKey, TValue}"/>.
/// </summary>
public static class _IEnumerable_KeyValuePair_Extensions
{
    /// <summary>
    /// Converts this list to a <see cref="Dictionary{TKey, TValue}"/>.
    /// </summary>
    /// <typeparam name="K">Type of the dictionary key.</typeparam>
    /// <typeparam name="V">Type of the dictionary value.</typeparam>
    /// <param name="This">The <see cref="IEnumerable{T}"/> instance that this method extends.</param>
    /// <returns>A dictionary based on this list.</returns>
    public static Dictionary<K, V> ToDictionary<K, V>(this IEnumerable<KeyValuePair<K, V>> This)
    {
        Dictionary<K, V> dict = new Dictionary<K, V>();
        foreach (KeyValuePair<K, V> kvp in This)
        {
            // Add throws ArgumentException on a duplicate key, so the pairs must have distinct
            // keys under the default comparer.
            dict.Add(kvp.Key, kvp.Value);
        }

        return dict;
    }
}
