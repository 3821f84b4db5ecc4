/*
 * Serializable exception with only a parameterless constructor; Message returns the base message
 * unchanged.
 */
using System;

namespace MisaZo.Exceptions;

[Serializable]
public class UserException : Exception
{
    public override string Message
    {
        get { return base.Message; }
    }

    public UserException()
    {
    }
}
