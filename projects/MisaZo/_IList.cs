public static class _IList_Extensions
{
	#region AddRange

	/// <summary>
	/// 	Adds the elements of the specified collection to the end of the <see cref="T:System.Collections.IList" />.
	/// </summary>
	/// <param name="This">
	/// 	The <see cref="T:System.Collections.IList" /> to which the objects should be added.
	/// </param>
	/// <param name="list">
	/// 	A <see cref="T:System.Collections.IEnumerable" /> of item to add</param>
	public static void AddRange(this System.Collections.IList This, System.Collections.IEnumerable list)
	{
		foreach (var item in list) This.Add( item );
	}
	#endregion AddRange

	#region Assign

	/// <summary> Makes the list hold the items of <paramref name="list"/> (in their order) instead of its own. </summary>
	public static void Assign(this System.Collections.IList This, System.Collections.IEnumerable list)
	{
		// Items are copied before clearing, so passing the list itself as the source keeps its
		// contents; clearing first would empty the source too. A null source just clears.
		var items = new System.Collections.ArrayList();
		if (list != null) foreach (var item in list) items.Add( item );
		This.Clear();
		This.AddRange( items );
	}
	#endregion Assign

	#region Ensure

	/// <summary>
	/// 	Adds <paramref name="item"/> to the collection if it doesn't exist already.
	/// </summary>
	/// <param name="This">The colletion.</param>
	/// <param name="item">The item that should exist in the collection.</param>
	public static void Ensure(this System.Collections.IList This, object item)
	{
		if (!This.Contains( item ))
			This.Add( item );
	}

	public static void EnsureRange(this System.Collections.IList This, System.Collections.IEnumerable collection)
	{
		// Seeding a set with the current items avoids scanning the list for each candidate, and a
		// repeated item in the collection is added only once.
		var items = new System.Collections.Generic.HashSet<object>();
		foreach (var item in This) items.Add( item );
		foreach (var item in collection)
			if (!items.Contains( item ))
			{
				items.Add( item );
				This.Add( item );
			}
	}
	#endregion Ensure

	#region GetOrDefault
	public static object GetOrDefault_(this System.Collections.IList This, int index)
	{
		// A negative or too-large index yields null instead of throwing.
		if (index >= 0 && index < This.Count)
			return This[index];
		return null;
	}
	#endregion GetOrDefault
}
