using System;
using System.Collections.Generic;
using MisaZo.Helpers;

namespace MisaZo.Interfaces
{
	/// <summary> A destination of <see cref="LogHelper"/>'s entries; Idle is called when nothing was written for a while. </summary>
	public interface ILogger : IDisposable
	{
		/// <summary>
		/// Write takes one entry at a time; as an IDisposable, the logger can be closed.
		/// </summary>
		void Write(LogHelper.Entry entry);
		void Idle();
	}

	/// <summary> Adds data to every logged entry. </summary>
	public interface ILogDataProvider
	{
		IDictionary<string, object> GetData();
	}
}
