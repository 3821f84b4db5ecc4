/*
 * Produces human-readable error messages for an expression; only switch expressions are checked,
 * and anything else gets an empty list.
 */
namespace MisaZo.Expressions {
    using System;
    using System.Collections.Generic;
    using Interfaces;
    using Types.Expression;

    public class ExpressionValidator : IExpressionValidator {
        public IEnumerable<String> Validate(IExpression expression) {
            if ( expression is ISwitch switchExpression ) {
                return Validate( switchExpression );
            }

            return new String[ 0 ];
        }

        /// <summary>
        /// Messages are produced lazily, case by case in order, with case numbers counted from
        /// zero; overriding this changes the rules for switches only.
        /// </summary>
        protected virtual IEnumerable<String> Validate(ISwitch expression) {
            var usedConstants = new HashSet<Object?>();
            var i             = 0;
            foreach ( var switchCase in expression.Cases ) {
                if ( switchCase.Constant == null ) {
                    yield return $"The case constant for case #{i} is missing.";
                }

                if ( switchCase.Statement == null ) {
                    yield return $"The case statement for case #{i} is missing.";
                }

                // The set accepts null, so a second case whose constant is missing is also
                // reported as a duplicate.
                if ( usedConstants.Contains( switchCase.Constant ) ) {
                    yield return $"The case constant '{switchCase.Constant}' for case #{i} already exists.";
                }

                usedConstants.Add( switchCase.Constant );
                ++i;
            }
        }
    }
}
