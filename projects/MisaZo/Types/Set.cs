/*
 * Extends HashSet with the non-generic IList and ICollection interfaces, forwarding membership
 * operations to the set and throwing NotSupportedException for every index-based member.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MisaZo.Types
{
	public class Set<T> : HashSet<T>, IList, ICollection
	{
		object IList.this[int index] { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		bool IList.IsReadOnly => false;
		bool IList.IsFixedSize => false;

		int ICollection.Count => Count;

		object ICollection.SyncRoot => this;

		bool ICollection.IsSynchronized => false;

		int IList.Add(object value)
		{
			Add((T)value);
			// Returns 0 whatever the position, as the set has no indices.
			return 0;
		}

		void IList.Clear()
		{
			Clear();
		}

		bool IList.Contains(object value)
		{
			return Contains((T)value);
		}

		void ICollection.CopyTo(Array array, int index)
		{
			// The array must be a T[]; any other array type fails the cast.
			CopyTo((T[])array, index);
		}

		int IList.IndexOf(object value)
		{
			throw new NotSupportedException();
		}

		void IList.Insert(int index, object value)
		{
			throw new NotSupportedException();
		}

		void IList.Remove(object value)
		{
			Remove((T)value);
		}

		void IList.RemoveAt(int index)
		{
			throw new NotSupportedException();
		}
	}
}
