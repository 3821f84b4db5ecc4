/*
 * An exception type with no members of its own; each constructor passes its arguments straight to
 * the matching Exception constructor.
 */
using System;

namespace TELLAVEL.GoodSql.Data.Sql
{
    public class InvalidStoredProcStateException : Exception
    {
        public InvalidStoredProcStateException()
        {
        }

        public InvalidStoredProcStateException(string message) 
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the wrapped cause available through InnerException.
        /// </summary>
        public InvalidStoredProcStateException(string message, Exception innerException) 
            : base(message, innerException)
        {
        }
    }
}
