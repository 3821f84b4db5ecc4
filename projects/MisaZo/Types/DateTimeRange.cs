/*
 * A mutable, serializable pair of start and end times. Nothing checks that Start comes before End,
 * and ToString joins both with " - " in their default format.
 */
using System;

namespace MisaZo.Types
{
    [Serializable]
    public struct DateTimeRange
    {
        private DateTime _start;
        private DateTime _end;

        public DateTimeRange(DateTime start, DateTime end)
        {
            _start = start;
            _end = end;
        }

        public DateTime Start { get { return _start; } set { _start = value; } }
        public DateTime End { get { return _end; } set { _end = value; } }

        public override string ToString()
        {
            return $"{_start} - {_end}";
        }
    }
}
