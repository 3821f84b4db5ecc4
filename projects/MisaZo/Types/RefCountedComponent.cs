using System;
using System.Collections.Generic;
using System.Linq;

namespace MisaZo.Types
{
	/// <summary>
	/// Represents a shared resource that initializes itself when referenced by the first consumer,
	/// and disposes itself when not referenced by any consumers.
	/// </summary>
	/// <typeparam name="TRef">The type used to refer to consumers.</typeparam>
	public class RefCountedComponent<TRef>
	{
		private readonly Action _create;
		private readonly Action _dispose;
		/// <summary>
		/// Consumers are matched by object identity, not by their own Equals. Every hash is 0, so
		/// each lookup compares against every stored reference.
		/// </summary>
		private readonly HashSet<TRef> _references = new HashSet<TRef>(new Comparers.DelegateEqualityComparer<TRef>((x, y) => ReferenceEquals(x, y), x => 0));

		/// <summary>
		/// Initializes a new instance of the <see cref="RefCountedComponent{TRef}"/> class.
		/// </summary>
		/// <param name="create">The Create method.</param>
		/// <param name="dispose">The Dispose method</param>
		public RefCountedComponent(Action create, Action dispose)
		{
			_create = create;
			_dispose = dispose;
		}

		/// <summary>
		/// Adds a reference.
		/// </summary>
		/// <param name="reference">The reference.</param>
		public void Add(TRef reference)
		{
			// Create runs only on the first reference, before it is stored. Adding the same
			// reference twice counts once.
			if (_references.Count == 0) _create();
			_references.Add(reference);
		}

		/// <summary>
		/// Removes a reference.
		/// </summary>
		/// <param name="reference">The reference.</param>
		public void Remove(TRef reference)
		{
			// Dispose runs only when a stored reference was actually removed and none remain.
			// Removing an unknown reference does nothing.
			if (_references.Remove(reference) && _references.Count == 0) _dispose();
		}

		/// <summary>
		/// Gets a list of all current references.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<TRef> GetList()
		{
			// Returns a copy, so callers can iterate while references change.
			return _references.ToList();
		}
	}
}
