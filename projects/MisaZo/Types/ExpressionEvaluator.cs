/*
 * Wraps an evaluation delegate and an optional cleanup action: Evaluate passes the context to the
 * delegate, and Dispose runs the cleanup if one was given.
 */
using System;

namespace MisaZo.Types
{
    public class ExpressionEvaluator<TContext, TResult> : IDisposable
    {
        /// <summary>
        /// Lets a plain Func be used where an evaluator is expected, with no dispose action
        /// attached.
        /// </summary>
        public static implicit operator ExpressionEvaluator<TContext, TResult>(
            Func<TContext, TResult> evaluate) =>
            new ExpressionEvaluator<TContext, TResult>(evaluate);

        public ExpressionEvaluator(
            Func<TContext, TResult> evaluate, 
            Action dispose = null)
        {
            _evaluate = evaluate;
            _dispose = dispose;
        }

        readonly Func<TContext, TResult> _evaluate;
        readonly Action _dispose;        

        
        public TResult Evaluate(TContext context)
        {
            return _evaluate(context);
        }

        
        public void Dispose()
        {
            // With no dispose action, Dispose does nothing.
            _dispose?.Invoke();
        }
    }
}
