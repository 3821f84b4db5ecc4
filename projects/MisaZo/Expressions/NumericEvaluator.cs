/*
 * Folds a sequence of boxed numbers into one value with caller-supplied operations, one per
 * numeric kind, promoting the running result along int, long, decimal and double as wider operands
 * arrive. Each step widens the operand or accumulator to the wider of the two kinds and runs the
 * matching operation. Initializers turn the first operand into the starting accumulator; overloads
 * without them pass identity functions.
 */
namespace MisaZo.Expressions {
    using System;
    using System.Collections.Generic;

    public class NumericEvaluator {
        public virtual Boolean NumericOperation<TResult>(IEnumerable<Object?>               operands, out TResult result, Func<Int32, Int32, Object> intOperation,
                                                         Func<Int64, Int64, Object>         longOperation, Func<Decimal, Decimal, Object> decimalOperation,
                                                         Func<Double, Double, Object>       doubleOperation) {
            return NumericOperation(operands, out result, intOperation, i => i, longOperation, l => l,
                                    decimalOperation, d => d, doubleOperation, d => d);
        }

        public virtual Boolean NumericOperation<TResult>(IEnumerable<Object?>               operands, out TResult result, Func<Int32, Int32, Object> intOperation,
                                                         Func<Int32, Object>                intInitialize, Func<Int64, Int64, Object> longOperation,
                                                         Func<Int64, Object>                longInitialize, Func<Decimal, Decimal, Object> decimalOperation,
                                                         Func<Decimal, Object>              decimalInitialize, Func<Double, Double, Object> doubleOperation,
                                                         Func<Double, Object>               doubleInitialize) {
            // result stays default on every early exit, both for a null operand and for a
            // non-numeric one.
            result = default;

            Object? operationResult = null;
            foreach ( var operand in operands ) {
                // A null operand ends the fold at once and reports success, so the caller sees
                // true with a default result; later operands are not examined.
                if ( operand == null ) {
                    return true;
                }

                if ( !NumericOperation(ref operationResult, operand, intOperation, intInitialize, longOperation,
                                       longInitialize, decimalOperation, decimalInitialize, doubleOperation, doubleInitialize) ) {
                    return false;
                }
            }

            // The accumulator's runtime type is whatever the last operation or initializer
            // returned, and this cast must match it.
            result = (TResult)operationResult;

            return true;
        }

        public virtual Boolean NumericOperation(ref Object? result, Object operand, Func<Int32, Int32, Object> intOperation,
                                                Func<Int64, Int64, Object> longOperation, Func<Decimal, Decimal, Object> decimalOperation,
                                                Func<Double, Double, Object> doubleOperation) {
            return NumericOperation(ref result, operand, intOperation, i => i, longOperation, l => l,
                                    decimalOperation, d => d, doubleOperation, d => d);
        }

        /// <summary>
        /// Worked example with addition lambdas over 2 (int), 3L and 1.5: the first call sees a
        /// null result and stores intInitialize(2); 3L is not an int kind, so the long branch runs
        /// longOperation(2, 3); 1.5 takes the double branch, which converts the long 5 to 5.0 and
        /// runs doubleOperation(5.0, 1.5), giving 6.5.
        /// </summary>
        public virtual Boolean NumericOperation(ref Object? result, Object operand, Func<Int32, Int32, Object> intOperation, Func<Int32, Object> intInitialize,
                                                Func<Int64, Int64, Object> longOperation, Func<Int64, Object> longInitialize,
                                                Func<Decimal, Decimal, Object> decimalOperation, Func<Decimal, Object> decimalInitialize,
                                                Func<Double, Double, Object> doubleOperation, Func<Double, Object> doubleInitialize) {
            // Operand kinds are tested from narrowest to widest; since every int kind also passes
            // the long test, this order keeps small integers on the int path.
            if ( NumericOperation_IsInt(operand) ) {
                var oInt = (Int32)Convert.ChangeType(operand, typeof(Int32));
                // A null accumulator means this is the first operand, so the initializer supplies
                // the starting value.
                if ( result == null ) {
                    result = intInitialize( oInt );
                } else if ( NumericOperation_IsInt(result) ) {
                    var rInt = (Int32)Convert.ChangeType(result, typeof(Int32));
                    result = intOperation( rInt, oInt );
                } else if ( NumericOperation_IsLong(result) ) {
                    var rLong = (Int64)Convert.ChangeType(result, typeof(Int64));
                    result = longOperation( rLong, oInt );
                } else if ( result is Decimal ) {
                    var rDecimal = (Decimal)Convert.ChangeType(result, typeof(Decimal));
                    var oDecimal = (Decimal)oInt;
                    result = decimalOperation( rDecimal, oDecimal );
                } else if ( NumericOperation_IsDouble(result) ) {
                    var rDouble = (Double)Convert.ChangeType(result, typeof(Double));
                    var oDouble = (Double)oInt;
                    result = doubleOperation( rDouble, oDouble );
                }
            } else if ( NumericOperation_IsLong(operand) ) {
                var oLong = (Int64)Convert.ChangeType(operand, typeof(Int64));
                if ( result == null ) {
                    result = longInitialize( oLong );
                } else if ( NumericOperation_IsLong(result) ) {
                    var rLong = (Int64)Convert.ChangeType(result, typeof(Int64));
                    result = longOperation( rLong, oLong );
                } else if ( result is Decimal ) {
                    var rDecimal = (Decimal)Convert.ChangeType(result, typeof(Decimal));
                    var oDecimal = (Decimal)oLong;
                    result = decimalOperation( rDecimal, oDecimal );
                } else if ( NumericOperation_IsDouble(result) ) {
                    var rDouble = (Double)Convert.ChangeType(result, typeof(Double));
                    var oDouble = (Double)oLong;
                    result = doubleOperation( rDouble, oDouble );
                }
            } else if ( operand is Decimal oDecimal ) {
                if ( result == null ) {
                    result = decimalInitialize( oDecimal );
                } else if ( NumericOperation_IsLong(result) ) {
                    var rLong    = (Int64)Convert.ChangeType(result, typeof(Int64));
                    var rDecimal = (Decimal)rLong;
                    result = decimalOperation( rDecimal, oDecimal );
                } else if ( result is Decimal rDecimal ) {
                    result = decimalOperation( rDecimal, oDecimal );
                } else if ( NumericOperation_IsDouble(result) ) {
                    var rDouble = (Double)Convert.ChangeType(result, typeof(Double));
                    var oDouble = (Double)oDecimal;
                    result = doubleOperation( rDouble, oDouble );
                }
            } else if ( NumericOperation_IsDouble(operand) ) {
                var oDouble = (Double)Convert.ChangeType(operand, typeof(Double));
                if ( result == null ) {
                    result = doubleInitialize( oDouble );
                } else if ( NumericOperation_IsLong(result) ) {
                    var rLong   = (Int64)Convert.ChangeType(result, typeof(Int64));
                    var rDouble = (Double)rLong;
                    result = doubleOperation( rDouble, oDouble );
                } else if ( result is Decimal rDecimal ) {
                    var rDouble = (Double)rDecimal;
                    result = doubleOperation( rDouble, oDouble );
                } else if ( NumericOperation_IsDouble(result) ) {
                    var rDouble = (Double)Convert.ChangeType(result, typeof(Double));
                    result = doubleOperation( rDouble, oDouble );
                }
            } else {
                return false;
            }

            return true;
        }

        /// <summary>
        /// UInt32 counts as int only up to Int32.MaxValue; 3000000000u fails here and takes the
        /// long path instead.
        /// </summary>
        protected virtual Boolean NumericOperation_IsInt(Object value) {
            return value is SByte || value is Byte || value is Int16 || value is UInt16 || value is Int32 || (value is UInt32 u && u <= Int32.MaxValue);
        }

        /// <summary>
        /// Includes every int kind, so callers must test IsInt first when they want the narrower
        /// path.
        /// </summary>
        protected virtual Boolean NumericOperation_IsLong(Object value) {
            return value is SByte || value is Byte || value is Int16 || value is UInt16 || value is Int32 || value is UInt32 || value is Int64 || (value is UInt64 ul && ul <= Int64.MaxValue);
        }

        /// <summary>
        /// UInt64 values above Int64.MaxValue fit no integer kind here, so they are handled as
        /// doubles.
        /// </summary>
        protected virtual Boolean NumericOperation_IsDouble(Object value) {
            return value is Single || value is Double || (value is UInt64 ul && ul > Int64.MaxValue);
        }
    }
}
