/*
 * Built like the stored-procedure exception: no added state, and three constructors that pass
 * through to Exception.
 */
using System;

namespace TELLAVEL.GoodSql.Data.Sql
{
    public class InvalidTableStateException : Exception
    {
        public InvalidTableStateException()
        {
        }

        public InvalidTableStateException(string message) 
            : base(message)
        {
        }

        /// <summary>
        /// Lets callers reach the original failure through InnerException.
        /// </summary>
        public InvalidTableStateException(string message, Exception innerException) 
            : base(message, innerException)
        {
        }
    }
}
