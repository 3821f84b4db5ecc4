/*
 * Contract for walking an expression recursively and yielding the expressions that satisfy a given
 * predicate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MisaZo.Types.Expression;

namespace MisaZo.Interfaces
{
    public interface IExpressionRecursiveSelector
    {
        IEnumerable<IExpression> EnumerateRecursively(IExpression expression, Func<IExpression, bool> predicate);
    }
}
