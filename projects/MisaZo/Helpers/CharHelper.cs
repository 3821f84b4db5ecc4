/*
 * Compares single characters under a StringComparison and yields inclusive character ranges.
 */
using System;
using System.Collections.Generic;

namespace MisaZo.Helpers
{
	public static class CharHelper
	{
		public static bool Equals(char a, char b, StringComparison comparison)
			=> a == b || string.Compare(a.ToString(), b.ToString(), comparison) == 0;

		public static IEnumerable<char> Range(char start, char end)
		{
			// The counter is an int so the loop still ends when end is char.MaxValue.
			for (int c = start; c <= end; c++)
				yield return (char)c;
		}
	}
}
