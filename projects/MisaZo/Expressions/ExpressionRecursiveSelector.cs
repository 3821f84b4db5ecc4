/*
 * Lazily walks an expression tree depth-first through Dependencies, yielding in pre-order every
 * node the predicate accepts.
 */
namespace MisaZo.Expressions {
    using System;
    using System.Collections.Generic;
    using Interfaces;
    using Types.Expression;

    public class ExpressionRecursiveSelector : IExpressionRecursiveSelector {
        public IEnumerable<IExpression> EnumerateRecursively(IExpression expression, Func<IExpression, bool> predicate) {
            if ( expression == null ) {
                throw new ArgumentNullException();
            }

            // The node is tested before its dependencies, so a parent always precedes its matching
            // descendants.
            if ( predicate( expression ) ) {
                yield return expression;
            }

            // No visited set is kept, so a node reachable through two dependency paths is yielded
            // once per path.
            foreach ( var variableParameter in expression.Dependencies ) {
                if ( variableParameter == null ) {
                    continue;
                }

                foreach ( var variableParameterExpression in EnumerateRecursively( variableParameter, predicate ) ) {
                    yield return variableParameterExpression;
                }
            }
        }
    }
}
