/*
 * Filters a recursive walk of an expression tree down to nodes of type T, using a type test as the
 * predicate and then a cast.
 */
using System.Collections.Generic;
using System.Linq;
using MisaZo.Interfaces;
using MisaZo.Types.Expression;

namespace MisaZo.Expressions
{
    public static class _IExpressionRecursiveSelector_Extensions
    {
        public static IEnumerable<T> EnumerateRecursively<T>(this IExpressionRecursiveSelector This, IExpression expression) where T : IExpression
        {
            return This.EnumerateRecursively(expression, e => e is T).Cast<T>();
        }
    }
}
