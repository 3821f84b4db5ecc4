/*
 * Supervises a set of child workers from inside this worker's own loop. In the Created state it
 * builds one child per indexed token, resolving each token name to a type in the monitor's
 * namespace and assembly, then switches to Working. Each Working step either runs one queued
 * command or, unless testing is paused, tests every child and replaces any that fail. The commands
 * are pause testing, resume testing, or rebuild all workers while keeping the given ones. Other
 * threads add commands to a concurrent queue, and PerformCommand waits until the loop has moved
 * its request into the locked processed list. Pause, Resume and stopping are passed on to every
 * child.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using MisaZo.Enums;
using MisaZo.Helpers;

namespace MisaZo.Types
{
    public abstract class MonitorWorkerBase : WorkerBase
    {
        /// <summary>
        /// Set and cleared only by commands run on the loop; while true, a Working step with no
        /// queued command returns false.
        /// </summary>
        private bool _testingPaused = false;
        private readonly ConcurrentQueue<CommandRequest> _commandsQueue = new ConcurrentQueue<CommandRequest>();
        /// <summary>
        /// Requests whose handler has run, guarded by locking the list itself; PerformCommand finds
        /// its own request here by reference, since CommandRequest does not override Equals.
        /// </summary>
        private readonly List<CommandRequest> _processedCommands = new List<CommandRequest>();

        private MonitorState _monitorState;
        private readonly Dictionary<string, ObjectCreatorDelegate> _workerCreatorsDict = new Dictionary<string, ObjectCreatorDelegate>();
        /// <summary>
        /// Null until CreateAllWorkers first runs in the Created state, so Workers, Pause and
        /// Resume need that step to have happened; it is replaced by a new dictionary on each
        /// rebuild.
        /// </summary>
        private Dictionary<IndexedWorkerToken, WorkerBase> _workers;
        /// <summary>
        /// ToArray returns a new array, so callers can pass it back as the RecreateAllWorkers
        /// parameter without holding the live dictionary.
        /// </summary>
        public WorkerBase[] Workers => _workers.Values.ToArray();

        public bool TestingPaused => _testingPaused;

        #region enqueue the command

        public enum Command { PauseTesting, ResumeTesting, RecreateAllWorkers };
        /// <summary>
        /// Returns at once; the command runs on a later Action call.
        /// </summary>
        public void EnqueueCommand(Command command, object parameter = null)
        {
            CommandRequest commandRequest = new CommandRequest
            {
                Command = command,
                Parameter = parameter,
            };
            _commandsQueue.Enqueue(commandRequest);
        }

        /// <summary>
        /// Blocks the caller until the loop has run this request: it polls the processed list every
        /// millisecond and removes its own entry once found. Called from the code that runs Action,
        /// it would wait forever, since only Action_Working drains the private queue.
        /// </summary>
        public void PerformCommand(Command command, object parameter = null)
        {
            CommandRequest commandRequest = new CommandRequest
            {
                Command = command,
                Parameter = parameter,
            };
            _commandsQueue.Enqueue(commandRequest);

            while (true)
            {
                lock (_processedCommands)
                {
                    int index = _processedCommands.IndexOf(commandRequest);
                    if (index != -1)
                    {
                        _processedCommands.RemoveAt(index);
                        break;
                    }
                }
                Thread.Sleep(1);
            }
        }

        private class CommandRequest
        {
            public readonly Guid Guid = Guid.NewGuid();
            public Command Command;
            public object Parameter;
        }

        #endregion

        #region worker creators

        /// <summary>
        /// Names a worker type and how many instances of it to run; a plain string converts to a
        /// token with a count of one.
        /// </summary>
        protected class WorkerToken
        {
            public static implicit operator WorkerToken(string name) => new WorkerToken(name);
            public WorkerToken(string name, int count = 1) { Name = name; Count = count; }
            public string Name { get; }
            public int Count { get; }

            /// <summary>
            /// for debug purposes
            /// </summary>
            public override string ToString() => Name + ", " + Count + " workers";
        }

        /// <summary>
        /// Identifies one running instance by token name and position and serves as the key of
        /// _workers, hence the value-based Equals and GetHashCode.
        /// </summary>
        private class IndexedWorkerToken
        {
            public IndexedWorkerToken(string name, int index)
            {
                Name = name;
                Index = index;
            }
            public string Name { get; }
            public int Index { get; }

            /// <summary>
            /// for debug purposes
            /// </summary>
            public override string ToString() => Name + " #" + Index;

            public override bool Equals(object obj) => Equals(obj as IndexedWorkerToken);
            public bool Equals(IndexedWorkerToken obj) => Name == obj.Name && Index == obj.Index;
            public override int GetHashCode() => Name.GetHashCode() ^ Index.GetHashCode();
        }

        protected virtual string[] WorkerTokens => new string[0];

        /// <summary>
        /// Subclasses override either the plain names or the tokens with counts; by default each
        /// name maps to a count of one.
        /// </summary>
        protected virtual WorkerToken[] WorkerTokens2 => WorkerTokens.Select(s => new WorkerToken(s)).ToArray();
        /// <summary>
        /// Expands each token into one key per instance: tokens ("Foo", 2) and "Bar" give Foo #0,
        /// Foo #1 and Bar #0.
        /// </summary>
        private IEnumerable<IndexedWorkerToken> IndexedWorkerTokens =>
                WorkerTokens2.SelectMany(wt => Enumerable.Range(0, wt.Count).Select(i => new IndexedWorkerToken(wt.Name, i)));

        #endregion



        #region main process logic

        protected override bool Action()
        {
            bool result = false;
            // Dispatches on the current state with the "Action_" prefix; Action_Created and
            // Action_Working carry that prefix and return bool, as the Func<bool> type argument
            // expects, and that bool becomes this step's result.
            FlowHelper.CallEnumMethod<MonitorWorkerBase, MonitorState, Func<bool>>(this, "Action_", _monitorState, action =>
            {
                result = action();
            }, null);
            return result;
        }

        /// <summary>
        /// Runs once, since nothing in this class sets the state back after it moves to Working.
        /// </summary>
        private bool Action_Created()
        {
            CreateAllWorkers();
            _monitorState = MonitorState.Working;
            return true;
        }

        /// <summary>
        /// Handles at most one command per call, and a queued command takes the step in place of
        /// testing.
        /// </summary>
        private bool Action_Working()
        {
            bool result;
            if (_commandsQueue.TryDequeue(out CommandRequest commandRequest))
            {
                try
                {
                    // Dispatches on the command's name with the "Action_Working_" prefix, which
                    // matches the three handlers below.
                    FlowHelper.CallEnumMethod<MonitorWorkerBase, Command, Action<CommandRequest>>(this, "Action_Working_", commandRequest.Command, a => a(commandRequest), null);
                }
                finally
                {
                    // The request is recorded in finally so that a PerformCommand caller is
                    // released even when the handler throws.
                    lock (_processedCommands)
                    {
                        _processedCommands.Add(commandRequest);
                    }
                }
                result = true;
            }
            else if (!_testingPaused)
            {
                result = Action_Working_Test();
            }
            else
                result = false;

            return result;
        }

        private void Action_Working_PauseTesting(CommandRequest commandRequest) => _testingPaused = true;
        private void Action_Working_ResumeTesting(CommandRequest commandRequest) => _testingPaused = false;
        private void Action_Working_RecreateAllWorkers(CommandRequest commandRequest)
        {
            // The parameter must be a WorkerBase array of workers to keep, each currently in
            // _workers; First throws for one that is not.
            WorkerBase[] activeWorkers = (WorkerBase[])commandRequest.Parameter;

            // Maps each kept worker back to its current key so the rebuild puts it in the same
            // slot.
            Dictionary<IndexedWorkerToken, WorkerBase> oldIndexedWorkersByKey = activeWorkers.ToDictionary(
                w => _workers.First(kvp => kvp.Value == w).Key);

            // Stops every other worker, then builds a fresh dictionary in which kept keys reuse
            // their worker and all other keys get a newly started one.
            StopAllWorkers(activeWorkers);
            CreateAllWorkers(oldIndexedWorkersByKey);
        }
        /// <summary>
        /// Returns true when at least one worker was replaced. The loop enumerates the token list
        /// rather than _workers, so entries can be replaced inside it.
        /// </summary>
        private bool Action_Working_Test()
        {
            bool isClean = false;
            foreach (IndexedWorkerToken workerKey in IndexedWorkerTokens)
            {
                WorkerBase worker = _workers.GetByKeyOrDefault(workerKey);
                if (worker == null)
                    throw new InvalidOperationException("Cannot test workers as the worker for token '" + workerKey + "' is missing. This indicates a serious problem.");

                // create a new worker for that worker name / tag.
                const int WORKER_DEAD_TIMEOUT_HOURS = 1;
                // A worker that fails Test against the one-hour limit is aborted and replaced
                // under the same key by a newly created, started worker.
                bool isLive = worker.Test(new TimeSpan(WORKER_DEAD_TIMEOUT_HOURS, 0, 0));
                if (!isLive)
                {
                    try
                    {
                        // Any exception from Abort is swallowed so that the replacement still
                        // happens.
                        worker.Abort(); // try to release as much resources as possible
                    }
                    catch
                    {
                    }
                    _workers[workerKey] = CreateWorker(workerKey.Name);
                    _workers[workerKey].Start();
                    isClean = true;
                }
            }
            return isClean;
        }

        #endregion


        /// <summary>
        /// Pauses the monitor first, then each child; Resume below follows the same order.
        /// </summary>
        public override void Pause()
        {
            base.Pause();
            foreach (WorkerBase worker in _workers.Values)
                worker.Pause();
        }
        public override void Resume()
        {
            base.Resume();
            foreach (WorkerBase worker in _workers.Values)
                worker.Resume();
        }

        /// <summary>
        /// Children are stopped before the base stop logic runs.
        /// </summary>
        protected override void OnStopping(EventArgs e)
        {
            StopAllWorkers();
            base.OnStopping(e);
        }

        #region worker creation / cleanup methods

        /// <summary>
        /// Always replaces _workers with a new dictionary built from the current token list; with
        /// no argument, every worker is newly created and started.
        /// </summary>
        private void CreateAllWorkers(Dictionary<IndexedWorkerToken, WorkerBase> existingWorkersByKey = null)
        {
            _workers = new Dictionary<IndexedWorkerToken, WorkerBase>();
            foreach (IndexedWorkerToken workerKey in IndexedWorkerTokens)
            {
                if (existingWorkersByKey != null && existingWorkersByKey.ContainsKey(workerKey))
                {
                    _workers[workerKey] = existingWorkersByKey[workerKey];
                }
                else
                {
                    _workers[workerKey] = CreateWorker(workerKey.Name);
                    _workers[workerKey].Start();
                }
            }
        }
        /// <summary>
        /// Called with no arguments, excluded is an empty array, so every worker is stopped.
        /// </summary>
        private void StopAllWorkers(params WorkerBase[] excluded)
        {
            foreach (WorkerBase worker in _workers.Values)
            {
                if (excluded != null && excluded.Contains(worker))
                    continue;
                worker.Stop();
            }
        }

        /// <summary>
        /// assumption is that the type is inside the same namespace as the monitor
        /// </summary>
        protected virtual WorkerBase CreateWorker(string tokenName)
        {
            // The creator is built once per token name and cached. GetType() is the concrete
            // monitor's type, so namespace A.B with token Foo gives "A.B.Foo," followed by the
            // assembly's full name.
            ObjectCreatorDelegate func = _workerCreatorsDict.GetByKeyOrAdd(tokenName, () =>
            {
                string asmQualifiedName = GetType().Namespace + "." + tokenName + "," + GetType().Assembly.FullName;
                Type type = Type.GetType(asmQualifiedName);
                return NewObjectHelper.GetCreator(type);
            });
            // The cast throws for a created type that does not derive from WorkerBase.
            WorkerBase newWorker = (WorkerBase)func();
            return newWorker;
        }
        #endregion

    }
}
