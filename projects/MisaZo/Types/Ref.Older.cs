/*
 * Wraps a value behind a get/set pair. When delegates are supplied, reads and writes go through
 * them; otherwise they use a private field.
 */
using System;

namespace MisaZo.Types {
    public class Ref<T> {
        T _value;

        readonly Func<T> _getValue;
        readonly Action<T> _setValue;

        /// <summary>
        /// Converting reads Value, so a Ref&lt;T&gt; can stand wherever a T is expected.
        /// </summary>
        public static implicit operator T(Ref<T> reference) {
            return reference.Value;
        }

        public Ref(Func<T> getValue, Action<T> setValue) {
            _getValue = getValue;
            _setValue = setValue;
        }

        /// <summary>
        /// The getter and setter fall back independently, so a null getter paired with a setter
        /// reads the field while writes go to the delegate.
        /// </summary>
        public T Value {
            get {
                if (_getValue != null)
                    return _getValue();

                return _value;
            }
            set {
                if (_setValue != null)
                    _setValue(value);
                else
                    _value = value;
            }
        }
    }

    public static class Ref {
        public static Ref<T> Create<T>(Func<T> getValue, Action<T> setValue) {
            return new Ref<T>(getValue, setValue);
        }
    }
}
