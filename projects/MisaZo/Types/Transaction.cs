using System.Collections.Generic;
using MisaZo.Interfaces;

namespace MisaZo.Types
{
	/// <summary> A transaction that commits its children in the order they were added and rolls them back in reverse order. </summary>
	public class Transaction : ITransaction
	{
		private readonly List<ITransaction> _children = new List<ITransaction>();

		public IEnumerable<ITransaction> Children => _children;

		public void AddChild(ITransaction child) => _children.Add(child);

		public virtual void Commit()
		{
			// A child that throws stops the commit: the children after it are not committed, and
			// nothing is rolled back here.
			foreach (var child in _children)
				child.Commit();
		}

		public virtual void Rollback()
		{
			for (var i = _children.Count - 1; i >= 0; i--)
				_children[i].Rollback();
		}
	}
}
