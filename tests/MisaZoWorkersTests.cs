/*
 * Exercises the background worker, logging, observable list, transaction, INI and schedule helpers
 * through xUnit facts. The worker facts subclass WorkerBase with short cycle delays. The action
 * runs on the worker's own thread, so the test thread polls the shared counters and timestamps
 * through WaitFor. The logging fact changes the static LogHelper.Verbosity and sets it back to
 * Details in a finally block, so the change does not reach other tests. The remaining facts build
 * a value, drive it through public calls and compare the observed sequence or result with a
 * literal expectation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MisaZo.Enums;
using MisaZo.Helpers;
using MisaZo.Ini;
using MisaZo.Types;
using Xunit;

namespace Tests
{
	public class MisaZoWorkersTests
	{
		/// <summary>
		/// Records how many cycles ran and the thread Action ran on. When ThrowOnce is set, the
		/// first cycle throws, so the gap between OnError and the next cycle can be measured.
		/// Action returns false on every cycle.
		/// </summary>
		class CountingWorker : WorkerBase
		{
			public int Cycles;
			public int? ActionThreadId;
			public Exception Error;
			public DateTime ErrorDT, CycleAfterErrorDT;
			public bool ThrowOnce;
			protected override TimeSpan IdleCycleDelay => TimeSpan.FromMilliseconds(5);
			/// <summary>
			/// The error fact measures against these 300 ms, using a lower bound of 250 ms to leave
			/// slack for timer and clock granularity.
			/// </summary>
			protected override TimeSpan ErrorCycleDelay => TimeSpan.FromMilliseconds(300);

			protected override bool Action()
			{
				ActionThreadId = Thread.CurrentThread.ManagedThreadId;
				// Stamps only the first cycle after OnError has set Error; the default check keeps
				// later cycles from moving the stamp.
				if (Error != null && CycleAfterErrorDT == default)
					CycleAfterErrorDT = DateTime.UtcNow;
				// Cycles is read from the test thread, so it is incremented atomically.
				Interlocked.Increment(ref Cycles);
				if (ThrowOnce)
				{
					// Cleared before throwing, so only one cycle fails and the next cycle can
					// record CycleAfterErrorDT.
					ThrowOnce = false;
					throw new InvalidOperationException("boom");
				}
				return false;
			}

			protected override void OnError(Exception ex)
			{
				Error = ex;
				ErrorDT = DateTime.UtcNow;
			}
		}

		/// <summary>
		/// Polls every 5 ms for at most five seconds, then asserts the condition once more, so a
		/// timeout fails the test instead of hanging it.
		/// </summary>
		static void WaitFor(Func<bool> condition)
		{
			var end = DateTime.UtcNow.AddSeconds(5);
			while (!condition() && DateTime.UtcNow < end)
				Thread.Sleep(5);
			Assert.True(condition());
		}

		[Fact]
		public void Worker_runs_its_action_on_its_thread_pauses_resumes_and_stops()
		{
			var worker = new CountingWorker { ThreadName = "counting" };

			worker.Start();
			WaitFor(() => worker.Cycles > 2);
			// Action must run on a thread other than the test's.
			Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, worker.ActionThreadId);
			Assert.True(worker.Test(TimeSpan.FromSeconds(1)));

			worker.Pause();
			// The first sleep lets a cycle already in progress finish before the count is sampled.
			Thread.Sleep(50);
			var paused = worker.Cycles;
			Thread.Sleep(50);
			Assert.Equal(WorkerState.Paused, worker.State);
			// At most one more cycle is tolerated after sampling; for example, paused = 10 allows
			// 10 or 11.
			Assert.InRange(worker.Cycles, paused, paused + 1);

			worker.Resume();
			WaitFor(() => worker.Cycles > paused + 2);

			worker.Stop();
			Assert.Equal(WorkerState.Finished, worker.State);
			var stopped = worker.Cycles;
			// Once Stop has returned with Finished, no further cycles may occur.
			Thread.Sleep(30);
			Assert.Equal(stopped, worker.Cycles);
		}

		[Fact]
		public void Worker_waits_the_error_delay_after_an_exception_in_its_action()
		{
			var worker = new CountingWorker { ThrowOnce = true };

			worker.Start();
			WaitFor(() => worker.CycleAfterErrorDT != default);
			worker.Stop();

			Assert.Equal("boom", worker.Error.Message);
			// ErrorDT is set in OnError and CycleAfterErrorDT on the following cycle, so their gap
			// must reflect the 300 ms ErrorCycleDelay, checked as at least 250 ms.
			Assert.True(worker.CycleAfterErrorDT - worker.ErrorDT >= TimeSpan.FromMilliseconds(250));
		}

		/// <summary>
		/// A worker whose running state follows the references added to and removed from it; its
		/// Action only counts cycles.
		/// </summary>
		class SharedWorker : RefCounterWorkerBase<object>
		{
			public int Cycles;
			protected override TimeSpan IdleCycleDelay => TimeSpan.FromMilliseconds(5);
			protected override bool Action()
			{
				Interlocked.Increment(ref Cycles);
				return false;
			}
		}

		[Fact]
		public void RefCounterWorker_runs_only_while_referenced()
		{
			var worker = new SharedWorker();
			object a = new object(), b = new object();

			Assert.Equal(WorkerState.NotStarted, worker.State);
			worker.Add(a);
			worker.Add(b);
			WaitFor(() => worker.Cycles > 0);
			// Removing one of two references keeps the worker Running. Removing the last lets it
			// finish, and a later Add starts it again.
			worker.Remove(a);
			Assert.Equal(WorkerState.Running, worker.State);
			worker.Remove(b);
			WaitFor(() => worker.State == WorkerState.Finished);

			worker.Add(a);
			WaitFor(() => worker.State == WorkerState.Running);
			worker.Remove(a);
			WaitFor(() => worker.State == WorkerState.Finished);
		}

		[Fact]
		public void LogHelper_writes_entries_at_the_configured_verbosity_through_a_FileLogger()
		{
			var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			var logger = new FileLogger(Path.Combine(dir, "log_{date:yyyyMMdd}.txt"));
			// Verbosity is static and is set before Register; at Warnings level the Information
			// entry must be dropped.
			LogHelper.Verbosity = LoggingVerbosity.Warnings;
			try
			{
				LogHelper.Register(logger);
				LogHelper.Information("not written");
				// With a null argument array the message is expected verbatim, braces included.
				LogHelper.Warning("disk at {0}%", null);
				// FormattedString fills {Server} from the anonymous object's property of that
				// name, giving "failed on srv1".
				LogHelper.Error(new FormattedString("failed on {Server}", new { Server = "srv1" }));
				LogHelper.Flush();
			}
			finally
			{
				// Shutdown and the verbosity reset run even when a logging call throws, so the
				// shared logger state does not carry over to other tests.
				LogHelper.Shutdown();
				LogHelper.Verbosity = LoggingVerbosity.Details;
			}

			// The {date:yyyyMMdd} part of the file pattern is matched here with the local date
			// from DateTime.Now.
			var text = File.ReadAllText(Path.Combine(dir, $"log_{DateTime.Now:yyyyMMdd}.txt"));
			Assert.DoesNotContain("not written", text);
			Assert.Contains("Message: disk at {0}%", text);
			Assert.Contains("Message: failed on srv1", text);
			Assert.Contains("Location: ", text);
		}

		[Fact]
		public void ObservableList_raises_added_and_removed_with_the_index()
		{
			var list = new ObservableList<string>();
			var events = new List<string>();
			list.ItemAdded += (s, e) => events.Add($"+{e.Parameter}@{e.Index}");
			list.ItemRemoved += (s, e) => events.Add($"-{e.Parameter}@{e.Index}");

			list.Add("a");
			list.Add("c");
			list.Insert(1, "b");
			list.Remove("a");
			list[0] = "B";
			list.Clear();

			// Inserting b at 1 reports b@1, and removing a shifts b to index 0. The indexer set
			// reports the old item removed and then the new one added at the same index. Clear
			// reports c@1 before B@0, working from the end.
			Assert.Equal(new[] { "+a@0", "+c@1", "+b@1", "-a@0", "-b@0", "+B@0", "-c@1", "-B@0" }, events);
		}

		[Fact]
		public void Transaction_commits_children_in_order_and_rolls_them_back_in_reverse()
		{
			var log = new List<string>();
			var transaction = new Transaction();
			transaction.AddChild(() => log.Add("commit 1"), () => log.Add("rollback 1"));
			transaction.AddChild(() => log.Add("commit 2"), () => log.Add("rollback 2"));

			// Rollback runs first to show that each call works on its own. Rollbacks run newest
			// child first, and commits run in the order the children were added.
			transaction.Rollback();
			transaction.Commit();

			Assert.Equal(new[] { "rollback 2", "rollback 1", "commit 1", "commit 2" }, log);
			// Three items are expected from a transaction with two children.
			Assert.Equal(3, transaction.SelectRecursive().Count());
		}

		[Fact]
		public void Ini_written_then_read_keeps_sections_settings_and_comments()
		{
			var text = new StringWriter();
			var writer = new IniWriter(text);
			// Comment takes the text as written, including its semicolon and newline, and it must
			// come back unchanged.
			writer.Comment("; top\n");
			writer.Section("server");
			writer.Setting("host", "db1");
			writer.Setting("port", "1433");
			writer.Section("client");
			writer.Setting("name", "a b");

			var file = new IniDeserializer().Deserialize(new IniReader(new StringReader(text.ToString())));

			Assert.Equal(new[] { "server", "client" }, file.Sections.Select(s => s.Name));
			Assert.Equal(new[] { "host=db1", "port=1433" }, file.Sections[0].Settings.Select(s => s.Key + "=" + s.Value));
			Assert.Equal("a b", file.Sections[1].Settings[0].Value);
			Assert.Equal("; top\n", file.Comments.Single().Text);

			var again = new StringWriter();
			new IniSerializer().Serialize(new IniWriter(again), file);
			// Serializing the parsed file must reproduce the writer's original output character
			// for character.
			Assert.Equal(text.ToString(), again.ToString());
		}

		[Fact]
		public void Schedules_give_the_next_run_across_a_month_end()
		{
			var nineOClock = new Schedule.Frequency<TimeSpan>(TimeSpan.Zero, new Range<TimeSpan>(TimeSpan.FromHours(9), TimeSpan.FromHours(9)));
			var daily = new Schedule { Day = new Schedule.Frequency<int>(1), Time = nineOClock };
			var mondays = new Schedule { Week = new Schedule.Frequency<int>(1), Day = new Schedule.Frequency<int>(1, new Range<int>(1, 1)), Time = nineOClock };
			var firstOfMonth = new Schedule { Month = new Schedule.Frequency<int>(1), Day = new Schedule.Frequency<int>(1, new Range<int>(1, 1)), Time = nineOClock };
			// The last run was 31 Jan 2025 at 10:00, after that day's 09:00 slot. So the next
			// daily run is 1 Feb, the next Monday is 3 Feb, and the next first of the month is 1
			// Feb.
			var lastRun = new DateTime(2025, 1, 31, 10, 0, 0);
			var schedules = new Schedules();

			Assert.Equal(new DateTime(2025, 2, 1, 9, 0, 0), schedules.GetNextDT(daily, lastRun, Direction.Next));
			Assert.Equal(new DateTime(2025, 2, 3, 9, 0, 0), schedules.GetNextDT(mondays, lastRun, Direction.Next));
			Assert.Equal(new DateTime(2025, 2, 1, 9, 0, 0), schedules.GetNextDT(firstOfMonth, lastRun, Direction.Next));
			// From 08:00 on 31 Jan, the 09:00 slot of the same day is still ahead.
			Assert.Equal(new DateTime(2025, 1, 31, 9, 0, 0), schedules.GetNextDT(daily, new DateTime(2025, 1, 31, 8, 0, 0), Direction.Next));

			var secondTuesday = new Schedule { Month = new Schedule.Frequency<int>(1), Week = new Schedule.Frequency<int>(1, new Range<int>(1, 1)), Day = new Schedule.Frequency<int>(1, new Range<int>(2, 2)), Time = nineOClock };
			// From 15 Jan 10:00, January's second Tuesday (the 14th) has passed, so the next run
			// is 11 Feb, February's second Tuesday.
			Assert.Equal(new DateTime(2025, 2, 11, 9, 0, 0), schedules.GetNextDT(secondTuesday, new DateTime(2025, 1, 15, 10, 0, 0), Direction.Next));
		}
	}
}
