using System;
using System.Collections.Generic;

namespace MisaZo.Comparers
{
	/// <summary> Equality comparer over an equality and a hash code delegate; its inherited Default is the type's default comparer. </summary>
	public class DelegateEqualityComparer<T> : EqualityComparer<T>
	{
		private readonly Func<T, T, bool> _equals;
		private readonly Func<T, int> _getHashCode;

		/// <summary>
		/// The two delegates must agree: values that equals reports as equal need the same hash
		/// from getHashCode, or hashed lookups miss them.
		/// </summary>
		public DelegateEqualityComparer(Func<T, T, bool> equals, Func<T, int> getHashCode)
		{
			_equals = equals;
			_getHashCode = getHashCode;
		}

		public override bool Equals(T x, T y) => _equals( x, y );

		public override int GetHashCode(T obj) => _getHashCode( obj );
	}
}
