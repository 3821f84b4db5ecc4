/*
 * Copies any dictionary into a new Dictionary, cloning each non-default value through ICloneable;
 * keys are shared, not cloned.
 */
using System;
using System.Collections.Generic;

public static class _Objects_IDictionary_TKey_TValue_Extensions {

	public static Dictionary<TKey,TValue> Clone<TKey,TValue>(this IDictionary<TKey,TValue> This) where TValue : ICloneable {
		var d = new Dictionary<TKey,TValue>();
		foreach(var x in This)
			d.Add(x.Key, Equals(x.Value, default(TValue)) ? default(TValue) : (TValue) x.Value.Clone());
		return d;
	}

}
