/*
 * GetOrAdd shortcuts that create a new empty value when the key is absent, with a List for
 * IList-valued dictionaries. Under contention, the factory may run more than once, but only one
 * value is stored.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace MisaZo
{
    public static class _ConcurrentDictionary_TKey_TValue_Extensions
    {
        public static TValue GetOrAdd<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> This, TKey key) where TValue : new()
        {
            return This.GetOrAdd(key, x => new TValue());
        }

        public static IList<TValueItem> GetOrAdd<TKey, TValueItem>(this ConcurrentDictionary<TKey, IList<TValueItem>> This, TKey key)
        {
            return This.GetOrAdd(key, x => new List<TValueItem>());
        }
    }
}
