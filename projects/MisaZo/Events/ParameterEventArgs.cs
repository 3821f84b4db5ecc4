/*
 * Event arguments that carry one read-only parameter plus the Handled flag; the non-generic Create
 * lets callers build one with T inferred from the argument.
 */
using System.ComponentModel;

namespace MisaZo.Events
{
    public static class ParameterEventArgs
    {
        public static ParameterEventArgs<T> Create<T>(T parameter)
        {
            return new ParameterEventArgs<T>(parameter);
        }
    }

    public class ParameterEventArgs<T> : HandledEventArgs
    {
        private T _parameter;

        public ParameterEventArgs(T parameter)
        {
            _parameter = parameter;
        }

        public T Parameter
        {
            get { return _parameter; }
        }
    }
}
