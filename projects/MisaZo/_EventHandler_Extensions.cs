using System;
using MisaZo.Events;

/// <summary>
/// Extension methods for events that ask their handlers for a value.
/// </summary>
public static class _EventHandler_Extensions
{
	/// <summary> Raises the event; returns whether a handler gave a value, and that value. </summary>
	public static bool TryAcquireValue<TParameter, TValue>(this EventHandler<ParameterNeedValueEventArgs<TParameter, TValue>> This, TParameter parameter, out TValue value)
	{
		var e = new ParameterNeedValueEventArgs<TParameter, TValue>(parameter);
		// The sender is null, and all handlers share one args object. value is set even when no
		// handler handled the event, so check the result first.
		This?.Invoke(null, e);
		value = e.Value;
		return e.Handled;
	}
}
