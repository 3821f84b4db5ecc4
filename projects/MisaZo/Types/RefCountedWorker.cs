using System;
using System.Collections.Generic;

namespace MisaZo.Types
{
	/// <summary>
	/// Represents a <see cref="WorkerBase"/> that is started by the first reference,
	/// and stopped when all references are removed.
	/// </summary>
	/// <typeparam name="TRef">The type used to refer to consumers.</typeparam>
	public abstract class RefCounterWorkerBase<TRef> : WorkerBase
	{
		readonly RefCountedComponent<TRef> _rcc;

		/// <summary>
		/// Initializes a new instance of the <see cref="RefCounterWorkerBase{TRef}"/> class.
		/// </summary>
		public RefCounterWorkerBase()
		{
			// The first Add starts the worker. The last Remove stops it, passing a 100 ms timeout
			// to Stop.
			_rcc = new RefCountedComponent<TRef>(() => Start(), () => Stop(TimeSpan.FromMilliseconds(100)));
		}

		/// <summary>
		/// Adds a reference.
		/// </summary>
		/// <param name="reference">The reference.</param>
		public void Add(TRef reference)
		{
			// Holding the lock keeps the empty check, the Start or Stop call and the set change
			// together, so concurrent callers cannot both see an empty set.
			lock (_rcc)
				_rcc.Add(reference);
		}

		/// <summary>
		/// Removes a reference.
		/// </summary>
		/// <param name="reference">The reference.</param>
		public void Remove(TRef reference)
		{
			lock (_rcc)
				_rcc.Remove(reference);
		}

		/// <summary>
		/// Performs an action for each reference.
		/// </summary>
		/// <param name="iteration">The iteration.</param>
		protected void ForEach(Action<TRef> iteration)
		{
			IEnumerable<TRef> references;
			// Only the copy is taken under the lock. Iteration runs outside it, so references
			// added or removed meanwhile are not seen.
			lock (_rcc)
				references = _rcc.GetList();
			foreach (var reference in references)
				iteration(reference);
		}
	}
}
