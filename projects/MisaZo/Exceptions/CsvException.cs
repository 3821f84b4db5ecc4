/*
 * Exception for CSV failures with the usual three constructors: no arguments, a message, or a
 * message plus an inner exception.
 */
using System;

namespace MisaZo.Exceptions
{
    public class CsvException : Exception
    {
        public CsvException()
        {
        }

        public CsvException(string message)
            : base(message)
        {
        }

        public CsvException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
