/*
 * Evaluates against a single data entry, which is wrapped as the only context in a new context
 * list.
 */
namespace MisaZo.Expressions
{
    public static class _IExpressionEvaluator_Extensions
    {
        public static T EvaluateForDataEntry<T>(this IExpressionEvaluator<T> This, object dataEntry)
        {
            return This.Evaluate(new ExpressionContextList { new DataEntryEvaluationContext(dataEntry) });
        }
    }
}
