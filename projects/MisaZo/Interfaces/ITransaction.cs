/*
 * A transaction that holds child transactions and can commit or roll back.
 */
using System.Collections.Generic;

namespace MisaZo.Interfaces
{
	public interface ITransaction
	{
		IEnumerable<ITransaction> Children { get; }
		void AddChild(ITransaction child);
		void Commit();
		void Rollback();
	}
}
