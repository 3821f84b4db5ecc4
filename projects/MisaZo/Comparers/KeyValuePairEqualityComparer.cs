/*
 * Treats two key-value pairs as equal when both the keys and the values are equal under their
 * types' default comparers. The hash combines both parts, so equal pairs hash alike; the shared
 * One instance can be reused.
 */
using System.Collections.Generic;

namespace MisaZo.Comparers
{
	/// <summary> Compares key-value pairs by their keys and values. </summary>
	public class KeyValuePairEqualityComparer<TKey, TValue> : IEqualityComparer<KeyValuePair<TKey, TValue>>
	{
		public static readonly KeyValuePairEqualityComparer<TKey, TValue> One = new KeyValuePairEqualityComparer<TKey, TValue>();

		public bool Equals(KeyValuePair<TKey, TValue> x, KeyValuePair<TKey, TValue> y)
			=> EqualityComparer<TKey>.Default.Equals( x.Key, y.Key ) && EqualityComparer<TValue>.Default.Equals( x.Value, y.Value );

		public int GetHashCode(KeyValuePair<TKey, TValue> obj)
			=> EqualityComparer<TKey>.Default.GetHashCode( obj.Key ) ^ (obj.Value == null ? 0 : EqualityComparer<TValue>.Default.GetHashCode( obj.Value ));
	}
}
