/*
 * Orders strings by walking both strings in step: letters are compared one character at a time,
 * and runs of digits are compared as whole numbers.
 */
using System;
using System.Collections.Generic;

namespace MisaZo.Comparers
{
	/// <summary> Compares strings so that runs of digits are compared by their numeric value ("a2" before "a10"). </summary>
	public class NumericStringComparer : IComparer<string>
	{
		public int Compare(string x, string y)
		{
			// Null sorts before any string, and two nulls are equal.
			if (x == null || y == null)
				return x == null ? (y == null ? 0 : -1) : 1;

			int i = 0, j = 0;
			while (i < x.Length && j < y.Length)
			{
				if (char.IsDigit( x[i] ) && char.IsDigit( y[j] ))
				{
					int si = i, sj = j;
					while (i < x.Length && char.IsDigit( x[i] )) i++;
					while (j < y.Length && char.IsDigit( y[j] )) j++;
					var a = x.Substring( si, i - si ).TrimStart( '0' );
					var b = y.Substring( sj, j - sj ).TrimStart( '0' );
					// Once leading zeros are stripped, a longer digit run is the larger number,
					// and runs of equal length compare digit by digit. For example, "12" sorts
					// after "9", and "007" ties with "7", so the walk goes on.
					var result = a.Length != b.Length ? a.Length.CompareTo( b.Length ) : string.CompareOrdinal( a, b );
					if (result != 0)
						return result;
				}
				else
				{
					var result = x[i].CompareTo( y[j] );
					if (result != 0)
						return result;
					i++;
					j++;
				}
			}
			// When one string runs out, the one with characters left sorts later. For example,
			// "a1" sorts before "a1b" because the remainders are 0 and 1.
			return (x.Length - i).CompareTo( y.Length - j );
		}
	}
}
