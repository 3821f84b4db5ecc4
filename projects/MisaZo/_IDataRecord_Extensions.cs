using System;
using System.Data;
using System.Globalization;

/// <summary>
/// Extension methods for <see cref="IDataRecord"/>: typed reads of a named column, DBNull read as null.
/// </summary>
public static class _IDataRecord_Extensions
{
	/// <summary> The value as <typeparamref name="T"/> (a tinyint, smallint or sql_variant converted), null for DBNull. </summary>
	public static T? G<T>(this IDataRecord This, string name) where T : struct => (T?)Get(This[name], typeof(T));

	/// <summary> The value as <typeparamref name="T"/>, null for DBNull. </summary>
	public static T GC<T>(this IDataRecord This, string name) where T : class => (T)Get(This[name], typeof(T));

	/// <summary> Whether the record has a column of this name. </summary>
	public static bool Contains(this IDataRecord This, string name)
	{
		// Names match ignoring case under the invariant culture; a record with no fields returns
		// false.
		for (int i = 0; i < This.FieldCount; i++)
			if (string.Equals(This.GetName(i), name, StringComparison.InvariantCultureIgnoreCase))
				return true;
		return false;
	}

	/// <summary>
	/// DBNull and null give null, a value already of the type is returned as is, and anything else
	/// is converted with invariant culture, throwing if it can't be.
	/// </summary>
	private static object Get(object value, Type type) =>
		value == null || value is DBNull ? null
		: type.IsInstanceOfType(value) ? value
		: Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
}
