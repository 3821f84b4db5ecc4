using System;
using System.Linq;

namespace MisaZo.Helpers
{
	public static class EnumHelper
	{
		public static T[] GetValues<T>() where T : struct => Enum.GetValues(typeof(T)).Cast<T>().ToArray();

		/// <summary>
		/// Throws when value names no member; the match is case-sensitive, and numeric strings are
		/// accepted too.
		/// </summary>
		public static T Parse<T>(string value) where T : struct => (T)Enum.Parse(typeof(T), value);
	}
}
