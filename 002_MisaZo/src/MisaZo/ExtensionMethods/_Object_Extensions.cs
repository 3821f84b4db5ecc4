using System;

/// <summary>
/// Extension methods for any object.
/// </summary>
public static class _Object_Extensions
{
	public static T CastTo<T>(this object This) => (T)This;

	/// <summary> The result of <paramref name="func"/> on this object, or the default when it is null. </summary>
	public static TResult IfNotNull<T, TResult>(this T This, Func<T, TResult> func) where T : class
		=> This == null ? default : func(This);

	/// <summary> Null when this equals <paramref name="value"/>, else this. </summary>
	public static T NullIf<T>(this T This, T value) where T : class => Equals(This, value) ? null : This;
}
