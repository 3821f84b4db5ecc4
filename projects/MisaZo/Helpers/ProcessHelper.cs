using System.Diagnostics;
using System.Linq;

namespace MisaZo.Helpers
{
	public static class ProcessHelper
	{
		public static bool IsSingleInstanceByUser()
		{
			var currentProcess = Process.GetCurrentProcess();
			var myProcesses = Process.GetProcessesByName(currentProcess.ProcessName);
			var myProcessesWithUsername = myProcesses.Select(p => new {Process = p, Username = p.GetUsername()}).ToList();

			var currentProcessWithUsername = myProcessesWithUsername.First(p => p.Process.Id == currentProcess.Id);
			var myProcessesWithMyUsername = myProcessesWithUsername.Where(x => x.Username == currentProcessWithUsername.Username).ToList();

			return myProcessesWithMyUsername.Count == 1;
		}
	}
}
