/*
 * BeginUpdate and EndUpdate calls nest through a level counter. At level zero, Raise runs the
 * action at once; inside an update it only marks a raise as pending and stores or merges the
 * argument. When the outermost EndUpdate finds a raise pending, it fires Ended and then runs the
 * action unless suppressed, so many raises become one.
 */
using System;

namespace MisaZo.Types
{
    // Purpose: Join together multiple independent aggregated events to only raise the event once when ended

    public class EventJoiner
    {
        private readonly Action _action;
        public EventJoiner(Action action)
        {
            _action = action;
        }

        private object _argument;
        private readonly Func<object, object, object> _mergeArguments = null;
        public EventJoiner(Action<object> action, Func<object, object, object> mergeArguments = null)
        {
            // The action reads the stored argument, which is reset to null after each completed
            // raise.
            _action = () => { action(_argument); };
            _mergeArguments = mergeArguments;
        }

        public event EventHandler Began;
        public event EventHandler Ended;


        private int _level = 0;
        private bool _raiseWhenDone = false;
        public void BeginUpdate()
        {
            if (_level == 0)
            {
                // Began fires only when the outermost update opens; Ended fires only if something
                // was raised inside it.
                _raiseWhenDone = false;
                Began?.Invoke(this, EventArgs.Empty);
            }
            _level++;
        }
        public void EndUpdate(bool suppress = false)
        {
            if (_level > 0)
            {
                _level--;
                if (_level == 0 && _raiseWhenDone)
                {
                    Ended?.Invoke(this, EventArgs.Empty);
                    if (!suppress) _DoRaise();
                    _argument = null;
                }
            }
        }
        public void Raise(object argument = null)
        {
            if (_level == 0)
            {
                _argument = argument;
                _DoRaise();
                _argument = null;
            }
            else
            {
                _raiseWhenDone = true;
                if (_mergeArguments == null) _argument = argument;
                else _argument = _mergeArguments(_argument, argument);
            }
        }
        public void Update(Action operation, bool suppress = false)
        {
            this.BeginUpdate();
            try { operation(); }
            finally { this.EndUpdate(suppress); }
        }

        private void _DoRaise()
        {
            _action();
        }
    }
}
