/*
 * Collects log entries from callers and writes them on one background worker to registered
 * loggers. Log drops entries above Verbosity, captures stack frames unless the mode is None, and
 * merges data from providers. It then enqueues an Entry, and Worker.Action dequeues entries one at
 * a time, giving each to the first logger that accepts it and re-queueing it if none does. Log
 * discards everything while _worker is null, so a logger must be registered first; Shutdown drains
 * the queue, stops the worker and clears all state. Exception turns exceptions into Error entries
 * with stack trace and inner-exception data, unless IgnoreCriteria match.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MisaZo.Enums;
using MisaZo.Interfaces;
using MisaZo.Types;

namespace MisaZo.Helpers
{
  public static class LogHelper
  {
    #region Auxiliary classes
    /// <summary>
    /// Snapshot of one Log call, handed through the queue to ILogger.Write; the data dictionary and
    /// frame array are stored by reference.
    /// </summary>
    public class Entry
    {
      public readonly FormattedString Message;
      public readonly LoggingVerbosity Verbosity;
      public readonly DateTimeOffset DateTime;
      public readonly IDictionary<string, object> Data;
      public readonly LoggingStackTraceMode LoggingStackTraceMode;
      /// <summary>
      /// Null when the mode was None and the caller passed no trace.
      /// </summary>
      private readonly StackFrame[] _stackFrames;

      public Entry(FormattedString message, LoggingVerbosity verbosity, StackFrame[] stackFrames, DateTimeOffset dateTime, IDictionary<string, object> data, LoggingStackTraceMode loggingStackTraceMode)
      {
        Message = message;
        Verbosity = verbosity;
        _stackFrames = stackFrames;
        DateTime = dateTime;
        Data = data;
        LoggingStackTraceMode = loggingStackTraceMode;
      }

      /// <summary>
      /// Only the leading run of frames declared in LogHelper or Method_ is skipped, so the trace
      /// starts at the calling code; a null array yields an empty one.
      /// </summary>
      public StackFrame[] StackFrames => (_stackFrames ?? Array.Empty<StackFrame>()).SkipWhile(frame => frame.GetMethod().DeclaringType == typeof(LogHelper) || frame.GetMethod().DeclaringType == typeof(Method_)).ToArray();

      /// <summary>
      /// A precomputed "StackTrace" data value, which Exception always sets, wins; otherwise each
      /// frame becomes "   at Type.Method(params)" plus " in file:line n" when a file name is
      /// known, joined with CRLF.
      /// </summary>
      public string StackTrace => Data is not null && Data.TryGetValue("StackTrace", out var value) ? value.CastTo<string>() : StackFrames.ToDelimitedString("\r\n", (sb, sf) =>
              {
                var mi = sf.GetMethod();
                sb.Append("   at ");
                sb.Append(mi.DeclaringType.GetNameWithGenerics(".", "+", "<", ",", ">"));
                sb.Append('.');
                sb.Append(mi.Name);
                sb.Append('(');
                sb.AppendDelimited(mi.GetParameters(), ", ", pi =>
                {
                  sb.Append(pi.ParameterType.GetNameWithGenerics(null, "+", "<", ",", ">"));
                  sb.Append(' ');
                  sb.Append(pi.Name);
                });
                sb.Append(')');
                var fn = sf.GetFileName();
                if (fn is not null)
                {
                  sb.Append(" in ");
                  sb.Append(fn);
                  sb.Append(":line ");
                  sb.Append(sf.GetFileLineNumber());
                }
              });
    }

    /// <summary>
    /// Used by Exception_IsIgnored: an exception matches when its exact type equals Type
    /// (subclasses don't) and its message matches MessageRegex; a null part matches anything.
    /// </summary>
    public class IgnoreCriterion
    {
      public readonly Type Type;
      public readonly Regex MessageRegex;

      public IgnoreCriterion(Type type, Regex messageRegex)
      {
        Type = type;
        MessageRegex = messageRegex;
      }
    }
    #endregion

    /// <summary>
    /// Returned by Method(); disposing it logs the End that pairs with the Begin logged on
    /// creation.
    /// </summary>
    private class Method_ : IDisposable
    {
      public void Dispose()
      {
        End();
      }
    }

    #region Private Members
    /// <summary>
    /// Registration order is also the fallback order the worker tries; guarded by locking this
    /// list.
    /// </summary>
    private static readonly List<ILogger> _loggers = new();
    private static readonly List<ILogDataProvider> _logDataProviders = new();

    private static readonly ConcurrentQueue<Entry> _queue = new();

    /// <summary>
    /// Null until the first Register and again after Shutdown.
    /// </summary>
    private static Worker _worker;
    private static readonly object _workerLocker = new();

    /// <summary>
    /// Handles writing to the logs with a dedicated background thread.
    /// </summary>
    private class Worker : WorkerBase
    {
      /// <summary>
      /// ThreadName is read once here, so set it before the first Register.
      /// </summary>
      public Worker()
      {
        ThreadName = LogHelper.ThreadName;
      }

      protected override bool Action()
      {
        // Snapshot under the lock so writes happen outside it while loggers are added or removed.
        ILogger[] loggers;
        lock (_loggers)
          loggers = _loggers.ToArray();
        // Without loggers the queue is left untouched and entries accumulate.
        if (loggers.Length == 0)
          return false;

        if (!_queue.TryDequeue(out Entry entry))
        {
          // After five minutes without processing an entry, each logger gets one Idle call.
          if (DateTime.UtcNow - _lastWriteDT >= TimeSpan.FromMinutes(5))
          {
            foreach (var logger in loggers)
            {
              try
              {
                logger.Idle();
              }
              catch
              {
                // Ignore exceptions thrown in logger classes
              }
            }
            // Moving the last-write time far ahead stops Idle from repeating on every empty poll
            // until the next processed entry resets it.
            _lastWriteDT = new DateTime(3000, 1, 1);
          }
          return false;
        }

        var success = false;

        // The entry goes only to the first logger whose Write doesn't throw.
        foreach (var logger in loggers)
        {
          try
          {
            logger.Write(entry);
            success = true;
            break;
          }
          catch
          {
            // Ignore exceptions thrown in logger classes
          }
        }

        // If every logger threw, the entry is retried from the back of the queue, after entries
        // queued meanwhile.
        if (!success)
          _queue.Enqueue(entry);

        _lastWriteDT = DateTime.UtcNow;

        return entry != null;
      }

      protected override void OnStopping(EventArgs e)
      {
        base.OnStopping(e);

        // Loggers are disposed but stay in the list; Shutdown clears it afterwards.
        lock (_loggers)
        {
          foreach (var logger in _loggers)
            logger.Dispose();
        }
      }
    }

    private static DateTime _lastWriteDT = DateTime.UtcNow;

    /// <summary>
    /// Criteria are checked in order; the first match ignores the exception, and an empty list
    /// ignores nothing.
    /// </summary>
    private static Boolean Exception_IsIgnored(Exception ex)
    {
      foreach (IgnoreCriterion criterion in _ignoreCriteria)
      {
        if ((criterion.Type is null || ex.GetType() == criterion.Type) && (criterion.MessageRegex is null || criterion.MessageRegex.IsMatch(ex.Message)))
          return true;
      }
      return false;
    }

    /// <summary>
    /// ToString starts with type and message; cutting at the first "   at " keeps frame lines
    /// onward, falling back to StackTrace when no frame line exists.
    /// </summary>
    private static void Exception_StackTrace(Exception ex, Dictionary<String, Object> data2)
    {
      var stackTrace = ex.ToString();
      var index = stackTrace.IndexOf("   at ");
      data2["StackTrace"] = index != -1 ? stackTrace.Substring(index) : ex.StackTrace;
    }

    /// <summary>
    /// Unwraps one TargetInvocationException level so the real error's type and message are logged;
    /// without an inner exception the wrapper is kept.
    /// </summary>
    private static Exception Exception_Actual(Exception ex)
    {
      var result = ex;
      if (ex is TargetInvocationException tie)
        result = tie.InnerException ?? ex;

      return result;
    }

    /// <summary>
    /// For A→B("b")→C("c") this stores "b------c------"; nothing is stored without inner
    /// exceptions.
    /// </summary>
    private static void Exception_InnerExceptions(Dictionary<String, Object> data2, Exception actualException)
    {
      var sb = new StringBuilder();
      var currEx = actualException;
      while (currEx.InnerException is not null)
      {
        currEx = currEx.InnerException;
        sb.Append(currEx.Message);
        sb.Append("------");
      }
      if (sb.Length > 0)
        data2["InnerExceptions"] = sb.ToString();
    }

    #endregion Private Members

    #region Public Members
    public static string ThreadName { get; set; } = "LogHelper worker thread";

    /// <summary>
    /// Entries are kept only when their verbosity is at most this value.
    /// </summary>
    public static LoggingVerbosity Verbosity { get; set; } = LoggingVerbosity.Details;

    /// <summary>
    /// Exception ignores this and defaults to Location.
    /// </summary>
    public static LoggingStackTraceMode LoggingStackTraceMode { get; set; } = LoggingStackTraceMode.Location;

    /// <summary>
    /// The live list is exposed, so added criteria affect later Exception calls.
    /// </summary>
    private static readonly List<IgnoreCriterion> _ignoreCriteria = new();
    /// <summary>
    /// Criteria of exceptions that will not be logged.
    /// </summary>
    public static List<IgnoreCriterion> IgnoreCriteria => _ignoreCriteria;

    public static void Register(ILogger logger)
    {
      lock (_loggers)
      {
        _loggers.Add(logger);
        FlowHelper.EnsureFieldLockable(ref _worker, _workerLocker, () =>
        {
          var worker = new Worker();
          new WorkerLifetimeManagerFile(worker).Start();
          return worker;
        });
      }
    }

    /// <summary>
    /// The worker keeps running; with no loggers left, entries wait for the next Register.
    /// </summary>
    public static void UnRegister(ILogger logger)
    {
      lock (_loggers)
      {
        _loggers.Remove(logger);
      }
    }

    /// <summary>
    /// Drain first (up to 5 s), then stop the worker, then clear loggers and discard unwritten
    /// entries.
    /// </summary>
    public static void Shutdown()
    {
      Flush();
      FlowHelper.LockableIf(() => _worker is not null, _workerLocker, () =>
      {
        _worker.Stop();
        _worker = null;
      });
      lock (_loggers)
        _loggers.Clear();
      while (_queue.TryDequeue(out _))
      {
      }
    }

    public static void Register(ILogDataProvider logDataProvider)
    {
      lock (_logDataProviders)
        _logDataProviders.Add(logDataProvider);
    }

    /// <summary>
    /// Waits for the logger queue to process all stored logs. 
    /// </summary>
    /// <param name="timeout">If null, a 5s timeout is used.</param>
    public static void Flush(TimeSpan? timeout = null)
    {
      // Returns silently on timeout; with no loggers and queued entries it always waits the full
      // timeout.
      var endDateTime = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(5));
      while (_queue.Count > 0 && DateTime.UtcNow < endDateTime)
        Thread.Sleep(10);
    }

    public static void Log(FormattedString message, LoggingVerbosity verbosity, IDictionary<String, Object> data = null, StackTrace stackTrace = null, LoggingStackTraceMode? loggingStackTraceMode = null)
    {
      if (_worker is null || verbosity > Verbosity)
        return;

      var loggingStackTraceMode2 = loggingStackTraceMode ?? LoggingStackTraceMode;
      if (loggingStackTraceMode2 != LoggingStackTraceMode.None)
      {
        // A passed trace is used even when the mode is None; a captured one includes file and line
        // info.
        stackTrace ??= new StackTrace(true);
      }

      // Provider values are written into the caller's dictionary, replacing equal keys; without
      // one, the first provider's dictionary becomes the target.
      foreach (ILogDataProvider ldp in _logDataProviders)
      {
        var ldpData = ldp.GetData();
        if (data is not null)
        {
          foreach (var pair in ldpData)
          {
            data[pair.Key] = pair.Value;
          }
        }
        else
          data = ldpData;
      }

      var entry = new Entry(message, verbosity, stackTrace?.GetFrames(), DateTimeOffset.UtcNow, data, loggingStackTraceMode2);
      _queue.Enqueue(entry);
    }

    public static void Begin()
    {
      Log("Begin", LoggingVerbosity.Details);
    }

    public static void End()
    {
      Log("End", LoggingVerbosity.Details);
    }

    /// <summary>
    /// Typical use of Log.Details is to contain detailed information about the progress and data of the current running process.
    /// This method logs with "details" verbosity.
    /// </summary>
    public static void Details(FormattedString formattedString, IDictionary<String, Object> data = null, StackTrace stackTrace = null, LoggingStackTraceMode? loggingStackTraceMode = null)
    {
      Log(formattedString, LoggingVerbosity.Details, data, stackTrace, loggingStackTraceMode);
    }

    /// <summary>
    /// Typical use of Log.Information is to contain general information about the progress and data of the current running process, but with a broader view.
    /// This method logs with "information" verbosity.
    /// </summary>
    public static void Information(FormattedString formattedString, IDictionary<String, Object> data = null, StackTrace stackTrace = null, LoggingStackTraceMode? loggingStackTraceMode = null)
    {
      Log(formattedString, LoggingVerbosity.Information, data, stackTrace, loggingStackTraceMode);
    }

    public static void Warning(FormattedString formattedString, IDictionary<String, Object> data = null, StackTrace stackTrace = null, LoggingStackTraceMode? loggingStackTraceMode = null)
    {
      Log(formattedString, LoggingVerbosity.Warnings, data, stackTrace, loggingStackTraceMode);
    }

    public static void Error(FormattedString formattedString, IDictionary<String, Object> data = null, StackTrace stackTrace = null, LoggingStackTraceMode? loggingStackTraceMode = null)
    {
      Log(formattedString, LoggingVerbosity.Errors, data, stackTrace, loggingStackTraceMode);
    }

    /// <summary>
    /// Logs the <see cref="Exception"/> and its Inner Exceptions (if any).
    /// </summary>
    public static void Exception(Exception ex, IDictionary<String, Object> data = null, LoggingStackTraceMode? loggingStackTraceMode = null)
    {
      if (Exception_IsIgnored(ex))
        return;

      // Copied so the caller's dictionary is not modified.
      var data2 = data is not null ? new Dictionary<String, Object>(data) : new Dictionary<String, Object>();
      Exception_StackTrace(ex, data2);
      var actualException = Exception_Actual(ex);
      Exception_InnerExceptions(data2, actualException);

      // The message is "TypeName: message" of the unwrapped exception, with its own trace.
      Error(new FormattedString(actualException.GetType().GetNameWithGenerics(".", "+", "<", ",", ">") + ": " + actualException.Message), data2, new StackTrace(actualException, true), loggingStackTraceMode ?? LoggingStackTraceMode.Location);

      // Each inner exception is logged as a separate entry with the caller's original data,
      // recursing into nested aggregates.
      if (ex is AggregateException ae)
      {
        foreach (Exception sub in ae.InnerExceptions)
          Exception(sub, data, loggingStackTraceMode);
      }
    }

    /// <summary>
    /// Meant for a using block: Begin now, End on dispose, both at Details level.
    /// </summary>
    public static IDisposable Method()
    {
      Begin();
      return new Method_();
    }

    public static void PerformActionAndPotentialException(Action action, Func<Dictionary<String, Object>> getData = null)
    {
      try
      {
        action();
      }
      catch (Exception ex)
      {
        // getData runs only on failure, and the exception is not rethrown.
        Exception(ex, getData?.Invoke());
      }
    }
    #endregion Public Members

    static LogHelper()
    {
      Verbosity = LoggingVerbosity.Details;
    }
  }
}
