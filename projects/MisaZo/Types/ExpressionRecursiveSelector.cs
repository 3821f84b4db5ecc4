/*
 * Walks an expression and its Dependencies depth first, lazily yielding each node the predicate
 * accepts before any of its descendants. Nodes the predicate rejects are still descended into, and
 * a dependency reached along two paths is yielded twice.
 */
using System.Collections.Generic;
using Expression;
using MisaZo.Interfaces;

namespace MisaZo.Types {
    public class ExpressionRecursiveSelector : IExpressionRecursiveSelector {
        public IEnumerable<IExpression> EnumerateRecursively(IExpression expression, System.Func<IExpression, bool> predicate) {
            if (predicate(expression)) {
                yield return expression;
            }

            foreach (var dependency in expression.Dependencies) {
                foreach (var item in this.EnumerateRecursively(dependency, predicate)) {
                    yield return item;
                }
            }
        }
    }
}
