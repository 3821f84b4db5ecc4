using System.Reflection;

/// <summary>
/// Extension methods for <see cref="PropertyInfo"/>.
/// </summary>
public static class _PropertyInfo_Extensions
{
	/// <summary> The property as the most base class that declares it declares it (for an override, the overridden one). </summary>
	public static PropertyInfo GetMostBaseDefinition(this PropertyInfo This)
	{
		// A set-only property has no getter, so the setter is used instead. Non-public accessors
		// count too.
		var accessor = This.GetGetMethod(true) ?? This.GetSetMethod(true);
		var baseType = accessor?.GetBaseDefinition().DeclaringType;
		// When the base type has several properties of this name, as overloaded indexers do,
		// GetProperty throws AmbiguousMatchException.
		return baseType == null || baseType == This.DeclaringType ? This : baseType.GetProperty(This.Name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic) ?? This;
	}
}
