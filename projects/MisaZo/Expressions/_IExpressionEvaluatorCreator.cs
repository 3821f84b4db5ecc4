/*
 * Creates an evaluator when the expression's result type is known only at run time. It finds the
 * first IExpression<T> interface on the expression's runtime type and calls the generic
 * CreateEvaluator<T> through reflection with that T.
 */
using System;
using System.Linq;
using MisaZo.Types.Expression;

namespace MisaZo.Expressions
{
    public static class _IExpressionEvaluatorCreator_Extensions
    {
        public static IExpressionEvaluator CreateEvaluator(this IExpressionEvaluatorCreator This, IExpression expression)
        {
            // First throws if the expression implements no IExpression<> interface.
            Type expressionInterface = expression.GetType().GetInterfaces().First(i => typeof(IExpression<>).IsGenericDefinitionOf(i));

            var genericCreateEvaluatorMethod =
                typeof(IExpressionEvaluatorCreator)
                    .GetMethod(nameof(IExpressionEvaluatorCreator.CreateEvaluator))
                    .MakeGenericMethod(expressionInterface.GetGenericArguments()[0]);

            return (IExpressionEvaluator)genericCreateEvaluatorMethod.Invoke(This, new object[] { expression });
        }
    }
}
