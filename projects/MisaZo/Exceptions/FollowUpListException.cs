/*
 * Groups several exceptions under one thrown exception, exposing the given sequence through
 * Exceptions; the base message stays the default.
 */
using System;
using System.Collections.Generic;

namespace MisaZo.Exceptions
{
    public class FollowUpListException : Exception
    {
        public FollowUpListException(IEnumerable<Exception> exceptions)
        {
            Exceptions = exceptions;
        }
        public IEnumerable<Exception> Exceptions { get; private set; }
    }
}
