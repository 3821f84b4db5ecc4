/*
 * Strips a DateTime's time of day and builds a Date from its year, month and day.
 */
using System;
using MisaZo.Types;

public static class _Objects_DateTime_Extensions_ {
	public static Date GetDate(this DateTime This) => new Date(This.Year, This.Month, This.Day);
}
