using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace MisaZo.Comparers
{
	/// <summary> Equal only when both are the same instance, whatever Equals the type overrides. </summary>
	public class ReferenceEqualityComparer<T> : IEqualityComparer<T>
		where T : class
	{
		public static readonly ReferenceEqualityComparer<T> Default = new ReferenceEqualityComparer<T>();

		public bool Equals(T x, T y) => ReferenceEquals( x, y );

		/// <summary>
		/// Uses the identity hash and ignores any GetHashCode override, so it stays consistent with
		/// ReferenceEquals.
		/// </summary>
		public int GetHashCode(T obj) => RuntimeHelpers.GetHashCode( obj );
	}
}
