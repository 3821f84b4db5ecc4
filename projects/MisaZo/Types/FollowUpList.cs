/*
 * Collects actions and runs them together in Perform. Mode decides what happens when an action
 * fails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using MisaZo.Enums;
using MisaZo.Exceptions;
using MisaZo.Helpers;

namespace MisaZo.Types
{
    public class FollowUpList
    {
        private readonly List<Action> _actions = new List<Action>();
        private bool _performed = false;

        public FollowUpList()
        {
            Mode = FollowUpListMode.AbortAndRaiseException;
        }

        [DefaultValue(FollowUpListMode.AbortAndRaiseException)]
        public FollowUpListMode Mode { get; set; }

        public void Add(Action action)
        {
            _actions.Add(action);
        }

        public void Add<T>(Action<T> action, T state)
        {
            _actions.Add(() => { action(state); });
        }

        public void Perform()
        {
            // _performed is set only after a run that collected no exceptions, so a run that threw
            // can be performed again.
            if (_performed) throw new InvalidOperationException("Already performed.");
            List<Exception> exceptions = new List<Exception>();

            bool repeat;
            do
            {
                exceptions.Clear();
                bool foundDoerException = false;
                for (int i = 0; i < _actions.Count; i++)
                {
                    var action = _actions[i];
                    try
                    {
                        action();
                        // In the retry mode, an action that succeeds is removed and marks the pass
                        // as having made progress.
                        if (Mode == FollowUpListMode.IgnoreAndContinueAndTryAgainLater)
                        {
                            foundDoerException = true;
                            _actions.RemoveAt(i);
                            i--;
                        }
                    }
                    catch (Exception eo)
                    {
                        switch (Mode)
                        {
                            case FollowUpListMode.AbortAndRaiseException: throw;
                            case FollowUpListMode.IgnoreAndContinue:
                            case FollowUpListMode.IgnoreAndContinueAndTryAgainLater:
                                exceptions.Add(eo);
                                break;
                        }
                    }
                }

                // In the retry mode, passes repeat while failed actions remain and the last pass
                // ran at least one action successfully. With B then A, where B fails until A has
                // run, pass one fails B and removes A, and pass two runs B.
                repeat = _actions.Count > 0 && foundDoerException && Mode == FollowUpListMode.IgnoreAndContinueAndTryAgainLater;
            } while (repeat);

            // Only the failures of the final pass are reported, bundled in a
            // FollowUpListException.
            if (exceptions.Count > 0)
            {
                throw new FollowUpListException(exceptions);
            }

            _performed = true;
        }
    }
}
