using System;
using System.Threading;
using MisaZo.Enums;

namespace MisaZo.Types
{
	/// <summary>
	/// A background thread that calls <see cref="Action"/> in a loop: right away after a busy cycle (Action returned true),
	/// after <see cref="IdleCycleDelay"/> after an idle one and after <see cref="ErrorCycleDelay"/> after an exception.
	/// It can be paused, resumed, stopped and started again.
	/// </summary>
	public abstract class WorkerBase
	{
		protected readonly ThreadSafeVariable<WorkerState> _state = new ThreadSafeVariable<WorkerState>(WorkerState.NotStarted);
		private readonly object _locker = new object();
		private readonly ManualResetEvent _wake = new ManualResetEvent(false);
		private volatile bool _stopRequested;
		private DateTime _lastCycleDT;

		public event EventHandler Starting;
		public event EventHandler Stopping;

		public string ThreadName { get; set; }

		public WorkerState State => _state.Public;

		protected Thread Thread { get; private set; }

		protected virtual TimeSpan IdleCycleDelay => TimeSpan.FromMilliseconds(100);

		protected virtual TimeSpan ErrorCycleDelay => TimeSpan.FromSeconds(1);

		/// <summary> One cycle of work; returns whether there was work, so that the next cycle follows without delay. </summary>
		protected abstract bool Action();

		public void Start()
		{
			lock (_locker)
			{
				// A live thread with no stop requested is already running, so Start does nothing.
				// A stopping thread is joined first, except from that thread itself, where Join
				// would deadlock.
				if (Thread != null && Thread.IsAlive)
				{
					if (!_stopRequested)
						return;
					if (Thread != Thread.CurrentThread)
						Thread.Join();
				}
				_stopRequested = false;
				// Clears a Set left over from an earlier Stop or Resume, so the first wait is not
				// cut short.
				_wake.Reset();
				_lastCycleDT = DateTime.UtcNow;
				_state.Internal = WorkerState.Running;
				Thread = new Thread(Run) { IsBackground = true, Name = ThreadName ?? GetType().Name };
				Thread.Start();
			}
		}

		/// <summary> Ends the loop after the current cycle and waits for the thread to end, unless it is the worker's own thread. </summary>
		public void Stop() => Stop(Timeout.InfiniteTimeSpan);

		/// <summary> Ends the loop after the current cycle and waits at most <paramref name="timeout"/> for the thread to end. </summary>
		public void Stop(TimeSpan timeout)
		{
			// Copied first so that the join targets the thread seen at the stop request, even if
			// Start replaces Thread meanwhile.
			var thread = Thread;
			_stopRequested = true;
			_wake.Set();
			if (thread != null && thread != Thread.CurrentThread && thread.IsAlive)
				thread.Join(timeout);
		}

		/// <summary> The loop waits before its next cycle until <see cref="Resume"/> or <see cref="Stop()"/>. </summary>
		public virtual void Pause()
		{
			if (_state.Internal == WorkerState.Running)
				_state.Internal = WorkerState.Paused;
		}

		public virtual void Resume()
		{
			if (_state.Internal == WorkerState.Paused)
				_state.Internal = WorkerState.Running;
			_wake.Set();
		}

		public void Abort() => Thread?.Abort();

		/// <summary> Whether the worker is not running, or has begun a cycle within <paramref name="timeout"/>. </summary>
		public bool Test(TimeSpan timeout)
			=> _state.Public != WorkerState.Running || Thread != null && Thread.IsAlive && DateTime.UtcNow - _lastCycleDT < timeout;

		/// <summary> Whether an abort of the thread with this state only ends the current cycle, not the worker. </summary>
		protected virtual bool IsAbortIgnored(object objectState) => false;

		protected virtual void OnStarting(EventArgs e) => Starting?.Invoke(this, e);

		protected virtual void OnStopping(EventArgs e) => Stopping?.Invoke(this, e);

		protected virtual void OnError(Exception ex) { }

		private void Run()
		{
			try
			{
				OnStarting(EventArgs.Empty);
				// The Thread check ends this loop once a newer Start has replaced the thread.
				while (!_stopRequested && Thread == Thread.CurrentThread)
				{
					if (_state.Internal == WorkerState.Paused)
					{
						_wake.WaitOne();
						// The event is manual-reset, so it is reset after each wake to make the
						// next wait block.
						_wake.Reset();
						continue;
					}

					_lastCycleDT = DateTime.UtcNow;
					TimeSpan delay;
					try
					{
						delay = Action() ? TimeSpan.Zero : IdleCycleDelay;
					}
					catch (ThreadAbortException ex)
					{
						if (!IsAbortIgnored(ex.ExceptionState))
							throw;
						// Cancels the rethrow of the abort, so the loop goes on to the next cycle.
						Thread.ResetAbort();
						delay = TimeSpan.Zero;
					}
					catch (Exception ex)
					{
						OnError(ex);
						delay = ErrorCycleDelay;
					}

					// No delay when stopping or paused; a pause is waited out at the top of the
					// loop.
					if (delay > TimeSpan.Zero && !_stopRequested && _state.Internal == WorkerState.Running && _wake.WaitOne(delay))
						_wake.Reset();
				}
			}
			catch (ThreadAbortException)
			{
				Thread.ResetAbort();
			}
			finally
			{
				try
				{
					OnStopping(EventArgs.Empty);
				}
				finally
				{
					// A thread replaced by a newer Start leaves the state to the new thread.
					if (Thread == Thread.CurrentThread)
						_state.Internal = WorkerState.Finished;
				}
			}
		}
	}
}
