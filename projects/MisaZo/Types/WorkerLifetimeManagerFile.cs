using System;

namespace MisaZo.Types
{
	/// <summary> Starts a worker and stops it when the process ends, so that it finishes its work (a logger flushes its files). </summary>
	public class WorkerLifetimeManagerFile
	{
		private readonly WorkerBase _worker;

		public WorkerLifetimeManagerFile(WorkerBase worker)
		{
			_worker = worker;
		}

		public void Start()
		{
			// Waits at most five seconds, so a stuck worker cannot hold up process exit.
			AppDomain.CurrentDomain.ProcessExit += (s, e) => _worker.Stop(TimeSpan.FromSeconds(5));
			_worker.Start();
		}
	}
}
