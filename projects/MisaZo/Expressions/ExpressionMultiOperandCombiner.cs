/*
 * Merges two expressions into one n-ary node of type TMultiple, appending to an existing node of
 * that type instead of nesting a new one, so repeated combining builds a flat operand list.
 */
namespace MisaZo.Expressions {
    using System;
    using Types.Expression;

    public class ExpressionMultiOperandCombiner {
        public IExpression Combine<TMultiple>(IExpression existing, IExpression? added)
            where TMultiple : class, IMultiple, new() {
            // A null existing returns added unchanged; only both null throws.
            if ( existing == null ) {
                return added ?? throw new ArgumentNullException( nameof(added), $"At least one of '{nameof(existing)}' or '{nameof(added)}' is required." );
            }

            if ( existing is TMultiple multiple ) {
                multiple.AddOperand( added );
                return existing;
            } else {
                multiple = new TMultiple();
                multiple.AddOperand( existing );
                multiple.AddOperand( added );
                return multiple;
            }
        }
    }
}
