/*
 * Memoizes the result of one method call by turning the call expression into a string key and
 * checking a chain of caches before invoking it.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using MisaZo.Interfaces;

namespace MisaZo.Types
{
    /// <summary>
    /// Cache methods which have unchanging results, return the result if result is already cached.
    /// </summary>
    public class CachedChannel
    {
        private readonly ICache[] _caches;

        public CachedChannel(ICache[] caches)
        {
            _caches = caches;
        }

        public TResult Perform<TResult>(Expression<Func<TResult>> action)
        {
            MethodCallExpression methodCallExpression = action.Body as MethodCallExpression;
            // The key joins member name, method name and each argument's evaluated value with
            // underscores, e.g. () => _repo.Get(5) gives "_repo_Get_5"; the body must be a call on
            // a field or property.
            string encodedMethodCall = ((MemberExpression)methodCallExpression.Object).Member.Name
                + "_" + methodCallExpression.Method.Name
                + string.Concat(methodCallExpression.Arguments.Select(e => "_" + Expression.Lambda<Func<object>>(Expression.Convert(e, typeof(object))).Compile().Invoke()));

            object result;

            foreach (ICache cache in _caches)
            {
                result = cache[encodedMethodCall];
                // The first non-null hit wins, so a null result is never treated as cached.
                if (result != null)
                    return (TResult)result;
            }

            TResult resultTyped = action.Compile().Invoke();

            // On a miss the computed result is stored in every cache.
            foreach (ICache cache in _caches)
            {
                cache[encodedMethodCall] = resultTyped;
            }

            return resultTyped;
        }
    }
}
