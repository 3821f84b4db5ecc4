/*
 * Contract for producing an evaluator bound to one context type from a typed expression.
 */
using MisaZo.Types;
using MisaZo.Types.Expression;

namespace MisaZo.Interfaces
{
    public interface IExpressionEvaluatorCreator<TContext>
    {
        ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(IExpression<TResult> expression);
    }
}
