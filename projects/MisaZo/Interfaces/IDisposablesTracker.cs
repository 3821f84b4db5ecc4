/*
 * Receives disposable objects to keep track of through Add.
 */
using System;

namespace MisaZo.Interfaces
{
	public interface IDisposablesTracker
	{
		void Add(IDisposable disposable);
	}
}
