/*
 * Exceptions that carry a typed response, and optionally a second typed value, to whoever catches
 * them; the static Create helpers let the type arguments be inferred. Because the two-value form
 * derives from the one-value form, a catch of BusinessException<T> also catches
 * BusinessException<T, TAdditional> with the same T.
 */
namespace MisaZo.Exceptions;

using System;

public static class BusinessException
{
    public static BusinessException<T> Create<T>(T response) => new BusinessException<T>(response);
    public static BusinessException<T, TAdditional> Create<T, TAdditional>(T response, TAdditional additional) => new BusinessException<T, TAdditional>(response, additional);
}

public class BusinessException<T> : Exception
{
    /// <summary>
    /// No message is passed to the base Exception, so Message is the default text the base class
    /// supplies.
    /// </summary>
    public BusinessException(T response)
    {
        Response = response;
    }

    public T Response
    {
        get;
        private set;
    }
}

public class BusinessException<T, TAdditional> : BusinessException<T>
{
    public BusinessException(T response, TAdditional additional)
        : base(response)
    {
        Additional = additional;
    }

    public TAdditional Additional
    {
        get;
        private set;
    }
}
