/*
 * Turns expression trees into ExpressionEvaluator objects, which pair an evaluate delegate with a
 * dispose delegate. The public entry point tests the expression's runtime type and sends it to a
 * specialised overload. Each overload first builds evaluators for its child expressions, then
 * captures them in a closure, so the whole tree is turned into evaluators once and can then be
 * evaluated many times against different contexts. Each dispose delegate disposes the child
 * evaluators it captured. Collection operators need a context that implements
 * ICollectionEvaluationContext, which binds lambda variables by name while items are enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MisaZo;
using System.Collections;
using MisaZo.Extensions;
using MisaZo.Expression;
using MisaZo.Interfaces;
using MisaZo;
using System.Text;
using ICollection = MisaZo.Expression.ICollection;

namespace MisaZo.Types
{
	/// <summary>
	/// Given an expression and a context, creates an evaluator that can be used to evaluate the expression.
	/// </summary>
	/// <typeparam name="TContext"></typeparam>
	public class ExpressionEvaluatorCreator<TContext> : IExpressionEvaluatorCreator<TContext>
	{
		#region IExpressionEvaluatorCreator Members

	    /// <summary>
	    /// Dispatches on the runtime type: concrete expression classes first, then the unary,
	    /// binary, multiple, iterated-collection and collection interfaces, in that order. If a
	    /// type matches more than one test, the first match wins. Any other type throws
	    /// NotImplementedException.
	    /// </summary>
	    public virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(IExpression<TResult> expression)
        {
		    Literal<TResult> literalExpression; 

		    if ((literalExpression = expression as Literal<TResult>) != null) return CreateEvaluator(literalExpression);
		    else if (expression is Iif<TResult>) return CreateEvaluator((Iif<TResult>)expression);
		    else if (expression is CastImplicit<TResult>) return CreateEvaluator((CastImplicit<TResult>)expression);
		    else if (expression is CallExpression) return CreateEvaluator<TResult>((CallExpression)expression);
		    else if (expression is LambdaVariable) return CreateEvaluator<TResult>((LambdaVariable)expression);
		    else if (expression is Wrapper) return CreateEvaluator<TResult>((Wrapper)expression);
		    else if (expression is Today) return CreateEvaluator<TResult>((Today)expression);
		    else if (expression is ToDelimitedString) return CreateEvaluator<TResult>((ToDelimitedString)expression);
		    else if (expression is Property) return CreateEvaluator<TResult>((Property)expression);
		    else if (expression is StartsWith) return CreateEvaluator<TResult>((StartsWith)expression);
		    else if (expression is EndsWith) return CreateEvaluator<TResult>((EndsWith)expression);


		    IUnary unaryExpression;

		    if ((unaryExpression = expression as IUnary) != null) return CreateEvaluator<TResult>(unaryExpression);

		    IBinary binaryExpression;

		    if ((binaryExpression = expression as IBinary) != null) return CreateEvaluator<TResult>(binaryExpression);

		    IMultiple multipleExpression;

		    if ((multipleExpression = expression as IMultiple) != null) return CreateEvaluator<TResult>(multipleExpression);

		    IIteratedCollection iteratedCollectionExpression;

		    if ((iteratedCollectionExpression = expression as IIteratedCollection) != null) return CreateEvaluator<TResult>(iteratedCollectionExpression);

		    ICollection collectionExpression;

		    if ((collectionExpression = expression as ICollection) != null) return CreateEvaluator<TResult>(collectionExpression);

			throw new NotImplementedException();
        }
		/// <summary>
		/// The value is captured when the evaluator is built. There are no children, so the dispose
		/// delegate is null.
		/// </summary>
		protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(Literal<TResult> expression)
        {
		    return new ExpressionEvaluator<TContext, TResult>(context => expression.Value, null);
        }
		/// <summary>
		/// All three child evaluators are built up front. On each call only the branch chosen by
		/// the condition is evaluated.
		/// </summary>
		protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(Iif<TResult> expression)
        {
			var conditionEvaluator = CreateEvaluator(expression.Condition);
			var thenEvaluator = CreateEvaluator(expression.Then);
			var elseEvaluator = CreateEvaluator(expression.Else);

		    return new ExpressionEvaluator<TContext, TResult>(context => conditionEvaluator.Evaluate(context) ? thenEvaluator.Evaluate(context) : elseEvaluator.Evaluate(context),
                delegate
		        {
                    conditionEvaluator.Dispose();
                    thenEvaluator.Dispose();
                    elseEvaluator.Dispose();
		        });
        }
		/// <summary>
		/// Evaluates the operand and casts the boxed result to TResult. The conversion is a plain
		/// cast, not Convert.ChangeType.
		/// </summary>
		protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(CastImplicit<TResult> expression)
        {
            var operandEvaluator = CreateEvaluator(expression.Operand);

            return new ExpressionEvaluator<TContext, TResult>(context => (TResult)operandEvaluator.Evaluate(context), 
                delegate
                {
                    operandEvaluator.Dispose();
                });
        }
		/// <summary>
		/// Unwraps the inner expression twice and treats it as an object-typed expression. The call
		/// evaluator simply forwards its value, cast to TResult.
		/// </summary>
		protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(CallExpression expression)
		{
		    var operandEvaluator = CreateEvaluator((IExpression<object>)expression.Expression.Expression);

		    return new ExpressionEvaluator<TContext, TResult>(context => (TResult)operandEvaluator.Evaluate(context), 
                delegate
                {
                    operandEvaluator.Dispose();
                });
		}
		/// <summary>
		/// The context type is checked when the evaluator is built. At evaluation time the variable
		/// is read from the context's LambdaVariables, so it must be bound by an enclosing Select
		/// or Where that is being enumerated.
		/// </summary>
		protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(LambdaVariable expression)
		{
		    CreateEvaluator_IteratedCollection_EnsureContext();
            return new ExpressionEvaluator<TContext, TResult>(context => (TResult)((ICollectionEvaluationContext)context).LambdaVariables[expression.Name], null);
		}
		/// <summary>
		/// Only wrapped DateTime expressions are supported. Any other wrapped value throws
		/// NotImplementedException.
		/// </summary>
		protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(Wrapper wrapper2)
		{
		    var dateTimeExpr = wrapper2.Value as IExpression<DateTime>;
		    if (dateTimeExpr != null)
		    {
		        // The double cast through object lets a DateTime be returned as the generic
		        // TResult. The dispose delegate is null, so the inner evaluator is not disposed
		        // here.
		        var dateTimeEvaluator = CreateEvaluator(dateTimeExpr);
		        return new ExpressionEvaluator<TContext, TResult>(context => (TResult)(object)dateTimeEvaluator.Evaluate(context), null);
		    }

            throw new NotImplementedException();
        }

		protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(Today today)
		{
		    // DateTime.Today is read on each evaluation, not once when the evaluator is built.
		    return new ExpressionEvaluator<TContext, TResult>(context => (TResult)(object)DateTime.Today, null);
		}
		protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(ToDelimitedString expression)
		{
			var sourceEvaluator = CreateEvaluator(expression.Source);

            return new ExpressionEvaluator<TContext, TResult>(
            context =>
            {
                // A new StringBuilder is made for each evaluation. AppendDelimited receives the
                // evaluated source, the expression's delimiter and a callback that appends each
                // item to that builder.
                var sb = new StringBuilder();
                sb.AppendDelimited(sourceEvaluator.Evaluate(context), expression.Delimiter, x => sb.Append(x));
                return (TResult)(object)sb.ToString();
            },
            delegate
            {
                sourceEvaluator.Dispose();
            });
        }

        /// <summary>
        /// The object expression is evaluated first. Each Path step then indexes into a nested
        /// Dictionary&lt;string, object&gt;. For example, Path ["a", "b"] on {a: {b: 5}} yields 5.
        /// Every intermediate value must be such a dictionary, and every key must be present.
        /// </summary>
        protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(Property expression)
        {
            var objEvaluator = CreateEvaluator((IExpression<object>)expression.Object);

            return new ExpressionEvaluator<TContext, TResult>(
                delegate(TContext context)
                {
                    object value = objEvaluator.Evaluate(context);

                    foreach (var step in expression.Path) value = ((Dictionary<string, object>)value)[step];

                    return (TResult)value;
                },
                delegate
                {
                    objEvaluator.Dispose();
                });

        }

        /// <summary>
        /// Compares with InvariantCultureIgnoreCase, so "Hello" starts with "he" is true.
        /// </summary>
        protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(StartsWith expression)
        {
            var str = CreateEvaluator(expression.String);
            var fragment = CreateEvaluator(expression.Fragment);

		    return new ExpressionEvaluator<TContext, TResult>(context => (TResult)(object)str.Evaluate(context).StartsWith(fragment.Evaluate(context), StringComparison.InvariantCultureIgnoreCase),
                delegate
		        {
                    str.Dispose();
                    fragment.Dispose();
		        });
        }
        /// <summary>
        /// Same shape as StartsWith: a case-insensitive invariant-culture suffix test, with the
        /// bool boxed into TResult.
        /// </summary>
        protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(EndsWith expression)
        {
            var str = CreateEvaluator(expression.String);
            var fragment = CreateEvaluator(expression.Fragment);

		    return new ExpressionEvaluator<TContext, TResult>(context => (TResult)(object)str.Evaluate(context).EndsWith(fragment.Evaluate(context), StringComparison.InvariantCultureIgnoreCase),
                delegate
		        {
                    str.Dispose();
                    fragment.Dispose();
		        });
        }
        /// <summary>
        /// Covers only Equals, Subtract and Divide. Any other binary expression throws
        /// NotImplementedException.
        /// </summary>
        public virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(IBinary expression)
        {
			if (expression is Equals) return CreateEvaluator<TResult>((Equals)expression);
			if (expression is Subtract) return CreateEvaluator<TResult>((Subtract)expression);
			if (expression is Divide) return CreateEvaluator<TResult>((Divide)expression);

			throw new NotImplementedException();
        }
		protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(Equals equals)
		{
            // Uses object.Equals on the two boxed results. Two nulls compare equal, and boxed
            // values of different types, such as int 1 and long 1, are not equal.
            return CreateEvaluator_Binary(equals, (context, leftEvaluator, rightEvaluator) => (TResult)(object)object.Equals(leftEvaluator.Evaluate(context), rightEvaluator.Evaluate(context)));
        }
		protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(Subtract subtract)
		{
            // Rewrites a - b as a + (-b) and reuses the Add and Minus logic. For example, 10 - 3
            // becomes 10 + (-3) = 7, converted back to the type of the left operand.
            var expr = new Add { subtract.Left, (IExpression<object>)new Minus(subtract.Right) };
            return CreateEvaluator<TResult>(expr);
		}

		protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(Divide expression)
		{
		    return CreateEvaluator_Binary(expression,
                delegate (TContext context, ExpressionEvaluator<TContext, object> leftEvaluator, ExpressionEvaluator<TContext, object> rightEvaluator)
				{
                    object left = leftEvaluator.Evaluate(context);
                    object right = rightEvaluator.Evaluate(context);

                    // Both operands are converted to decimal before dividing. Dividing by zero
                    // raises DivideByZeroException.
                    decimal decimalLeft = (decimal)Convert.ChangeType(left, typeof (decimal));
                    decimal decimalRight = (decimal)Convert.ChangeType(right, typeof (decimal));

                    decimal result = decimalLeft / decimalRight;

				    // The quotient is converted back to the left operand's type. For example,
				    // Int32 7 / Int32 2 gives 3.5m, and Convert.ChangeType to Int32 rounds that to
				    // 4 rather than truncating to 3.
				    return (TResult)Convert.ChangeType(result, left.GetType());
				});
		}

		/// <summary>
		/// Shared helper for binary operators. It builds the left and right evaluators once and
		/// hands both, unevaluated, to the operator delegate, so each operator decides when and
		/// whether to evaluate them.
		/// </summary>
		protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator_Binary<TOperand, TResult>(IBinary<TOperand> binary, Func<TContext, ExpressionEvaluator<TContext, TOperand>, ExpressionEvaluator<TContext, TOperand>, TResult> evaluator)
		{
            var leftEvaluator = CreateEvaluator(binary.Left);
            var rightEvaluator = CreateEvaluator(binary.Right);

		    return new ExpressionEvaluator<TContext, TResult>(
                context => evaluator(context, leftEvaluator, rightEvaluator),
                delegate
				{
                    leftEvaluator.Dispose();
				    rightEvaluator.Dispose();
                });
		}

        /// <summary>
        /// Collection aggregates: only Sum is handled here. Anything else throws
        /// NotImplementedException.
        /// </summary>
        public virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(ICollection expression)
        {
			if (expression is Sum) return CreateEvaluator<TResult>((Sum)expression);

			throw new NotImplementedException();
        }

		protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(Sum expression)
		{
		    // When the source yields no non-null items, either the accumulator stays null or its
		    // Type stays null, and the result is default(TResult). Otherwise the decimal total is
		    // converted to the type of the first non-null item.
		    return CreateEvaluator_Collection<TResult, SumTempResult>(expression, 
                CreateEvaluator_Sum_PerformIteration<TResult>, 
		        tempResult => tempResult != null && tempResult.Type != null ? (TResult)Convert.ChangeType(tempResult.Value, tempResult.Type) : default(TResult));
		}

        /// <summary>
        /// Folds one item into the running sum. The accumulator is created on the first call, which
        /// is why it is passed by ref. Null items are skipped. For example, Int32 items 1, null, 2
        /// and 3 give Value 6m and Type Int32, and Sum returns 6.
        /// </summary>
        private static void CreateEvaluator_Sum_PerformIteration<TResult>(ref SumTempResult tempResult, object item)
        {
            if (tempResult == null)
            {
                tempResult = new SumTempResult { Value = new decimal(), Type = null };
            }
            if (item != null)
            {
                if (tempResult.Type == null)
                {
                    tempResult.Type = item.GetType();
                }
                tempResult.Value += (decimal)Convert.ChangeType(item, typeof(decimal));
            }
        }

        /// <summary>
        /// Accumulator for Sum: Value is the running decimal total, and Type is the runtime type of
        /// the first non-null item, which decides the result type.
        /// </summary>
        private class SumTempResult
        {
            public decimal Value;
            public Type Type;
        }

        /// <summary>
        /// Shared fold over a collection. On each evaluation the source is evaluated, the
        /// accumulator starts at default(TTemp), performIteration is applied to every item in
        /// order, and getResult turns the final accumulator into the value returned.
        /// </summary>
        protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator_Collection<TResult, TTemp>(ICollection expression, CollectionItemDelegate<TTemp> performIteration, Func<TTemp, TResult> getResult)
        {
            var sourceEvaluator = CreateEvaluator(expression.Source);

            return new ExpressionEvaluator<TContext, TResult>(
                delegate(TContext context)
                {
                    var items = sourceEvaluator.Evaluate(context);

                    TTemp tempResult = default(TTemp);

                    foreach (object item in items)
                        performIteration(ref tempResult, item);

                    return getResult(tempResult);
                },
                delegate
                {
                    sourceEvaluator.Dispose();
                });

        }

        /// <summary>
        /// The accumulator is passed by ref so a step can replace it, for example to create it on
        /// the first item.
        /// </summary>
        protected delegate void CollectionItemDelegate<TTemp>(ref TTemp tempResult, object item);

        /// <summary>
        /// Tries Select, then Where. Any other iterated collection throws NotImplementedException.
        /// </summary>
        public virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(IIteratedCollection expression)
        {
		    Select selectExpression;

		    if ((selectExpression = expression as Select) != null) return CreateEvaluator<TResult>(selectExpression);

		    Where whereExpression;

		    if ((whereExpression = expression as Where) != null) return CreateEvaluator<TResult>(whereExpression);

            throw new NotImplementedException();
        }

        protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(Select expression)
        {
            // Select applies its selector to every item. The predicate below always returns true,
            // so no item is filtered out.
            var selectorEvaluator = CreateEvaluator((IExpression<object>)expression.Selector);

            return CreateEvaluator_IteratedCollection<TResult>(expression, new ExpressionEvaluator<TContext, bool>(context => true, null), selectorEvaluator);
        }
        protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(Where expression)
        {
        
            var predicateEvaluator = CreateEvaluator(expression.Predicate);
            
            // Where yields each item that passes the predicate unchanged: the selector just reads
            // back the item bound to the lambda variable.
            var selectorEvaluator = new ExpressionEvaluator<TContext, object>(context => ((ICollectionEvaluationContext)context).LambdaVariables[expression.VariableName], null);

    		return CreateEvaluator_IteratedCollection<TResult>(expression, predicateEvaluator, selectorEvaluator);
        }



        /// <summary>
        /// Checks the context type when the evaluator is built. The returned value is the lazy
        /// sequence from the Enumerate method, so the predicate and selector run only when the
        /// caller enumerates the result.
        /// </summary>
        protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator_IteratedCollection<TResult>(IIteratedCollection expression, ExpressionEvaluator<TContext, bool> predicateEvaluator, ExpressionEvaluator<TContext, object> selectorEvaluator)
        {
            CreateEvaluator_IteratedCollection_EnsureContext();

            var sourceEvaluator = CreateEvaluator(expression.Source);

            return new ExpressionEvaluator<TContext, TResult>(
                delegate(TContext context)
                {
                    return (TResult)(object)CreateEvaluator_IteratedCollection_Enumerate(context, expression.VariableName, sourceEvaluator, predicateEvaluator, selectorEvaluator);
                },
                delegate
				{
				    sourceEvaluator.Dispose();
				    predicateEvaluator.Dispose();
				    selectorEvaluator.Dispose();
				});
        }

        /// <summary>
        /// Compares the generic context type, not a context instance, so a context type that
        /// doesn't implement ICollectionEvaluationContext fails while the tree is being built
        /// rather than later during evaluation.
        /// </summary>
        protected virtual void CreateEvaluator_IteratedCollection_EnsureContext()
        {
            if (!typeof(ICollectionEvaluationContext).IsAssignableFrom(typeof(TContext)))
            {
                throw new ArgumentException("The context type doesn't implement ICollectionEvaluationContext, hence collection evaluations aren't possible.");
            }
        }

        /// <summary>
        /// Iterator method: nothing in its body runs until the result is enumerated. The source is
        /// evaluated against a clone of the context. Each item is bound under variableName in the
        /// original context's LambdaVariables, and the predicate and selector are evaluated against
        /// that original context, which is where they can see the bound item.
        /// </summary>
        protected virtual IEnumerable CreateEvaluator_IteratedCollection_Enumerate(TContext context, string variableName, ExpressionEvaluator<TContext, IEnumerable> sourceEvaluator, ExpressionEvaluator<TContext, bool> predicateEvaluator, ExpressionEvaluator<TContext, object> selectorEvaluator)
        {
            IEnumerable sourceItems;
            ICollectionEvaluationContext contextWithCollectionEval;
            TContext clonedContext;
            foreach (object item in sourceItems = sourceEvaluator.Evaluate(clonedContext = (TContext)(contextWithCollectionEval = (ICollectionEvaluationContext)context).Clone()))
            {
                // A name that is already bound, for example by a nested collection using the same
                // variable name, throws InvalidOperationException instead of overwriting the outer
                // binding.
                if (contextWithCollectionEval.LambdaVariables.ContainsKey(variableName)) throw new InvalidOperationException("The lambda variable '" + variableName + "' is already defined in this context.");

                contextWithCollectionEval.LambdaVariables[variableName] = item;

                // The finally block also runs when the consumer stops enumerating early and the
                // iterator is disposed. This removes the binding so the context can be used again
                // by later evaluations.
                try
                {
                    if (predicateEvaluator.Evaluate(context))
                    {
                        var value = selectorEvaluator.Evaluate(context);
                        yield return value;
                    }
                }
                finally
                {
                    contextWithCollectionEval.LambdaVariables.Remove(variableName);
                }
            }
        }

        /// <summary>
        /// Covers only Concat, And, Or, Add, Maximum, Multiply and Coalesce. Any other n-ary
        /// expression throws NotImplementedException.
        /// </summary>
        public virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(IMultiple expression)
        {
			if (expression is Concat) return CreateEvaluator<TResult>((Concat)expression);
			if (expression is And) return CreateEvaluator<TResult>((And)expression);
			if (expression is Or) return CreateEvaluator<TResult>((Or)expression);
			if (expression is Add) return CreateEvaluator<TResult>((Add)expression);
			if (expression is Maximum) return CreateEvaluator<TResult>((Maximum)expression);
			if (expression is Multiply) return CreateEvaluator<TResult>((Multiply)expression);
			if (expression is Coalesce) return CreateEvaluator<TResult>((Coalesce)expression);
			
			throw new NotImplementedException();
        }

		protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(Concat expression)
		{
		    return CreateEvaluator_Multiple(expression, delegate(TContext context, IEnumerable<ExpressionEvaluator<TContext, string>> evaluators)
				{
                    // Evaluates every operand in order and joins the strings with string.Concat,
                    // which treats null strings as empty.
                    var temp = evaluators.Select(e => e.Evaluate(context));
                    return (TResult)(object)string.Concat(temp.ToArray());
				});
		}
		protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(And expression)
		{
		    return CreateEvaluator_Multiple(expression, delegate(TContext context, IEnumerable<ExpressionEvaluator<TContext, bool>> evaluators)
				{
                    // Short-circuits: evaluation stops at the first false operand. With no
                    // operands the result is true.
                    foreach (var evaluator in evaluators) if (!evaluator.Evaluate(context)) return (TResult)(object)false;

				    return (TResult)(object)true;
				});
		}
		protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(Or expression)
		{
		    return CreateEvaluator_Multiple(expression, delegate(TContext context, IEnumerable<ExpressionEvaluator<TContext, bool>> evaluators)
				{
                    // Short-circuits at the first true operand. With no operands the result is
                    // false.
                    foreach (var evaluator in evaluators) if (evaluator.Evaluate(context)) return (TResult)(object)true;

				    return (TResult)(object)false;
				});
		}
		protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(Add expression)
		{
		    return CreateEvaluator_Multiple(expression, delegate(TContext context, IEnumerable<ExpressionEvaluator<TContext, object>> evaluators)
                {
                    // The result takes the type of the first non-null operand. Leading nulls are
                    // replaced by the next value, and with no non-null operands the method returns
                    // null cast to TResult.
                    object value = null;

                    foreach (var evaluator in evaluators)
                    {
                        var newValue = evaluator.Evaluate(context);

                        if (value == null) value = newValue;
                        else
                        {
                            if (value is DateTime)
                            {
                                // A DateTime can only be followed by TimeSpan operands. For
                                // example, a date plus a TimeSpan of one day moves it one day
                                // forward, and anything else throws InvalidCastException.
                                if (newValue is TimeSpan)
                                {
                                    value = ((DateTime)value).Add((TimeSpan)newValue);
                                }
                                else
                                {
                                    throw new InvalidCastException("Can't add '" + newValue.GetType().Name + "' to a DateTime.");
                                }
                            }
                            else
                            {
                                // Numeric addition goes through decimal, then back to the first
                                // operand's type. For example, Int32 1 plus Double 2.6 gives 3.6m,
                                // which becomes Int32 4.
                                var decimalValue = (decimal)Convert.ChangeType(value, typeof(decimal));
                                var decimalNewValue = (decimal)Convert.ChangeType(newValue, typeof(decimal));

                                decimalValue += decimalNewValue;
                                value = Convert.ChangeType(decimalValue, value.GetType());
                            }
                            
                            
                        }
                    }

                    return (TResult)value;
                });
		}
		protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(Maximum expression)
		{
            return CreateEvaluator_Multiple(expression, delegate(TContext context, IEnumerable<ExpressionEvaluator<TContext, object>> evaluators)
            {
                // Keeps the largest value according to IComparable.CompareTo on the running
                // maximum, so every operand must be comparable with the others.
                IComparable max = null;

                foreach (var evaluator in evaluators)
                {
                    var current = (IComparable)evaluator.Evaluate(context);

                    if (max == null)
                    {
                        max = current;
                    }
                    else
                    {
                        // Only a strictly greater value replaces the maximum, so among equal
                        // values the earliest one is kept.
                        if (max.CompareTo(current) < 0) max = current;
                    }
                }

                return (TResult)max;
            });
		}
		protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(Multiply expression)
		{
		    return CreateEvaluator_Multiple(expression, delegate(TContext context, IEnumerable<ExpressionEvaluator<TContext, object>> evaluators)
                {
                    object value = null;

                    foreach (var evaluator in evaluators)
                    {
                        var newValue = evaluator.Evaluate(context);

                        // Like Add, the first non-null operand sets the result type.
                        if (value == null) value = newValue;
                        else
                        {
                            // Any DateTime operand reached as the running value rejects further
                            // operands, because date/time values cannot be multiplied.
                            if (value is DateTime)
                            {
                                    throw new InvalidCastException("Can't multiply a date/time value.");
                            }

                            var decimalValue = (decimal)Convert.ChangeType(value, typeof(decimal));
                            var decimalNewValue = (decimal)Convert.ChangeType(newValue, typeof(decimal));

                            // Multiplies in decimal and converts back. For example, Int32 2 times
                            // Double 2.5 gives 5m, which becomes Int32 5.
                            decimalValue *= decimalNewValue;
                            value = Convert.ChangeType(decimalValue, value.GetType());
                        }
                    }

                    return (TResult)value;
                });
		}
		protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(Coalesce expression)
		{
            return CreateEvaluator_Multiple(expression, delegate(TContext context, IEnumerable<ExpressionEvaluator<TContext, object>> evaluators)
				{
                    // Operands are evaluated in order, and evaluation stops at the first non-null
                    // result. If all are null, or there are no operands, the result is
                    // default(TResult).
                    foreach (var evaluator in evaluators)
                    {
                        var result = evaluator.Evaluate(context);

                        if (!Equals(result, null)) return (TResult)result;
                    }

                    return default(TResult);
				});
		}

		/// <summary>
		/// Shared helper for n-ary operators. It maps each operand to an evaluator and passes the
		/// evaluator sequence to the operator delegate, which controls how many operands are
		/// evaluated. The dispose delegate walks the same sequence.
		/// </summary>
		protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator_Multiple<TOperand, TResult>(IMultiple<TOperand> multiple, Func<TContext, IEnumerable<ExpressionEvaluator<TContext, TOperand>>, TResult> evaluator)
		{
            var evaluators = multiple.Operands.Select(e => CreateEvaluator(e));

		    return new ExpressionEvaluator<TContext, TResult>(context => evaluator(context, evaluators), 
                delegate
                {
                    foreach (var op in evaluators) op.Dispose();
                });
		}

        /// <summary>
        /// Covers only Not and Minus. Any other unary expression throws NotImplementedException.
        /// </summary>
        public virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(IUnary expression)
        {
			if (expression is Not) return CreateEvaluator<TResult>((Not)expression);
			if (expression is Minus) return CreateEvaluator<TResult>((Minus)expression);

			throw new NotImplementedException();
        }

        protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(Not expression)
        {
            return CreateEvaluator_Unary(expression, delegate(TContext context, ExpressionEvaluator<TContext, bool> operandEvaluator)
            {
                bool operand = operandEvaluator.Evaluate(context);
                // Boxes the negated bool so it can be returned as the generic TResult.
                return (TResult)(object)!operand;
            });
        }
        protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator<TResult>(Minus expression)
        {
            return CreateEvaluator_Unary(expression, delegate(TContext context, ExpressionEvaluator<TContext, object> operandEvaluator)
            {
                var operand = operandEvaluator.Evaluate(context);

                // A TimeSpan is negated directly. Other values are negated in decimal and
                // converted back to their own type, so Int32 5 becomes -5m and then Int32 -5.
                if (operand is TimeSpan) return (TResult)(object)((TimeSpan)operand).Negate();
                else
                {

                    return (TResult)Convert.ChangeType(-(decimal)Convert.ChangeType(operand, typeof(decimal)), operand.GetType());
                }
            });
        }
        /// <summary>
        /// Shared helper for unary operators. It builds the operand evaluator once, and the
        /// operator delegate chooses when to evaluate it. The dispose delegate disposes it.
        /// </summary>
        protected virtual ExpressionEvaluator<TContext, TResult> CreateEvaluator_Unary<TOperand, TResult>(IUnary<TOperand> unary, Func<TContext, ExpressionEvaluator<TContext, TOperand>, TResult> evaluator)
        {
            var operandEvaluator = CreateEvaluator(unary.Operand);

		    return new ExpressionEvaluator<TContext, TResult>(context => evaluator(context, operandEvaluator), 
                delegate
				{
				    operandEvaluator.Dispose();
				});
        }

        #endregion
    }
}
