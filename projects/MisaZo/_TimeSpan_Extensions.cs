using System;

/// <summary>
/// Extension methods for <see cref="TimeSpan"/>.
/// </summary>
public static class _TimeSpan_Extensions
{
	/// <summary>
	/// The product is truncated toward zero to whole ticks: 3 ticks times 0.5 gives 1 tick.
	/// </summary>
	public static TimeSpan Multiply(this TimeSpan This, double factor) => TimeSpan.FromTicks((long)(This.Ticks * factor));
}
