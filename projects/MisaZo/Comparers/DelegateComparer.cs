/*
 * Adapts a Comparison delegate to a Comparer by forwarding both arguments of Compare to it.
 */
using System;
using System.Collections.Generic;

namespace MisaZo.Comparers
{
	public class DelegateComparer<T> : Comparer<T>
	{
		private readonly Comparison<T> _comparison;

		public DelegateComparer(Comparison<T> comparison)
		{
			_comparison = comparison;
		}

		public override int Compare(T x, T y) => _comparison( x, y );
	}
}
