/*
 * Enumerates a source forward and backward by caching each item pulled from it in a list and
 * moving an index over that cache.
 */
using System.Collections.Generic;

namespace MisaZo.Types
{
	public class RewindingEnumerator<T>
	{
		readonly IEnumerable<T> _source;

		readonly IEnumerator<T> _enumerator;

		readonly List<T> _list = new List<T>();
		int _i = -1;

		public RewindingEnumerator(IEnumerable<T> source)
		{
			_source = source;
			_enumerator = _source.GetEnumerator();
		}

		/// <summary>
		/// Throws until MoveNext succeeds, since the index starts at -1.
		/// </summary>
		public T Current => _list[_i];

		public bool MoveNext()
		{
			if (_i < _list.Count - 1)
			{
				++_i;
				return true;
			}
			else if (_enumerator.MoveNext())
			{
				_list.Add(_enumerator.Current);
				++_i;
				return true;
			}
			else
			{
				return false;
			}
		}

		public bool MovePrevious()
		{
			if (_i > 0)
			{
				--_i;
				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
