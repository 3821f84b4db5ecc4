using System;

/// <summary>
/// Extension methods for <see cref="Enum"/>.
/// </summary>
public static class _Enum_Extensions
{
	/// <summary> The underlying number of the enum value, as <typeparamref name="T"/>. </summary>
	public static T ToValue<T>(this Enum This) => (T)Convert.ChangeType(This, typeof(T));
}
