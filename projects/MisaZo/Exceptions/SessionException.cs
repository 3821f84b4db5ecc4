/*
 * Serializable exception with only a parameterless constructor, whose Message override simply
 * returns the base message.
 */
using System;

namespace MisaZo.Exceptions;

[Serializable]
public class SessionException : Exception
{
    public override string Message
    {
        get { return base.Message; }
    }

    public SessionException()
    {
    }
}
