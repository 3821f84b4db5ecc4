/*
 * Holds one value that can be read as either T1 or T2, storing only the side that was last set or
 * read and converting on demand through events. _way marks the current side, 0 for First and 1 for
 * Second. Reading the other side raises the matching convert event, stores the answer in that
 * side's field and makes that side current. Example: set Second to x, then read First, and
 * ConvertSecondToFirst turns x into the stored first value; reading Second afterwards converts
 * back from that first value.
 */
using System;
using MisaZo.Events;

namespace MisaZo.Types
{
    public class MultiWayValue<T1, T2>
    {
        private int _way;
        private T1 _first;
        private T2 _second;

        public T1 First
        {
            get => GetValue(0, ref _first, ConvertToFirst);
            set { _first = value; _way = 0; }
        }

        public T2 Second
        {
            get => GetValue(1, ref _second, ConvertToSecond);
            set { _second = value; _way = 1; }
        }

        public event EventHandler<ParameterNeedValueEventArgs<T2, T1>> ConvertSecondToFirst;
        public event EventHandler<ParameterNeedValueEventArgs<T1, T2>> ConvertFirstToSecond;

        /// <summary>
        /// The field is passed by ref so the converted result is stored in it. Because _way starts
        /// at 0, First returns its default without any conversion.
        /// </summary>
        protected virtual T GetValue<T>(int index, ref T value, Func<T> converter)
        {
            if (_way != index)
            {
                value = converter();
                _way = index;
            }
            return value;
        }
        protected virtual T1 ConvertToFirst()
        {
            switch (_way)
            {
                case 1:
                    var e = new ParameterNeedValueEventArgs<T2, T1>(_second);
                    OnConvertSecondToFirst(e);
                    return e.Value;

                default:
                    throw new InvalidOperationException();
            }
        }
        protected virtual T2 ConvertToSecond()
        {
            switch (_way)
            {
                case 0:
                    var e = new ParameterNeedValueEventArgs<T1, T2>(_first);
                    OnConvertFirstToSecond(e);
                    return e.Value;

                default:
                    throw new InvalidOperationException();
            }
        }

        protected virtual void OnConvertSecondToFirst(ParameterNeedValueEventArgs<T2, T1> e) { ConvertSecondToFirst?.Invoke(this, e); }
        protected virtual void OnConvertFirstToSecond(ParameterNeedValueEventArgs<T1, T2> e) { ConvertFirstToSecond?.Invoke(this, e); }
    }
}
