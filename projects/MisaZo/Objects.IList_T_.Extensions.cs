/*
 * Produces new List<T> copies of a list, cloning each item through ICloneable, ICloneable<T> or a
 * supplied function.
 */
using System;
using System.Collections.Generic;
using MisaZo.Interfaces;

public static class _Objects_IList_T_Extensions {
	
	/// <summary>
	/// Order and count are kept. Items equal to default(T), such as null, are added as default
	/// without calling Clone.
	/// </summary>
	public static List<T> Clone_<T>(this IList<T> This) where T : ICloneable {
		var ret = new List<T>(This.Count);
		foreach(var i in This)
			if(!Equals(i, default(T))) ret.Add((T) i.Clone());
								  else ret.Add(default(T));
		return ret;
	}

	public static List<T> Clone<T>(this IList<T> This) where T : ICloneable<T> {
		var ret = new List<T>(This.Count);
		foreach(var i in This)
			if(!Equals(i, default(T))) ret.Add(i.Clone());
								  else ret.Add(default(T));
		return ret;
	}
	
	/// <summary>
	/// cloneItem is never called for default items; they are copied as default.
	/// </summary>
	public static List<T> Clone<T>(this IList<T> This, Func<T,T> cloneItem) {
		var ret = new List<T>(This.Count);
		foreach(var i in This)
			if(!Equals(i, default(T))) ret.Add(cloneItem(i));
								  else ret.Add(default(T));
		return ret;
	}

}
