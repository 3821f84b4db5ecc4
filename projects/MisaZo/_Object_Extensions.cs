using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Extension methods for any object.
/// </summary>
public static class _Object_Extensions
{
	/// <summary>
	/// Throws InvalidCastException when the object is not a T. A null converts only to a reference
	/// or nullable type.
	/// </summary>
	public static T CastTo<T>(this object This) => (T)This;

	/// <summary> Whether this equals one of <paramref name="values"/>. </summary>
	public static bool In<T>(this T This, params T[] values) => Array.IndexOf(values, This) >= 0;

	/// <summary> The result of <paramref name="func"/> on this object, or the default when it is null. </summary>
	public static TResult IfNotNull<T, TResult>(this T This, Func<T, TResult> func) where T : class
		=> This == null ? default : func(This);

	/// <summary> Null when this equals <paramref name="value"/>, else this. </summary>
	public static T NullIf<T>(this T This, T value) where T : class => Equals(This, value) ? null : This;

	/// <summary> This object, then what <paramref name="getParent"/> gives for it, and so on while that is not null. </summary>
	public static IEnumerable<T> SelectUpTree<T>(this T This, Func<T, T> getParent) where T : class
	{
		// Lazy: getParent runs only as the sequence is enumerated. A cycle in the parent chain
		// never ends.
		for (var item = This; item != null; item = getParent(item))
			yield return item;
	}

	/// <summary> Handles the first raising of the named event only. </summary>
	public static void HandleOnce(this object This, string eventName, EventHandler handler)
	{
		// An unknown event name makes this null, and the delegate creation below then throws.
		var eventInfo = This.GetType().GetEvent(eventName);
		// Declared before the lambda so the lambda can remove this same delegate instance; it is
		// assigned just below.
		Delegate once = null;
		Action<object, EventArgs> invoke = (s, e) =>
		{
			// Removed before the handler runs, so a raise from inside the handler does not reach
			// it again.
			eventInfo.RemoveEventHandler(This, once);
			handler(s, e);
		};
		// Rebinds the lambda to the event's own delegate type. This works for handlers taking an
		// object and EventArgs or a subclass of it.
		once = Delegate.CreateDelegate(eventInfo.EventHandlerType, invoke.Target, invoke.Method);
		eventInfo.AddEventHandler(This, once);
	}

	/// <summary> The field, created (and initialized) first when it is still empty. </summary>
	public static T GetInitialized<T>(this object This, ref T field, Action<T> initialize = null) where T : new()
		=> MisaZo.Helpers.FlowHelper.GetInitialized(ref field, initialize);
}
