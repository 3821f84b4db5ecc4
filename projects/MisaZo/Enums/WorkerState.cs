namespace MisaZo.Enums
{
	/// <summary>
	/// NotStarted is 0, so a default-initialised field reads as not started.
	/// </summary>
	public enum WorkerState
	{
		NotStarted,
		Running,
		Paused,
		Finished,
	}

	/// <summary> The stages of a <see cref="MisaZo.Types.MonitorWorkerBase"/>: its workers are created, then watched. </summary>
	public enum MonitorState
	{
		Created,
		Working,
	}

	/// <summary>
	/// How much of the caller's position is logged: nothing, the location, or the full stack trace.
	/// </summary>
	public enum LoggingStackTraceMode
	{
		None,
		Location,
		StackTrace,
	}
}
