/*
 * Lets a handler supply a value of type T; assigning Value, even the default, also sets Handled to
 * true.
 */
using System.ComponentModel;

namespace MisaZo.Events
{
    public class NeedValueEventArgs<T> : HandledEventArgs
    {
        private T _value = default(T);
        public T Value
        {
            get { return _value; }
            set
            {
                _value = value;
                Handled = true;
            }
        }
    }
}
