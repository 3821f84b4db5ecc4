/*
 * Turns expression trees into evaluators. Each CreateEvaluator overload builds the child
 * evaluators of one node once, then returns an ExpressionEvaluator whose delegate evaluates those
 * children against an ExpressionContextList at run time, and whose dispose action disposes them.
 * The public generic entry point runs in three steps: CreatingEvaluator subscribers may supply an
 * evaluator first, a generic expression whose last generic argument does not fit TResult is
 * rerouted, and then DoCreateEvaluator dispatches by interface tests or by a reflected, cached
 * overload lookup. Collection operators share two templates: a lazy collection-to-collection
 * stream driven by init, selector and finalize callbacks, and an eager fold to a single value that
 * can stop early. Lambda variables, named parameters, global variables and the data entry come
 * from context objects held in the context list, and iterated collections and calls build their
 * own copy of that list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using MisaZo.Comparers;
using MisaZo.Enums;
using MisaZo.Events;
using MisaZo.Expressions;
using MisaZo.Helpers;
using MisaZo.ObjectIndexing;
using MisaZo.PropertiesAccessors;
using MisaZo.Types;
using MisaZo.Types.Expression;

namespace MisaZo.Expressions
{
	public partial class ExpressionEvaluatorCreator : IExpressionEvaluatorCreator
	{
		/// <summary>
		/// Static, so it is shared by every instance. Keyed by TResult, each entry lists the
		/// CreateEvaluator overloads closed over that result type, plus a memo of which overload
		/// takes a given concrete expression type.
		/// </summary>
		private static readonly Dictionary<Type, ResultTypeCache> _cacheByTresult = new Dictionary<Type, ResultTypeCache>();

		/// <summary>
		/// Fold state for ElementAt. Index counts down the items still to skip, and Item receives
		/// the element found once Index reaches zero.
		/// </summary>
		private class ElementAtTempResult
		{
			public int Index;
			public object? Item;
		}

		/// <summary>
		/// Fold state for CollectionContains. Item is the value searched for, evaluated once per
		/// evaluation, and Result becomes true at the first equal element.
		/// </summary>
		private class CollectionContainsTempResult
		{
			public object? Item;
			public bool Result;
		}

		/// <summary>
		/// Per-evaluation state of an iterated collection. Temp is the caller's own state,
		/// ThisCallCollectionEvaluationContext carries the lambda variable binding, and
		/// ThisCallContext is the context list handed to the selector.
		/// </summary>
		private class IteratedCollectionTempResult<TTemp>
		{
			public TTemp Temp = default!;
			public CollectionEvaluationContext ThisCallCollectionEvaluationContext = null!;
			public ExpressionContextList ThisCallContext = null!;
		}

		/// <summary>
		/// AllGenericMethods holds every non-public instance CreateEvaluator with exactly one
		/// generic argument, already closed over the cache's result type. MethodsByExpressionType
		/// remembers which of these takes a given expression type as its first parameter.
		/// </summary>
		private class ResultTypeCache
		{
			public MethodInfo[] AllGenericMethods = null!;
			public Dictionary<Type, MethodInfo> MethodsByExpressionType = new Dictionary<Type, MethodInfo>();
		}

		/// <summary>
		/// Sets up the fold state before the first item. It runs even when the source evaluates to
		/// null.
		/// </summary>
		protected delegate void CollectionInitDelegate<TTemp>(ExpressionContextList context, ref TTemp tempResult);

		/// <summary>
		/// Folds one item into the state. Returning false stops the iteration, and the remaining
		/// items are never read.
		/// </summary>
		protected delegate bool CollectionItemDelegate<TTemp>(ref TTemp tempResult, object item);

		/// <summary>
		/// Runs after every source item has been processed, even when the source is null. The items
		/// it returns are appended to the output, and null appends nothing.
		/// </summary>
		protected delegate IEnumerable? CollectionToCollectionFinalizeDelegate<TTemp>(ExpressionContextList context, IEnumerable? source, TTemp tempResult);

		/// <summary>
		/// Maps one source item to zero or more output items. Null and an empty sequence both emit
		/// nothing.
		/// </summary>
		protected delegate IEnumerable? CollectionToCollectionSelectorDelegate<TTemp>(ExpressionContextList context, ref TTemp tempResult, object item);

		/// <summary>
		/// Runs before iteration. Through the ref parameters it can both replace the source and
		/// create fresh state for this evaluation.
		/// </summary>
		protected delegate void IteratedCollectionInitDelegate<TTemp>(ExpressionContextList context, ref IEnumerable source, ref TTemp tempResult);

		/// <summary>
		/// Called once per item after the item has been bound as the lambda variable in the context
		/// it receives.
		/// </summary>
		protected delegate IEnumerable? IteratedCollectionSelectorDelegate<TTemp>(ExpressionContextList context, TTemp tempResult);

		/// <summary>
		/// Used by the arithmetic, comparison and rounding operators to handle numeric operands.
		/// </summary>
		public NumericEvaluator NumericEvaluator { get; set; } = new();

		/// <summary>
		/// Switch uses it to match the operand against case constants, honoring the CaseSensitive
		/// flag.
		/// </summary>
		public EqualityEvaluator EqualityEvaluator { get; set; } = new();

		/// <summary>
		/// Per-instance cache of adapter delegates bound to this instance, keyed by TResult. The
		/// values are typed IDictionary because the delegate type inside each one depends on
		/// TResult.
		/// </summary>
		private readonly Dictionary<Type, IDictionary> _delegatesByResultTypeAndExpressionType = new Dictionary<Type, IDictionary>();

		/// <summary>
		/// Read only when a CallExpression is evaluated, so it must be set before any call is
		/// evaluated, not before evaluators are built.
		/// </summary>
		public INamedExpressionGetter NamedExpressionGetter { protected get; set; } = null!;

		public virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(IExpression<TResult> expression)
		{
			// A null expression is rejected before any subscriber or dispatch logic runs.
			if (expression == null) { throw new ArgumentNullException(); }

			// Subscribers of CreatingEvaluator get the first chance. When they set Handled, their
			// Value is returned as is and normal dispatch is skipped.
			var e = new ParameterNeedValueEventArgs<IExpression, IExpressionEvaluator>(expression);
			OnCreatingEvaluator(e);
			if (e.Handled)
			{
				return (IExpressionEvaluator<TResult>)e.Value;
			}

			// When a generic expression's last generic argument is neither TResult nor has
			// IEnumerable of it equal to TResult, the typed overloads cannot be closed over
			// TResult, so the non-generic overload is used and its result cast. For example, with
			// last argument int and TResult object, neither test matches and the call is rerouted,
			// while TResult IEnumerable<int> passes.
			var expressionType = expression.GetType();
			if (expressionType.IsGenericType)
			{
				var genArgs = expressionType.GetGenericArgumentsWithoutNested().ToArray();
				if (genArgs.Length != 0 && genArgs[genArgs.Length - 1] != typeof(TResult) && typeof(IEnumerable<>).MakeGenericType(genArgs[genArgs.Length - 1]) != typeof(TResult))
				{
					return (IExpressionEvaluator<TResult>)(object)this.CreateEvaluator((IExpression)expression);
				}
			}

			// A null result from dispatch becomes a NotImplementedException that names the
			// expression type.
			var result = DoCreateEvaluator(expression);
			if (result == null)
			{
				throw new NotImplementedException("Expression of type '" + expression.GetType().Name + "' not implemented.");
			}
			return result;
		}

		/// <summary>
		/// The value is read from the expression on every evaluation, not captured when the
		/// evaluator is built.
		/// </summary>
		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(Literal<TResult> expression)
		{
			return new ExpressionEvaluator<TResult>(expression, context => expression.Value);
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(Wrapper expression)
		{
			// The inner evaluator is returned unchanged when it already has the requested result
			// type. Otherwise it is wrapped with a cast, and disposing the wrapper disposes it.
			var evaluator = CreateEvaluator(expression.Value);
			if (evaluator is not IExpressionEvaluator<TResult> r)
			{
				r = new ExpressionEvaluator<TResult>(expression, context => (TResult)evaluator.Evaluate(context), evaluator.Dispose);
			}
			return r;
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(Today expression)
		{
			// Date.Today is read on each evaluation, so the value follows the clock rather than
			// the creation time.
			return new ExpressionEvaluator<TResult>(expression, _ => (TResult)(object)Date.Today);
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(Now expression)
		{
			// DateTime.Now is read on each evaluation and gives local time.
			return new ExpressionEvaluator<TResult>(expression, _ => (TResult)(object)DateTime.Now);
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(IProperty expression)
		{
			// Only the owning object gets an evaluator. The path is turned into a string and
			// resolved on each evaluation.
			var objEvaluator = CreateEvaluator(expression.Object);



			return new ExpressionEvaluator<TResult>(expression, context =>
			{
				var o = (object?)objEvaluator.Evaluate(context);
				// A null owning object skips the path lookup. That case and a null property value
				// both yield default(TResult).
				if (o != null)
					o = PropertyPathHelper.GetValue(o, AccessorManager.GetStringPath(expression.Path));
				if (o == null)
					return default!;
				return (TResult)o;
			},
			() =>
			{
				objEvaluator.Dispose();
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(GlobalVariable expression)
		{
			return new ExpressionEvaluator<TResult>(expression, context =>
			{
				// The global variable is looked up by name in the GlobalVariableEvaluationContext
				// found in the context list at evaluation time.
				var evalContext = context.Get<GlobalVariableEvaluationContext>(false);
				return (TResult)evalContext.GlobalVariables[expression.Name];
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(NewObject expression)
		{
			// Child evaluators are created once. Every value is treated as an object expression,
			// whatever its declared type.
			var properties = expression.Properties.Select(p => new
			{
				p.Name,
				ValueExpression = (IExpression<object>)p.Value,
				ValueEvaluator = CreateEvaluator((IExpression<object>)p.Value),
			}).ToArray();

			return new ExpressionEvaluator<TResult>(expression, context =>
			{
				// Each evaluation returns a new dictionary, so callers never share results. A
				// repeated property name keeps the value evaluated last.
				var result = new Dictionary<string, object?>();
				foreach (var p in properties)
				{

					result[p.Name] = p.ValueEvaluator.Evaluate(context);
				}
				return (TResult)(object)result;
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(CollectionRange expression)
		{
			var startEvaluator = CreateEvaluator(expression.Start);
			var countEvaluator = CreateEvaluator(expression.Count);

			return new ExpressionEvaluator<TResult>(expression, context =>
			{
				var start = startEvaluator.Evaluate(context);
				var count = countEvaluator.Evaluate(context);
				// Both bounds are evaluated again on each evaluation. For example, start 3 and
				// count 4 give 3, 4, 5, 6, and a negative count makes Enumerable.Range throw
				// ArgumentOutOfRangeException.
				return (TResult)(object)Enumerable.Range(start, count);
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(MisaZo.Types.Expression.GetType expression)
		{
			return this.CreateEvaluator_Unary<object, TResult>(expression, (contexts, operand) =>
			{
				// A null operand yields null instead of throwing.
				return (TResult)(object)operand?.GetType()!;
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(IDataEntry expression)
		{
			return new ExpressionEvaluator<TResult>(expression, contexts =>
			{
				// Returns the DataEntry stored in the DataEntryEvaluationContext of the current
				// context list.
				return (TResult)contexts.Get<DataEntryEvaluationContext>(false).DataEntry;
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(DateAdd expression)
		{
			var dateEvaluator = this.CreateEvaluator(expression.Date);
			var numberEvaluator = this.CreateEvaluator(expression.Number);
			return new ExpressionEvaluator<TResult>(expression, contexts =>
			{
				var date = dateEvaluator.Evaluate(contexts);
				var number = numberEvaluator.Evaluate(contexts);
				// The three day parts all mean adding whole days. Year rebuilds the date with the
				// same month and day, while Month delegates to AddMonths.
				switch (expression.Part)
				{
					case DatePartType.Year:
						return (TResult)(object)new Date(date.Year + number, date.Month, date.Day);
					case DatePartType.Month:
						return (TResult)(object)date.AddMonths(number);
					case DatePartType.DayOfWeek:
					case DatePartType.DayOfMonth:
					case DatePartType.DayOfYear:
						return (TResult)(object)(date + new DaySpan(number));
					default:
						throw new NotImplementedException();
				}
			}, () =>
			{
				dateEvaluator.Dispose();
				numberEvaluator.Dispose();
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(DateDiff expression)
		{
			var startEvaluator = this.CreateEvaluator(expression.Start);
			var endEvaluator = this.CreateEvaluator(expression.End);
			return new ExpressionEvaluator<TResult>(expression, contexts =>
			{
				var start = startEvaluator.Evaluate(contexts);
				var end = endEvaluator.Evaluate(contexts);
				// The difference is always computed as end against start through the Date helpers.
				// The three day parts share the day count.
				switch (expression.Part)
				{
					case DatePartType.Year:
						return (TResult)(object)end.DiffYears(start);
					case DatePartType.Month:
						return (TResult)(object)end.DiffMonths(start);
					case DatePartType.DayOfWeek:
					case DatePartType.DayOfMonth:
					case DatePartType.DayOfYear:
						return (TResult)(object)end.DiffDays(start);
					default:
						throw new NotImplementedException();
				}
			}, () =>
			{
				startEvaluator.Dispose();
				endEvaluator.Dispose();
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(DateTimeAdd expression)
		{
			var dateTimeEvaluator = this.CreateEvaluator(expression.DateTime);
			var numberEvaluator = this.CreateEvaluator(expression.Number);
			return new ExpressionEvaluator<TResult>(expression, contexts =>
			{
				var dateTime = dateTimeEvaluator.Evaluate(contexts);
				var number = numberEvaluator.Evaluate(contexts);
				// The day parts add a DaySpan of that many days. The other parts use the matching
				// DateTime Add method with the integer amount.
				switch (expression.Part)
				{
					case DateTimePartType.Year:
						return (TResult)(object)dateTime.AddYears(number);
					case DateTimePartType.Month:
						return (TResult)(object)dateTime.AddMonths(number);
					case DateTimePartType.DayOfWeek:
					case DateTimePartType.DayOfMonth:
					case DateTimePartType.DayOfYear:
						return (TResult)(object)(dateTime + new DaySpan(number));
					case DateTimePartType.Hour:
						return (TResult)(object)dateTime.AddHours(number);
					case DateTimePartType.Minute:
						return (TResult)(object)dateTime.AddMinutes(number);
					case DateTimePartType.Second:
						return (TResult)(object)dateTime.AddSeconds(number);
					case DateTimePartType.Millisecond:
						return (TResult)(object)dateTime.AddMilliseconds(number);
					default:
						throw new NotImplementedException();
				}
			}, () =>
			{
				dateTimeEvaluator.Dispose();
				numberEvaluator.Dispose();
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(DateTimeDiff expression)
		{
			var startEvaluator = this.CreateEvaluator(expression.Start);
			var endEvaluator = this.CreateEvaluator(expression.End);
			return new ExpressionEvaluator<TResult>(expression, contexts =>
			{
				var start = startEvaluator.Evaluate(contexts);
				var end = endEvaluator.Evaluate(contexts);
				// Calendar parts use the DateTime helpers, and clock parts return fractional
				// totals of end minus start. For example, ends 90 minutes apart give 1.5 for Hour
				// and 90 for Minute.
				switch (expression.Part)
				{
					case DateTimePartType.Year:
						return (TResult)(object)end.DiffYears(start);
					case DateTimePartType.Month:
						return (TResult)(object)end.DiffMonths(start);
					case DateTimePartType.DayOfWeek:
					case DateTimePartType.DayOfMonth:
					case DateTimePartType.DayOfYear:
						return (TResult)(object)end.DiffDays(start);
					case DateTimePartType.Hour:
						return (TResult)(object)(end - start).TotalHours;
					case DateTimePartType.Minute:
						return (TResult)(object)(end - start).TotalMinutes;
					case DateTimePartType.Second:
						return (TResult)(object)(end - start).TotalSeconds;
					case DateTimePartType.Millisecond:
						return (TResult)(object)(end - start).TotalMilliseconds;
					default:
						throw new NotImplementedException();
				}
			}, () =>
			{
				startEvaluator.Dispose();
				endEvaluator.Dispose();
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(DateTimeConvertTimeZone expression)
		{
			{
				var dateTimeEE = this.CreateEvaluator(expression.DateTime);
				var fromTimeZoneIdEE = this.CreateEvaluator(expression.FromTimeZoneId);
				var toTimeZoneIdEE = this.CreateEvaluator(expression.ToTimeZoneId);
				return new ExpressionEvaluator<TResult>(expression, contexts =>
				{
					var dateTime = dateTimeEE.Evaluate(contexts);

					// A null DateTime short-circuits to null, and the time zone ids are then not
					// evaluated. Unknown ids make ConvertTimeBySystemTimeZoneId throw
					// TimeZoneNotFoundException.
					if (dateTime.HasValue)
					{
						var fromTimeZoneId = fromTimeZoneIdEE.Evaluate(contexts);
						var toTimeZoneId = toTimeZoneIdEE.Evaluate(contexts);
						return (TResult)(object)TimeZoneInfo.ConvertTimeBySystemTimeZoneId(dateTime.Value, fromTimeZoneId, toTimeZoneId);
					}
					else
					{
						return (TResult)(object)null!;
					}
				}, () =>
				{
					dateTimeEE.Dispose();
					fromTimeZoneIdEE.Dispose();
					toTimeZoneIdEE.Dispose();
				});
			}
		}

		public virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(IBinary expression)
		{
			// Dispatches an untyped binary node to its typed overload. A binary type not listed
			// here throws NotImplementedException.
			if (expression is Equals equals) return CreateEvaluator<TResult>(equals);

			if (expression is Subtract subtract) return CreateEvaluator<TResult>(subtract);
			if (expression is Divide divide) return CreateEvaluator<TResult>(divide);
			if (expression is Greater greater) return CreateEvaluator<TResult>(greater);
			if (expression is GreaterOrEquals greaterOrEquals) return CreateEvaluator<TResult>(greaterOrEquals);
			if (expression is Less less) return CreateEvaluator<TResult>(less);
			if (expression is LessOrEquals lessOrEquals) return CreateEvaluator<TResult>(lessOrEquals);
			if (expression is Xor xorX) return CreateEvaluator<TResult>(xorX);
			if (expression is ModuloLong moduloXLong) return CreateEvaluator<TResult>(moduloXLong);
			if (expression is ModuloInt moduloXInt) return CreateEvaluator<TResult>(moduloXInt);
			throw new NotImplementedException();
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(Equals equals)
		{
			return this.CreateEvaluator_Binary<object, TResult>(equals, (context, leftValue, rightValue) =>
			{
				object? temp = null;
				// Both numeric calls share temp, the first seeded with the left value and the
				// second applying the comparison with the right value. Only when both report
				// success is temp the result. Otherwise the non-numeric rules below apply.
				if (this.NumericEvaluator.NumericOperation(ref temp, leftValue, (l, r) => l == r, x => x, (l, r) => l == r, x => x, (l, r) => l == r, x => x, (l, r) => l == r, x => x) &&
					this.NumericEvaluator.NumericOperation(ref temp, rightValue, (l, r) => l == r, x => x, (l, r) => l == r, x => x, (l, r) => l == r, x => x, (l, r) => l == r, x => x))
				{
					return (TResult)temp;
				}
				else if (leftValue is string s && rightValue is string s2)
				{
					// Strings use invariant culture and ignore case unless CaseSensitive is set.
					return (TResult)(object)string.Equals(s, s2, equals.CaseSensitive ? StringComparison.InvariantCulture : StringComparison.InvariantCultureIgnoreCase);
				}
				else if (leftValue is Type t && rightValue is string s3)
				{
					// A Type is compared by its short Name. For example, typeof(string) equals
					// "string" case-insensitively, because its Name is "String".
					return (TResult)(object)string.Equals(t.Name, s3, equals.CaseSensitive ? StringComparison.InvariantCulture : StringComparison.InvariantCultureIgnoreCase);
				}
				else if (leftValue is string s4 && rightValue is Type t2)
				{
					return (TResult)(object)string.Equals(s4, t2.Name, equals.CaseSensitive ? StringComparison.InvariantCulture : StringComparison.InvariantCultureIgnoreCase);
				}
				else
				{
					// Falls back to static object.Equals, so two nulls are equal and null against
					// a value is not.
					return (TResult)(object)Equals(leftValue, rightValue);
				}
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(Subtract expression)
		{
			return this.CreateEvaluator_Binary<object, TResult>(expression, (context, leftValue, rightValue) =>
			{
				{
					// A null on either side gives default(TResult) before any type test.
					if (leftValue == null || rightValue == null) return default!;
					if (this.NumericEvaluator.NumericOperation<TResult>(new[] { leftValue, rightValue }, out var numResult, (l, r) => l - r, (l, r) => l - r, (l, r) => l - r, (l, r) => l - r))
					{
						return numResult;
					}
					else if (leftValue is DateTime dt1)
					{
						// DateTime minus DateTime gives a TimeSpan, while DateTime minus TimeSpan
						// gives a DateTime. Any other right operand throws.
						if (rightValue is DateTime dt2) return (TResult)(object)dt1.Subtract(dt2);
						if (rightValue is TimeSpan ts2) return (TResult)(object)dt1.Subtract(ts2);
						throw new NotImplementedException();
					}
					else if (leftValue is Date d1)
					{
						if (rightValue is DaySpan d2) return (TResult)(object)(d1 - d2);
						if (rightValue is Date d3) return (TResult)(object)(d1 - d3);
						// An int on the right of a Date counts as days. For example, a Date minus
						// 7 is the same as subtracting a DaySpan of 7.
						if (rightValue is int days) return (TResult)(object)(d1 - new DaySpan(days));
						throw new NotImplementedException();
					}
					else if (leftValue is TimeSpan ts1)
					{
						if (rightValue is TimeSpan ts2) return (TResult)(object)ts1.Subtract(ts2);
						throw new NotImplementedException();
					}
					throw new NotImplementedException();
				}

			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(Divide expression)
		{
			return this.CreateEvaluator_Binary<object, TResult>(expression, (context, leftValue, rightValue) =>
			{
				// A null on either side gives default(TResult). Non-numeric operands throw
				// NotImplementedException.
				if (leftValue == null || rightValue == null) return default!;
				if (this.NumericEvaluator.NumericOperation<TResult>(new[] { leftValue, rightValue }, out var numResult, (l, r) => l / r, (l, r) => l / r, (l, r) => l / r, (l, r) => l / r))
				{
					return numResult;
				}
				else
				{
					throw new NotImplementedException();
				}
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(Greater expression)
		{
			return this.CreateEvaluator_Binary<object, TResult>(expression, (context, leftValue, rightValue) =>
			{
				// Unlike Subtract there is no null short-circuit. Numeric operands are tried
				// first, then the temporal pairs.
				if (this.NumericEvaluator.NumericOperation<TResult>(new[] { leftValue, rightValue }, out var numResult, (l, r) => l > r, (l, r) => l > r, (l, r) => l > r, (l, r) => l > r))
				{
					return numResult;
				}
				else if (leftValue is DateTime dt1 && rightValue is DateTime dt2)
				{
					return (TResult)(object)(dt1 > dt2);
				}
				else if (leftValue is Date d1 && rightValue is Date d2)
				{
					return (TResult)(object)(d1 > d2);
				}
				else if (leftValue is DateTime dt1_2 && rightValue is Date d2_2)
				{
					// Mixed DateTime and Date pairs compare only the date part. A DateTime at noon
					// on the same day as a Date is therefore not greater than it.
					return (TResult)(object)(dt1_2.GetDate() > d2_2);
				}
				else if (leftValue is Date d1_2 && rightValue is DateTime dt2_2)
				{
					return (TResult)(object)(d1_2 > dt2_2.GetDate());
				}
				else if (leftValue is TimeSpan d1_3 && rightValue is TimeSpan d2_3)
				{
					return (TResult)(object)(d1_3 > d2_3);
				}
				else
				{
					throw new NotImplementedException();
				}
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(GreaterOrEquals expression)
		{
			return this.CreateEvaluator_Binary<object, TResult>(expression, (context, leftValue, rightValue) =>
			{
				// Uses the same cascade as Greater: numeric first, then DateTime, Date, mixed
				// pairs by date part, and TimeSpan. Anything else throws.
				if (this.NumericEvaluator.NumericOperation<TResult>(new[] { leftValue, rightValue }, out var numResult, (l, r) => l >= r, (l, r) => l >= r, (l, r) => l >= r, (l, r) => l >= r))
				{
					return numResult;
				}
				else if (leftValue is DateTime dt1 && rightValue is DateTime dt2)
				{
					return (TResult)(object)(dt1 >= dt2);
				}
				else if (leftValue is Date d1 && rightValue is Date d2)
				{
					return (TResult)(object)(d1 >= d2);
				}
				else if (leftValue is DateTime dt1_2 && rightValue is Date d2_2)
				{
					return (TResult)(object)(dt1_2.GetDate() >= d2_2);
				}
				else if (leftValue is Date d1_2 && rightValue is DateTime dt2_2)
				{
					return (TResult)(object)(d1_2 >= dt2_2.GetDate());
				}
				else if (leftValue is TimeSpan d1_3 && rightValue is TimeSpan d2_3)
				{
					return (TResult)(object)(d1_3 >= d2_3);
				}
				else
				{
					throw new NotImplementedException();
				}
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(Less expression)
		{
			return this.CreateEvaluator_Binary<object, TResult>(expression, (context, leftValue, rightValue) =>
			{
				// Uses the same cascade as Greater with the operator reversed. Mixed DateTime and
				// Date pairs ignore the time of day.
				if (this.NumericEvaluator.NumericOperation<TResult>(new[] { leftValue, rightValue }, out var numResult, (l, r) => l < r, (l, r) => l < r, (l, r) => l < r, (l, r) => l < r))
				{
					return numResult;
				}
				else if (leftValue is DateTime dt1 && rightValue is DateTime dt2)
				{
					return (TResult)(object)(dt1 < dt2);
				}
				else if (leftValue is Date d1 && rightValue is Date d2)
				{
					return (TResult)(object)(d1 < d2);
				}
				else if (leftValue is DateTime dt1_2 && rightValue is Date d2_2)
				{
					return (TResult)(object)(dt1_2.GetDate() < d2_2);
				}
				else if (leftValue is Date d1_2 && rightValue is DateTime dt2_2)
				{
					return (TResult)(object)(d1_2 < dt2_2.GetDate());
				}
				else if (leftValue is TimeSpan d1_3 && rightValue is TimeSpan d2_3)
				{
					return (TResult)(object)(d1_3 < d2_3);
				}
				else
				{
					throw new NotImplementedException();
				}
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(LessOrEquals expression)
		{
			return this.CreateEvaluator_Binary<object, TResult>(expression, (context, leftValue, rightValue) =>
			{
				// Uses the same cascade as Greater. Two equal dates, or a DateTime and a Date on
				// the same day, compare true.
				if (this.NumericEvaluator.NumericOperation<TResult>(new[] { leftValue, rightValue }, out var numResult, (l, r) => l <= r, (l, r) => l <= r, (l, r) => l <= r, (l, r) => l <= r))
				{
					return numResult;
				}
				else if (leftValue is DateTime dt1 && rightValue is DateTime dt2)
				{
					return (TResult)(object)(dt1 <= dt2);
				}
				else if (leftValue is Date d1 && rightValue is Date d2)
				{
					return (TResult)(object)(d1 <= d2);
				}
				else if (leftValue is DateTime dt1_2 && rightValue is Date d2_2)
				{
					return (TResult)(object)(dt1_2.GetDate() <= d2_2);
				}
				else if (leftValue is Date d1_2 && rightValue is DateTime dt2_2)
				{
					return (TResult)(object)(d1_2 <= dt2_2.GetDate());
				}
				else if (leftValue is TimeSpan d1_3 && rightValue is TimeSpan d2_3)
				{
					return (TResult)(object)(d1_3 <= d2_3);
				}
				else
				{
					throw new NotImplementedException();
				}
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(Xor expression)
		{
			return this.CreateEvaluator_Binary<bool, TResult>(expression, (context, leftValue, rightValue) =>
			{
				// Both operands are evaluated, so there is no short-circuit. For example, true xor
				// true is false.
				return (TResult)(object)(leftValue ^ rightValue);
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(ModuloLong expression)
		{
			return this.CreateEvaluator_Binary<long, TResult>(expression, (context, leftValue, rightValue) =>
			{
				// The C# remainder takes the sign of the dividend, so -7 % 3 is -1. A zero divisor
				// throws DivideByZeroException.
				return (TResult)(object)(leftValue % rightValue);
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(ModuloInt expression)
		{
			return this.CreateEvaluator_Binary<int, TResult>(expression, (context, leftValue, rightValue) =>
			{
				// Same semantics as the long version but on int operands.
				return (TResult)(object)(leftValue % rightValue);
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator_Binary<TOperand, TResult>(IBinary<TOperand> expression, Func<ExpressionContextList, TOperand, TOperand, TResult> evaluator)
		{
			// Left and right evaluators are built once. On every evaluation both are evaluated,
			// left before right, before the callback runs.
			var leftEvaluator = this.CreateEvaluator(expression.Left);
			var rightEvaluator = this.CreateEvaluator(expression.Right);
			return new ExpressionEvaluator<TResult>(expression, context =>
			{
				return evaluator(context, leftEvaluator.Evaluate(context), rightEvaluator.Evaluate(context));
			}, () =>
			{
				leftEvaluator.Dispose();
				rightEvaluator.Dispose();
			});
		}

		public virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(IIteratedCollection expression)
		{
			// Dispatches an untyped iterated collection. Only Select, SelectMany, Where and
			// OrderBy are handled here.
			if (expression is ISelect select) return CreateEvaluator<TResult>(select);
			if (expression is ISelectMany selectMany) return CreateEvaluator<TResult>(selectMany);
			if (expression is IWhere where) return CreateEvaluator<TResult>(where);
			if (expression is IOrderBy orderBy) return CreateEvaluator<TResult>(orderBy);

			throw new NotImplementedException();
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(ISelect expression)
		{
			var selectorEvaluator = CreateEvaluator(expression.Selector);

			// Each source item yields a one-element array holding the selector's value for that
			// item.
			return CreateEvaluator_IteratedCollection<TResult, object>(expression, null, (context, temp) =>
			{
				return new[] { selectorEvaluator.Evaluate(context) };
			}, null, selectorEvaluator);
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(ISelectMany expression)
		{
			var selectorEvaluator = this.CreateEvaluator(expression.Selector);

			return CreateEvaluator_IteratedCollection<TResult, object>(expression, null, (context, temp) =>
			{
				// The selector must produce a sequence, which is flattened into the output. A null
				// selector result adds nothing, because the enumeration skips null results.
				var items = (IEnumerable)selectorEvaluator.Evaluate(context);
				return items;
			}, null, selectorEvaluator);
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(IWhere expression)
		{
			var predicateEvaluator = this.CreateEvaluator(expression.Predicate);

			return CreateEvaluator_IteratedCollection<TResult, object>(expression, null, (context, temp) =>
			{
				// When the predicate holds, the item itself is read back from the lambda variable
				// and emitted. Null drops the item.
				if (predicateEvaluator.Evaluate(context))
					return new[] { context.Get<CollectionEvaluationContext>(false).LambdaVariables[expression.VariableName] }; return null;
			}, null, predicateEvaluator);
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(IOrderBy expression)
		{
			// The key expression is cast to IComparable before its evaluator is built, so keys can
			// be compared with CompareTo.
			var orderKeyEvaluator = this.CreateEvaluator(expression.OrderKey.EnsureCast<IComparable>());

			return CreateEvaluator_IteratedCollection<TResult, List<Tuple<object, IComparable>>>(expression, (ExpressionContextList context, ref IEnumerable source, ref List<Tuple<object, IComparable>> temp) =>
			{
				// A new buffer is created on each evaluation, so enumerating twice never mixes
				// items from two runs.
				temp = new List<Tuple<object, IComparable>>();
			}, (context, temp) =>
			{
				var item = context.Get<CollectionEvaluationContext>(false).LambdaVariables[expression.VariableName];
				var key = orderKeyEvaluator.Evaluate(context);
				temp.Add(Tuple.Create(item, key));
				// Returns null so nothing is emitted during iteration. All output comes from the
				// finalize step once every key is buffered.
				return null;
			}, delegate (ExpressionContextList context, IEnumerable? source, List<Tuple<object, IComparable>> temp)
			{
				Comparison<Tuple<object, IComparable>> comparison;
				// Descending order swaps the CompareTo arguments. List.Sort is not stable, so
				// items with equal keys may change their relative order.
				if (expression.Direction == Direction.Ascending)
					comparison = (x, y) => x.Item2.CompareTo(y.Item2);
				else
					comparison = (x, y) => y.Item2.CompareTo(x.Item2);
				temp.Sort(comparison);
				return temp.Select(t => t.Item1);
			}, orderKeyEvaluator);
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator_IteratedCollection<TResult, TTemp>(IIteratedCollection expression, IteratedCollectionInitDelegate<TTemp>? init, IteratedCollectionSelectorDelegate<TTemp> selector, CollectionToCollectionFinalizeDelegate<TTemp>? finalize, params IDisposable[] disposables)
		{
			{
				// Wraps the collection-to-collection template and adds lambda variable scoping.
				// The init step builds a private context list, and the selector binds each item
				// under the expression's variable name.
				return CreateEvaluator_CollectionToCollection<TResult, IteratedCollectionTempResult<TTemp>>(expression, (ExpressionContextList context, ref IEnumerable source, ref IteratedCollectionTempResult<TTemp> tempResult) =>
				{
					tempResult = new IteratedCollectionTempResult<TTemp>();
					var currentCollectionEvaluationContext = context.Get<CollectionEvaluationContext>(true);
					// Reusing a lambda variable name that an enclosing collection has bound is
					// rejected. For example, an inner Select over x nested inside a Where over x
					// throws InvalidOperationException.
					if (currentCollectionEvaluationContext != null && currentCollectionEvaluationContext.LambdaVariables.ContainsKey(expression.VariableName)) throw new InvalidOperationException("The lambda variable '" + expression.VariableName + "' is already defined in this context.");
					// The outer collection context, when present, is passed to the new one's
					// constructor. The list built below keeps only this new
					// CollectionEvaluationContext.
					tempResult.ThisCallCollectionEvaluationContext = currentCollectionEvaluationContext != null ? new CollectionEvaluationContext(currentCollectionEvaluationContext) : new CollectionEvaluationContext();
					tempResult.ThisCallContext = new ExpressionContextList();
					tempResult.ThisCallContext.AddRange(context);
					// Removing every other CollectionEvaluationContext makes Get return this
					// call's context when the lambda variable is read.
					tempResult.ThisCallContext.RemoveWhere(c => c is CollectionEvaluationContext);
					tempResult.ThisCallContext.Add(tempResult.ThisCallCollectionEvaluationContext);

					// The caller's init sees the private context list, not the one passed in.
					init?.Invoke(tempResult.ThisCallContext, ref source, ref tempResult.Temp);
				}, (ExpressionContextList context, ref IteratedCollectionTempResult<TTemp> tempResult, object item) =>
				{
					// The binding is set before the selector runs and removed in the finally block
					// even if the selector throws. Between items the name is therefore unbound,
					// and the shadowing check only sees enclosing names.
					tempResult.ThisCallCollectionEvaluationContext.LambdaVariables[expression.VariableName] = item;
					try
					{
						var result = selector(tempResult.ThisCallContext, tempResult.Temp);
						return result;
					}
					finally
					{
						tempResult.ThisCallCollectionEvaluationContext.LambdaVariables.Remove(expression.VariableName);
					}
				}, (context, source, tempResult) => finalize?.Invoke(context, source, tempResult.Temp), disposables);
			}
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(IDistinct expression)
		{
			return CreateEvaluator_CollectionToCollection<TResult, HashSet<object>>(expression, (ExpressionContextList context, ref IEnumerable source, ref HashSet<object> tempResult) =>
			{
				// A new set per evaluation. Items are compared with default object equality, and
				// null is allowed.
				tempResult = new HashSet<object>();

			}, (ExpressionContextList context, ref HashSet<object> tempResult, object item) =>
			{
				// The first occurrence is emitted and later duplicates are dropped, so source
				// order is kept. For example, 1, 2, 1, 3 gives 1, 2, 3.
				if (!tempResult.Contains(item))
				{
					tempResult.Add(item);
					return new[] { item };
				}
				else
				{
					return null;
				}
			}, null);
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(ICollectionConcat expression)
		{
			var collectionEvaluator = this.CreateEvaluator(expression.Collection);
			// Source items pass through unchanged. The second collection is evaluated only in
			// finalize, after the source is exhausted, so 1, 2 followed by 3 gives 1, 2, 3.
			return CreateEvaluator_CollectionToCollection<TResult, object>(expression, null, (ExpressionContextList context, ref object tempResult, object item) =>
			{
				return new[] { item };
			}, (ExpressionContextList context, IEnumerable? source, object tempResult) =>
			{
				return collectionEvaluator.Evaluate(context);
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(ISkip expression)
		{
			var countEvaluator = this.CreateEvaluator(expression.Count);
			return CreateEvaluator_CollectionToCollection<TResult, object>(expression, (ExpressionContextList context, ref IEnumerable source, ref object tempResult) =>
			{
				// The count is evaluated once per evaluation and kept as a boxed int that is
				// decremented per item.
				tempResult = countEvaluator.Evaluate(context);
			}, (ExpressionContextList context, ref object tempResult, object item) =>
			{
				int count = (int)tempResult;
				// Items are dropped while the remaining count is positive. A count of 2 over a, b,
				// c, d gives c, d, and a zero or negative count passes everything.
				if (count > 0)
				{
					count--;
					tempResult = count;
					return new object[0];
				}
				else
				{
					return new[] { item };
				}
			}, null);
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(ITake expression)
		{
			var countEvaluator = this.CreateEvaluator(expression.Count);
			return CreateEvaluator_CollectionToCollection<TResult, object>(expression, (ExpressionContextList context, ref IEnumerable source, ref object tempResult) =>
			{
				// The count is evaluated once per evaluation and kept as a boxed int.
				tempResult = countEvaluator.Evaluate(context);
			}, (ExpressionContextList context, ref object tempResult, object item) =>
			{
				// Items are emitted while the count is positive, then empty arrays follow for the
				// rest. The source is still read to the end. For example, a count of 2 over a, b,
				// c, d gives a, b.
				int count = (int)tempResult;
				if (count > 0)
				{
					count--;
					tempResult = count;
					return new[] { item };
				}
				else
				{
					return new object[0];
				}
			}, null);
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator_CollectionToCollection<TResult, TTemp>(ICollection expression, IteratedCollectionInitDelegate<TTemp>? init, CollectionToCollectionSelectorDelegate<TTemp> selector, CollectionToCollectionFinalizeDelegate<TTemp>? finalize, params IDisposable[] disposables)
		{
			// The source evaluator is built once. Each evaluation returns a new lazy sequence, so
			// init, selector and finalize run only when that sequence is enumerated, and again on
			// each enumeration.
			var sourceEvaluator = this.CreateEvaluator(expression.Source);
			return new ExpressionEvaluator<TResult>(expression, context =>
			{
				var enumerable = CreateEvaluator_CollectionToCollection_Enumerate(context, sourceEvaluator, init, selector, finalize);
				// When the untyped sequence already matches TResult, for example when TResult is
				// IEnumerable or object, it is returned without conversion.
				if (enumerable is TResult r) return r;
				// Otherwise the MethodInfo of Enumerable.Cast is taken from a lambda that calls
				// it, reopened as a generic definition, and closed over the first generic argument
				// of TResult. TResult must therefore be generic, for example IEnumerable<int>,
				// which gives Cast<int>.
				var castMethod = Info.OfMethod(Expression.Lambda<System.Action>(Expression.Call(null,
						typeof(Enumerable)
							.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
							.Single(m => m.Name == nameof(Enumerable.Cast) && m.IsGenericMethodDefinition &&
								m.IsStatic == true &&
								m.GetGenericArguments().Length == 1 &&
								m.GetParameters().Length == 1 &&
								m.ReturnType == typeof(IEnumerable<>).MakeGenericType(m.GetGenericArguments()[0]) &&
								m.GetParameters().Select(p => p.ParameterType).SequenceEqual(new[] { typeof(IEnumerable) }))
							.MakeGenericMethod(typeof(object)),
						Expression.Constant(null, typeof(IEnumerable)))))
					.GetGenericMethodDefinition().MakeGenericMethod(new[] { typeof(TResult).GetGenericArguments()[0] });
				return (TResult)castMethod.Invoke(null, new object[] { enumerable });
			}, () =>
			{
				// Also disposes the extra evaluators the concrete operator handed over, such as
				// selector or key evaluators.
				sourceEvaluator.Dispose();
				foreach (var d in disposables) d.Dispose();
			});
		}

		/// <summary>
		/// An iterator method, so none of its body runs until it is enumerated, including the
		/// source evaluation. Its state starts at default(TTemp).
		/// </summary>
		protected virtual IEnumerable CreateEvaluator_CollectionToCollection_Enumerate<TTemp>(ExpressionContextList context, IExpressionEvaluator<IEnumerable> sourceEvaluator, IteratedCollectionInitDelegate<TTemp>? init, CollectionToCollectionSelectorDelegate<TTemp> selector, CollectionToCollectionFinalizeDelegate<TTemp>? finalize)
		{
			var tempResult = default(TTemp);
			var source = sourceEvaluator.Evaluate(context);

			// Init may replace the source or the state before iteration starts.
			init?.Invoke(context, ref source!, ref tempResult);
			// A null source produces no items, but finalize still runs and receives that null
			// source.
			if (source != null)
			{
				foreach (var item in source)
				{
					var res = selector(context, ref tempResult, item);
					if (res != null)
					{
						foreach (var res2 in res)
							yield return res2;
					}
				}
			}
			// Finalize output is appended after all selector output. This is how OrderBy emits its
			// sorted buffer and how Concat appends the second collection.
			if (finalize != null)
			{
				var res = finalize(context, source, tempResult);
				if (res != null)
				{
					foreach (var resEntry in res)
					{
						yield return resEntry;
					}
				}
			}
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(Sum expression)
		{
			// The running total starts as null and is set to the first numeric value by the first
			// NumericOperation call.
			return CreateEvaluator_CollectionToObject<TResult, object>(expression, (ExpressionContextList context, ref object tempResult) =>
			{
				tempResult = null!;
			}, (ref object tempResult, object item) =>
			{
				// A null item clears the running total and stops iteration, so the result is the
				// same as for an empty source: 0.
				if (item == null)
				{
					tempResult = null!;
					return false;
				}
				this.NumericEvaluator.NumericOperation(ref tempResult, item, (l, r) => l + r, x => x, (l, r) => l + r, x => x, (l, r) => l + r, x => x, (l, r) => l + r, x => x);
				return true;
			}, tempResult =>
			{
				// An empty or null source leaves the total null, which becomes a boxed int 0
				// before the cast to TResult.
				if (tempResult == null) tempResult = 0;
				return (TResult)tempResult;
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(CollectionContains expression)
		{
			var itemEvaluator = this.CreateEvaluator((IExpression<object>)expression.Item);
			return CreateEvaluator_CollectionToObject<TResult, CollectionContainsTempResult>(expression, (ExpressionContextList context, ref CollectionContainsTempResult tempResult) =>
			{
				// The searched value is evaluated once per evaluation, before iteration starts.
				tempResult = new CollectionContainsTempResult { Item = itemEvaluator.Evaluate(context) };
			}, (ref CollectionContainsTempResult tempResult, object item) =>
			{
				// Uses static object.Equals, so a null search value matches a null element. The
				// first match stops the iteration.
				if (Equals(item, tempResult.Item))
				{
					tempResult.Result = true;
					return false;
				}
				return true;
			}, tempResult =>
			{
				return (TResult)(object)tempResult.Result;
			}, () =>
			{
				itemEvaluator.Dispose();
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(IFirstOrDefault expression)
		{
			// The state starts null. The first item is stored and iteration stops, so an empty or
			// null source yields a null cast to TResult.
			return CreateEvaluator_CollectionToObject<TResult, object>(expression, (ExpressionContextList context, ref object tempResult) =>
			{
			}, (ref object tempResult, object item) =>
			{
				tempResult = item;
				return false;
			}, tempResult =>
			{
				return (TResult)tempResult;
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(ILastOrDefault expression)
		{
			// Every item overwrites the state, so the last one read remains. The whole source is
			// enumerated.
			return CreateEvaluator_CollectionToObject<TResult, object>(expression, (ExpressionContextList context, ref object tempResult) =>
			{
			}, (ref object tempResult, object item) =>
			{
				tempResult = item;
				return true;
			}, tempResult =>
			{
				return (TResult)tempResult;
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(Any expression)
		{
			// Starts false and becomes true at the first item, without reading further. A null or
			// empty source gives false.
			return CreateEvaluator_CollectionToObject<TResult, object>(expression, (ExpressionContextList context, ref object tempResult) =>
			{
				tempResult = false;
			}, (ref object tempResult, object item) =>
			{
				tempResult = true;
				return false;
			}, tempResult =>
			{
				return (TResult)tempResult;
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(ToDelimitedString expression)
		{
			var sourceEvaluator = CreateEvaluator(expression.Source);
			return new ExpressionEvaluator<TResult>(expression, (ExpressionContextList context) =>
			{
				var sb = new StringBuilder();
				// Items of the evaluated source are appended to one builder with the expression's
				// delimiter placed between them.
				sb.AppendDelimited(sourceEvaluator.Evaluate(context), expression.Delimiter, x => sb.Append(x));
				return (TResult)(object)sb.ToString();
			}, () => sourceEvaluator.Dispose());
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(Count expression)
		{
			// A boxed int counter starts at 0, so a null source gives 0. Every item is counted,
			// and nothing stops the iteration early.
			return CreateEvaluator_CollectionToObject<TResult, object>(expression, (ExpressionContextList context, ref object tempResult) =>
			{
				tempResult = 0;
			}, delegate (ref object tempResult, object item)
			{
				tempResult = (int)tempResult + 1;
				return true;
			}, context =>
			{
				return (TResult)context;
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(ElementAt expression)
		{
			var indexEvaluator = this.CreateEvaluator(expression.Index);
			return CreateEvaluator_CollectionToObject<TResult, ElementAtTempResult>(expression, (ExpressionContextList context, ref ElementAtTempResult tempResult) =>
			{
				// The index is evaluated once per evaluation and counted down as items pass.
				tempResult = new ElementAtTempResult { Index = indexEvaluator.Evaluate(context) };
			}, (ref ElementAtTempResult tempResult, object item) =>
			{
				// For example, index 2 over a, b, c decrements at a and b, then stores c and
				// stops. A negative index takes the first item.
				if (tempResult.Index > 0)
				{
					tempResult.Index--;
					return true;
				}
				else
				{
					tempResult.Item = item;
					return false;
				}
			}, tempResult =>
			{
				// A positive index left over means the source was shorter than needed, and the
				// result is default(TResult).
				if (tempResult.Index > 0) return default!;
				return (TResult)tempResult.Item!;
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator_CollectionToObject<TResult, TTemp>(ICollection expression, CollectionInitDelegate<TTemp> init, CollectionItemDelegate<TTemp> performIteration, Func<TTemp, TResult> getResult, System.Action? dispose = null)
		{
			// Unlike the collection-to-collection template, this one enumerates eagerly inside
			// each evaluation.
			var sourceEvaluator = this.CreateEvaluator(expression.Source);

			return new ExpressionEvaluator<TResult>(expression, context =>
			{
				var o = sourceEvaluator.Evaluate(context);

				TTemp temp = default!;
				// Init runs before the null test, so the state is ready even for a null source and
				// getResult always receives it.
				init(context, ref temp);

				if (o != null)
				{
					foreach (var item in o)
					{
						var res = performIteration(ref temp, item);
						if (!res)
						{
							break;
						}
					}
				}
				// getResult converts the final state. It also runs when iteration stopped early.
				return getResult(temp);
			}, () =>
			{
				sourceEvaluator.Dispose();
				dispose?.Invoke();
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(Iif<TResult> expression)
		{
			var conditionEvaluator = CreateEvaluator(expression.Condition);
			var thenEvaluator = CreateEvaluator(expression.Then);
			var elseEvaluator = CreateEvaluator(expression.Else);
			// Only the chosen branch is evaluated on each evaluation, but all three evaluators are
			// built up front and disposed together.
			return new ExpressionEvaluator<TResult>(expression, context => conditionEvaluator.Evaluate(context) ? thenEvaluator.Evaluate(context) : elseEvaluator.Evaluate(context), () =>
			{
				conditionEvaluator.Dispose();
				thenEvaluator.Dispose();
				elseEvaluator.Dispose();
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(CallExpression expression)
		{
			// Argument evaluators are built once and evaluated in the caller's context at each
			// call.
			var parameters = expression.Parameters.Select(p => new
			{
				p.Name,
				Evaluator = this.CreateEvaluator((IExpression<object>)p.Expression),
			}).ToArray();
			return new ExpressionEvaluator<TResult>(expression, (ExpressionContextList context) =>
			{
				NamedExpressionEvaluationContext callEvaluationContext = new NamedExpressionEvaluationContext();
				foreach (var p in parameters)
				{
					// A repeated parameter name keeps the value evaluated last.
					callEvaluationContext.NamedParameters[p.Name] = p.Evaluator.Evaluate(context);
				}
				ExpressionContextList contextForThisCall = new ExpressionContextList();
				contextForThisCall.AddRange(context);
				// Dropping the caller's named parameters and lambda variables means the callee
				// sees only this call's parameters plus the remaining shared contexts.
				contextForThisCall.RemoveWhere(o => o is NamedExpressionEvaluationContext);
				contextForThisCall.RemoveWhere(o => o is CollectionEvaluationContext);
				contextForThisCall.Add(callEvaluationContext);

				// The named expression is resolved, and a fresh evaluator built and disposed, on
				// every evaluation rather than once.
				var expressionToCall = this.NamedExpressionGetter.Get(expression.Expression.Name);
				using var evaluator = this.CreateEvaluator(expressionToCall);
				return (TResult)evaluator.Evaluate(contextForThisCall);
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(NamedParameter expression)
		{
			return new ExpressionEvaluator<TResult>(expression, (ExpressionContextList context) =>
			{
				try
				{
					// A missing name surfaces as an ArgumentException that names the parameter
					// instead of a KeyNotFoundException.
					return (TResult)context.Get<NamedExpressionEvaluationContext>(false).NamedParameters[expression.Name];
				}
				catch (KeyNotFoundException)
				{
					throw new ArgumentException("Named parameter '" + expression.Name + "' not found.");
				}
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(LambdaVariable expression)
		{
			return new ExpressionEvaluator<TResult>(expression, (ExpressionContextList context) =>
			{
				// Reads the binding that the iterated collection selector placed in the current
				// CollectionEvaluationContext for this item.
				return (TResult)context.Get<CollectionEvaluationContext>(false).LambdaVariables[expression.Name];
			});
		}

		protected virtual IExpressionEvaluator<TResult>  CreateEvaluator<TResult>(Switch<TResult> expression)
		{
			// The operand is evaluated as an object so it can be compared with any case constant.
			var operandEvaluator = this.CreateEvaluator((IExpression<object>)expression.Operand);
			// Hashing uses the ToString text, lowercased when matching ignores case, so "ABC" and
			// "abc" land in the same bucket the comparer expects. A null constant hashes as an
			// empty string, and a repeated constant makes ToDictionary throw ArgumentException at
			// build time.
			var caseExpressions = expression.Cases.ToDictionary(e => e.Constant, e => CreateEvaluator(e.Statement), new DelegateEqualityComparer<object>((x, y) => EqualityEvaluator.Equals(x, y, expression.CaseSensitive), expression.CaseSensitive ? (Func<object, int>)(x => (x ?? "").ToString().GetHashCode()) : (x => (x ?? "").ToString().ToLower().GetHashCode())));
			IExpressionEvaluator<TResult> defaultEvaluator = this.CreateEvaluator(expression.Default);
			return new ExpressionEvaluator<TResult>(expression, context =>
			{
				var operandValue = operandEvaluator.Evaluate(context);
				// A null operand, or one matching no case, falls through to the default branch.
				// Only the matching branch is evaluated.
				if (operandValue != null && caseExpressions.ContainsKey(operandValue))
					return caseExpressions[operandValue].Evaluate(context);
				else
					return defaultEvaluator.Evaluate(context);
			}, () =>
			{
				operandEvaluator.Dispose();
				foreach (var kvp in caseExpressions) kvp.Value.Dispose();
				defaultEvaluator.Dispose();
			});
		}

		/// <summary>
		/// Subscribers can set Handled and Value on the event arguments to supply the evaluator
		/// themselves.
		/// </summary>
		public event EventHandler<ParameterNeedValueEventArgs<IExpression, IExpressionEvaluator>> CreatingEvaluator;

		protected virtual void OnCreatingEvaluator(ParameterNeedValueEventArgs<IExpression, IExpressionEvaluator> e) { CreatingEvaluator?.Invoke(this, e); }

		protected virtual IExpressionEvaluator<TResult> DoCreateEvaluator<TResult>(IExpression<TResult> expression)
		{
			// The reflected lookup below matches only the exact concrete type of a parameter.
			// Nodes handled through interface-typed overloads must therefore be dispatched
			// explicitly here.
			if (expression is IProperty property) return CreateEvaluator<TResult>(property);

			if (expression is IFirstOrDefault firstOrDefault) return CreateEvaluator<TResult>(firstOrDefault);
			if (expression is ILastOrDefault lastOrDefault) return CreateEvaluator<TResult>(lastOrDefault);
			if (expression is IWhere where) return CreateEvaluator<TResult>(where);
			if (expression is ISelect select) return CreateEvaluator<TResult>(select);
			if (expression is IOrderBy orderBy) return CreateEvaluator<TResult>(orderBy);
			if (expression is ISelectMany selectMany) return CreateEvaluator<TResult>(selectMany);
			if (expression is IDistinct distinct) return CreateEvaluator<TResult>(distinct);
			if (expression is IDataEntry dataEntry) return CreateEvaluator<TResult>(dataEntry);
			if (expression is ICollectionConcat concat) return CreateEvaluator<TResult>(concat);
			if (expression is ISkip skip) return CreateEvaluator<TResult>(skip);
			if (expression is ITake take) return CreateEvaluator<TResult>(take);
			if (expression is INewArray newArray) return CreateEvaluator<TResult>(newArray);

			var type = expression.GetType();

			// Fetches or creates this instance's delegate table for TResult.
			Dictionary<Type, Func<IExpression<TResult>, IExpressionEvaluator<TResult>>> delegatesByExpressionType = (Dictionary<Type, Func<IExpression<TResult>, IExpressionEvaluator<TResult>>>)_delegatesByResultTypeAndExpressionType.GetByKeyOrAdd(typeof(TResult), () => new Dictionary<Type, Func<IExpression<TResult>, IExpressionEvaluator<TResult>>>());
			// Reflection runs only on the first request for a given pair of TResult and concrete
			// expression type. Later requests reuse the cached adapter.
			var function = delegatesByExpressionType.GetByKeyOrAdd(type, () =>
			{
				var cacheByTresult = _cacheByTresult.GetByKeyOrAdd(typeof(TResult), () =>
				{
					var cache = new ResultTypeCache();
					// Only non-public instance overloads declared on ExpressionEvaluatorCreator
					// with one generic argument are collected and closed over TResult. Public
					// dispatch overloads and the two-argument NewArray overload are left out.
					cache.AllGenericMethods = typeof(ExpressionEvaluatorCreator).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic).Where(m => m.Name == "CreateEvaluator" && m.GetGenericArguments().Length == 1).Select(m => m.MakeGenericMethod(typeof(TResult))).ToArray();
					return cache;
				});
				var genericMethod = cacheByTresult.MethodsByExpressionType.GetByKeyOrAdd(type, () =>
				{
					// Requires an exact parameter type match, and First throws
					// InvalidOperationException if none exists. For example, Literal<int> with
					// TResult int matches the closed Literal<TResult> overload.
					return cacheByTresult.AllGenericMethods.First(m => m.GetParameters()[0].ParameterType == type);
				});
				// A strongly typed delegate over the concrete expression type, bound to this
				// instance.
				var delegat = Delegate.CreateDelegate(typeof(Func<,>).MakeGenericType(type, typeof(IExpressionEvaluator<TResult>)), this, genericMethod);

				// The generic adapter turns that delegate into one that accepts the base
				// expression interface, so the cache can hold it under a single type.
				return (Func<IExpression<TResult>, IExpressionEvaluator<TResult>>)typeof(ExpressionEvaluatorCreator).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance).First(m => m.Name == nameof(DoCreateEvaluator_Generic)).MakeGenericMethod(typeof(TResult), type).Invoke(this, new object[] { delegat });
			});



			return (IExpressionEvaluator<TResult>)function.Invoke(expression);
		}

		private Func<IExpression<TResult>, IExpressionEvaluator<TResult>> DoCreateEvaluator_Generic<TResult, TExpression>(Func<TExpression, IExpressionEvaluator<TResult>> delegat) where TExpression : IExpression<TResult>
		{
			// Casts the expression back to its concrete type before calling the bound overload.
			return ((IExpression<TResult> expression) => delegat((TExpression)expression));
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(Concat expression)
		{
			// Every operand is evaluated, and string.Concat treats null as empty. For example,
			// "a", null, "b" gives "ab".
			return this.CreateEvaluator_Multiple<string, TResult>(expression, (ExpressionContextList context, IEnumerable<IExpressionEvaluator<string>> evaluators) => (TResult)(object)string.Concat(evaluators.Select(e => e.Evaluate(context)).ToArray()));
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(And expression)
		{
			return this.CreateEvaluator_Multiple<bool, TResult>(expression, (ExpressionContextList context, IEnumerable<IExpressionEvaluator<bool>> evaluators) =>
			{
				// Stops at the first false operand without evaluating the rest. No operands give
				// true.
				foreach (var evaluator in evaluators)
				{
					if (!evaluator.Evaluate(context)) return (TResult)(object)false;
				}
				return (TResult)(object)true;
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(Or expression)
		{
			return this.CreateEvaluator_Multiple<bool, TResult>(expression, (ExpressionContextList context, IEnumerable<IExpressionEvaluator<bool>> evaluators) =>
			{
				// Stops at the first true operand. No operands give false.
				foreach (var evaluator in evaluators)
				{
					if (evaluator.Evaluate(context)) return (TResult)(object)true;
				}
				return (TResult)(object)false;
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(Add expression)
		{
			return this.CreateEvaluator_Multiple<object, TResult>(expression, (context, evaluators) =>
			{
				// The first non-null operand seeds the result, and later operands combine with it
				// according to the current result's type. No operands give null.
				object? result = null;
				foreach (var evaluator in evaluators)
				{
					var r = evaluator.Evaluate(context);
					// Any null operand makes the whole sum null and stops the evaluation of
					// further operands.
					if (r == null) { result = null; break; }
					if (result == null)
					{
						result = r;
						continue;
					}
					else
					{
						if (result is DateTime absLeftDt)
						{
							// A number added to a DateTime counts as days. For example, adding 1.5
							// moves it 36 hours later.
							if (r is TimeSpan absRightTs) { result = absLeftDt.Add(absRightTs); continue; }
							if (r is int absRightInt) { result = absLeftDt.Add(TimeSpan.FromDays(absRightInt)); continue; }
							if (r is double absRightDouble) { result = absLeftDt.Add(TimeSpan.FromDays(absRightDouble)); continue; }
							throw new InvalidCastException("Can't add '" + r.GetType().Name + "' to a DateTime.");
						}
						if (result is Date adsLeftD)
						{
							if (r is TimeSpan absRightTs) { result = adsLeftD + (DaySpan)absRightTs; continue; }
							if (r is int absRightInt) { result = adsLeftD + (new DaySpan(absRightInt)); continue; }
							// A double added to a Date is truncated to whole days, so 2.9 adds 2
							// days.
							if (r is double absRightDouble) { result = adsLeftD + (new DaySpan((int)absRightDouble)); continue; }
							throw new InvalidCastException("Can't add '" + r.GetType().Name + "' to a Date.");
						}
						if (result is TimeSpan adsLeftTs)
						{
							if (r is TimeSpan absRightTs) { result = adsLeftTs.Add(absRightTs); continue; }
							// TimeSpan plus DateTime gives a DateTime, so any further operands
							// follow the DateTime rules.
							if (r is DateTime absRightDt) { result = absRightDt.Add(adsLeftTs); continue; }
							throw new InvalidCastException("Can't add '" + r.GetType().Name + "' to a TimeSpan.");
						}
						// Any other combination is passed to the numeric evaluator, which updates
						// the running result in place.
						this.NumericEvaluator.NumericOperation(ref result, r, (l, r) => l + r, x => x, (l, r) => l + r, x => x, (l, r) => l + r, x => x, (l, r) => l + r, x => x);
					}
				}
				return (TResult)result;
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(Maximum expression)
		{
			return this.CreateEvaluator_Multiple<object, TResult>(expression, (ExpressionContextList context, IEnumerable<IExpressionEvaluator<object>> evaluators) =>
			{
				object? result = null;
				foreach (var evaluator in evaluators)
				{
					// Each value is cast to IComparable, so a value that does not implement it
					// throws InvalidCastException.
					var r = (IComparable)evaluator.Evaluate(context);
					if (result == null)
					{
						result = r;
						continue;
					}
					else
					{
						if (result is TimeSpan || result is DateTime)
						{
							// TimeSpan and DateTime use CompareTo and keep the larger value. Every
							// other type is passed to the numeric Math.Max path.
							if (((IComparable)result).CompareTo(r) < 0) { result = r; }
						}
						else
						{
							this.NumericEvaluator.NumericOperation(ref result, r, (l, r) => Math.Max(l, r), x => x, (l, r) => Math.Max(l, r), x => x, (l, r) => Math.Max(l, r), x => x, (l, r) => Math.Max(l, r), x => x);
						}

						continue;
					}
				}
				return (TResult)result;
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(Multiply expression)
		{
			return this.CreateEvaluator_Multiple<object, TResult>(expression, (context, evaluators) =>
			{
				object? result = null;
				// A flag marks the first operand as the seed. A null operand still ends the
				// product with null.
				bool first = true;
				foreach (var evaluator in evaluators)
				{
					var r = evaluator.Evaluate(context);
					if (r == null) { result = null; break; }
					if (first)
					{
						result = r;
						first = false;
					}
					else
					{
						if (result is DateTime)
						{
							// A DateTime running result cannot be multiplied, so the first operand
							// must be numeric for any further operand.
							throw new InvalidCastException("Can't multiply a date/time value.");
						}
						else
						{
							this.NumericEvaluator.NumericOperation(ref result, r, (l, r) => l * r, x => x, (l, r) => l * r, x => x, (l, r) => l * r, x => x, (l, r) => l * r, x => x);
						}
					}
				}
				return (TResult)result;
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(Coalesce expression)
		{
			return this.CreateEvaluator_Multiple<object, TResult>(expression, (context, evaluators) =>
			{
				foreach (var evaluator in evaluators)
				{
					var r = evaluator.Evaluate(context);
					// Returns the first non-null value and skips the remaining operands. All null,
					// or none, gives default(TResult).
					if (!Equals(r, null)) return (TResult)r;
				}
				return default!;
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult, T>(NewArray<T> expression)
		{
			return this.CreateEvaluator_Multiple<T, TResult>(expression, (context, evaluators) =>
			{
				// Builds a new List<T> in operand order on every evaluation. The result is a list,
				// not an array.
				var list = new List<T>();
				foreach (var evaluator in evaluators)
				{
					T value = evaluator.Evaluate(context);
					list.Add(value);
				}
				return (TResult)(object)list;
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(BitwiseAnd expression)
		{
			return this.CreateEvaluator_Multiple<int, TResult>(expression, (context, evaluators) =>
			{
				// Starts from int.MaxValue, which has every bit set except the sign bit, so the
				// result is never negative. With no operands it is int.MaxValue. For example, 12
				// and 10 give 8.
				var result = int.MaxValue;
				foreach (var evaluator in evaluators)
				{
					result &= evaluator.Evaluate(context);
				}

				return (TResult)(object)result;
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator_Multiple<TOperand, TResult>(IMultiple<TOperand> expression, Func<ExpressionContextList, IEnumerable<IExpressionEvaluator<TOperand>>, TResult> evaluator)
		{
			// One evaluator per operand, built once. The callback receives all of them and decides
			// which to evaluate, which lets And, Or and Coalesce stop early.
			var evaluators = expression.Operands.Select(e => this.CreateEvaluator(e)).ToArray();
			return new ExpressionEvaluator<TResult>(expression, context => (TResult)evaluator(context, evaluators), () =>
			{
				foreach (var e in evaluators)
				{
					e.Dispose();
				}
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(StringStartsWith expression)
		{
			var fragment = this.CreateEvaluator(expression.Fragment);
			// The comparison uses invariant culture and ignores case. A null string yields null
			// rather than false.
			return this.CreateEvaluator_String<TResult>(expression, (context, stringValue) => (TResult)(object)stringValue?.StartsWith(fragment.Evaluate(context), StringComparison.InvariantCultureIgnoreCase), () =>
			{
				fragment.Dispose();
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(StringEndsWith expression)
		{
			var fragment = this.CreateEvaluator(expression.Fragment);
			return this.CreateEvaluator_String<TResult>(expression, (context, stringValue) => (TResult)(object)stringValue?.EndsWith(fragment.Evaluate(context), StringComparison.InvariantCultureIgnoreCase), () =>
			{
				fragment.Dispose();
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(StringIndexOf expression)
		{
			var fragment = this.CreateEvaluator(expression.Fragment);
			// The result is a long and is -1 when the fragment is absent. For example, "Hello"
			// with "L" gives 2, because case is ignored.
			return this.CreateEvaluator_String<TResult>(expression, (context, stringValue) => (TResult)(object)(long)stringValue?.IndexOf(fragment.Evaluate(context), StringComparison.InvariantCultureIgnoreCase)!, () =>
			{
				fragment.Dispose();
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(StringLastIndexOf expression)
		{
			var fragment = this.CreateEvaluator(expression.Fragment);
			// The result is a long and is the last match position, ignoring case. For example,
			// "Hello" with "l" gives 3.
			return this.CreateEvaluator_String<TResult>(expression, (context, stringValue) => (TResult)(object)(long)stringValue?.LastIndexOf(fragment.Evaluate(context), StringComparison.InvariantCultureIgnoreCase)!, () =>
			{
				fragment.Dispose();
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(StringSub expression)
		{
			var startEvaluator = this.CreateEvaluator(expression.Start);
			// Length is optional. Without it the substring runs to the end of the string.
			var lengthEvaluator = expression.Length != null ? this.CreateEvaluator(expression.Length) : null;
			return this.CreateEvaluator_String<TResult>(expression, (context, stringValue) =>
			{
				if (lengthEvaluator == null)
					return (TResult)(object)stringValue?.Substring((int)startEvaluator.Evaluate(context))!;
				else
					return (TResult)(object)stringValue?.Substring((int)startEvaluator.Evaluate(context), (int)lengthEvaluator.Evaluate(context))!;
			}, () =>
			{
				startEvaluator.Dispose();
				if (lengthEvaluator != null)
				{
					lengthEvaluator.Dispose();
				}
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(StringContains expression)
		{
			var fragment = this.CreateEvaluator(expression.Fragment);
			// A null string makes the lifted comparison with -1 false, so a null string contains
			// nothing. Matching ignores case.
			return this.CreateEvaluator_String<TResult>(expression, (context, stringValue) => (TResult)(object)(stringValue?.IndexOf(fragment.Evaluate(context), StringComparison.InvariantCultureIgnoreCase) > -1), () =>
			{
				fragment.Dispose();
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(StringReplace expression)
		{
			var search = this.CreateEvaluator(expression.Search);
			var replace = this.CreateEvaluator(expression.Replace);
			// string.Replace with string arguments is ordinal and case-sensitive, unlike the other
			// fragment tests here. A null string yields null.
			return this.CreateEvaluator_String<TResult>(expression, (context, stringValue) => (TResult)(object)stringValue?.Replace(search.Evaluate(context), replace.Evaluate(context))!, () =>
			{
				search.Dispose();
				replace.Dispose();
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(StringToLower expression)
		{
			// ToLower without arguments uses the current culture. A null string yields null.
			return this.CreateEvaluator_String<TResult>(expression, (context, stringValue) => (TResult)(object)stringValue?.ToLower()!, () =>
			{
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(StringToUpper expression)
		{
			// ToUpper without arguments uses the current culture. A null string yields null.
			return this.CreateEvaluator_String<TResult>(expression, (context, stringValue) => (TResult)(object)stringValue?.ToUpper()!, () =>
			{
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator_String<TResult>(IString expression, Func<ExpressionContextList, string, TResult> evaluator, System.Action? dispose = null)
		{
			// The string operand is evaluated before the callback, which evaluates any fragment
			// evaluators itself.
			var stringEvaluator = CreateEvaluator(expression.String);
			return new ExpressionEvaluator<TResult>(expression, context => evaluator(context, stringEvaluator.Evaluate(context)), () =>
			{
				stringEvaluator.Dispose();
				dispose?.Invoke();
			});
		}

		public virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(IUnary expression)
		{
			// CastImplicit and Convert match only when their generic argument equals TResult
			// exactly. Unlisted unary types throw NotImplementedException.
			if (expression is Not not) return CreateEvaluator<TResult>(not);
			if (expression is Minus minus) return CreateEvaluator<TResult>(minus);
			if (expression is Abs abs) return CreateEvaluator<TResult>(abs);
			if (expression is CastImplicit<TResult> castImplicit) return CreateEvaluator(castImplicit);
			if (expression is Convert<TResult> convert) return CreateEvaluator(convert);
			if (expression is Round round) return CreateEvaluator<TResult>(round);
			if (expression is TimeSpanFrom timeSpanFrom) return CreateEvaluator<TResult>(timeSpanFrom);
			if (expression is TimeSpanTo timeSpanTo) return CreateEvaluator<TResult>(timeSpanTo);
			if (expression is ToString toString) return CreateEvaluator<TResult>(toString);
			if (expression is Floor floor) return CreateEvaluator<TResult>(floor);
			if (expression is Truncate truncate) return CreateEvaluator<TResult>(truncate);
			if (expression is DatePart datePart) return CreateEvaluator<TResult>(datePart);
			if (expression is Encrypt encrypt) return this.CreateEvaluator<TResult>(encrypt);
			if (expression is UrlEncode urlEncode) return this.CreateEvaluator<TResult>(urlEncode);
			throw new NotImplementedException();
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(Not expression)
		{
			return this.CreateEvaluator_Unary<bool, TResult>(expression, (context, operandValue) =>
			{
				// Plain boolean negation of the operand value.
				return (TResult)(object)!operandValue;
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(Minus expression)
		{
			return this.CreateEvaluator_Unary<object, TResult>(expression, (context, operandValue) =>
			{
				// A TimeSpan is negated directly. Every other operand goes to the numeric
				// evaluator with a negating function.
				if (operandValue is TimeSpan ts)
				{
					return (TResult)(object)ts.Negate();
				}

				object? numericResult = null;
				this.NumericEvaluator.NumericOperation(ref numericResult, operandValue, null, x => -x, null, x => -x, null, x => (object)-(decimal)x, null, x => -x);
				return (TResult)numericResult;
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(Abs expression)
		{
			return this.CreateEvaluator_Unary<object, TResult>(expression, (context, operandValue) =>
			{
				if (operandValue is TimeSpan ts)
				{
					var result = ts;
					// A negative TimeSpan is negated, so one of minus 5 minutes becomes 5 minutes.
					if (result.Ticks < 0) result = result.Negate();
					return (TResult)(object)result;
				}

				object? numericResult = null;
				this.NumericEvaluator.NumericOperation(ref numericResult, operandValue, null, x => Math.Abs(x), null, x => Math.Abs(x), null, x => Math.Abs(x), null, x => Math.Abs(x));
				return (TResult)numericResult;
			});
		}


		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(CastImplicit<TResult> expression)
		{
			var e = this.CreateEvaluator_Unary<object, TResult>(expression, (context, operand) =>
			{
				// A plain cast from object, with no conversion. A boxed int requested as long
				// therefore throws InvalidCastException.
				return (TResult)operand;
			});
			return e;
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(Convert<TResult> expression)
		{
			{
				if (typeof(TResult) == typeof(string))
				{
					return this.CreateEvaluator_Unary<object, TResult>(expression, (context, operand) =>
					{
						if (operand != null)
						{
							// Built-in types and Date become text through ToString. Any other type
							// throws, and null becomes an empty string.
							if (operand.GetType().IsBuiltin() || operand is Date) return (TResult)(object)operand.ToString()!;
							throw new NotImplementedException();
						}
						else
						{
							return (TResult)(object)string.Empty!;
						}
					});
				}
				else
				{
					var type = typeof(TResult);
					// A Nullable target is unwrapped, so int? converts as int. The boxed int
					// result then casts back to int?.
					if (typeof(Nullable<>).IsGenericDefinitionOf(type))
					{
						type = type.GetGenericArguments()[0];
					}
					Func<object, object> doConvert;
					// The conversion is chosen when the evaluator is built, so an unsupported
					// target type throws at creation rather than at evaluation.
					if (new[] { typeof(long), typeof(int), typeof(byte), typeof(short), typeof(float), typeof(double), typeof(decimal) }.Contains(type))
					{
						// Convert.ChangeType parses strings and converts between numeric types.
						// For example, "12" to int gives 12.
						doConvert = o => System.Convert.ChangeType(o, type);
					}
					else if (type == typeof(Date))
					{
						// A Date comes from parsing a string or from the date part of a DateTime.
						// Any other operand type fails the cast.
						doConvert = o => o is string s ? DateTime.Parse(s).GetDate() : ((DateTime)o).GetDate()!;
					}
					else if (type == typeof(DateTime))
					{
						doConvert = o => o is string s ? DateTime.Parse(s) : (DateTime)(Date)o;
					}
					else if (type == typeof(TimeSpan))
					{
						// A TimeSpan comes from a DaySpan, a parsed string, or a value that is
						// already a TimeSpan.
						doConvert = o => o is DaySpan t ? (TimeSpan)t : o is string s ? TimeSpan.Parse(s) : (TimeSpan)o;
					}
					else
					{
						throw new NotImplementedException();
					}

					return this.CreateEvaluator_Unary<object, TResult>(expression, (context, operand) =>
					{
						// A value that is already of the target type skips conversion, and null
						// gives default(TResult).
						if (operand is TResult r) return r;
						if (operand != null)
						{
							// With NullOnFailure any exception turns into default(TResult). For
							// example, "abc" to int? gives null and "abc" to int gives 0.
							if (expression.NullOnFailure)
							{
								try
								{
									return (TResult)doConvert(operand)!;
								}
								catch
								{
									return default(TResult);
								}
							}
							else
							{
								return (TResult)doConvert(operand)!;
							}
						}
						else
						{
							return default(TResult);
						}
					});
				}
			}
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(Round expression)
		{
			return this.CreateEvaluator_Unary<object, TResult>(expression, (context, operand) =>
			{
				object? result = null;
				// Math.Round uses round-half-to-even by default, so 2.5 at zero decimals gives 2.
				this.NumericEvaluator.NumericOperation(ref result, operand, null, x => Math.Round((double)x, expression.Decimals), null, x => Math.Round((double)x, expression.Decimals), null, x => Math.Round(x, expression.Decimals), null, x => Math.Round(x, expression.Decimals));
				return (TResult)result;
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(TimeSpanFrom expression)
		{
			return this.CreateEvaluator_Unary<long, TResult>(expression, (context, operand) =>
			{
				object? result = null;
				// The long operand is turned into a double before the TimeSpan factory call.
				this.NumericEvaluator.NumericOperation(ref result, operand, null, x => (double)x, null, x => (double)x, null, x => (double)(double)x, null, x => x);

				TimeSpan r;
				switch (expression.Type)
				{
					case TimeSpanConversionType.Days:
						// The unit comes from the expression's Type. For example, 90 in Minutes
						// gives one hour and thirty minutes.
						r = TimeSpan.FromDays((double)result);
						break;
					case TimeSpanConversionType.Hours:
						r = TimeSpan.FromHours((double)result);
						break;
					case TimeSpanConversionType.Minutes:
						r = TimeSpan.FromMinutes((double)result);
						break;
					case TimeSpanConversionType.Seconds:
						r = TimeSpan.FromSeconds((double)result);
						break;
					default:
						throw new NotImplementedException();
				}
				return (TResult)(object)r;
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(TimeSpanTo expression)
		{
			return this.CreateEvaluator_Unary<TimeSpan, TResult>(expression, (context, operandValue) =>
			{
				switch (expression.Type)
				{
					// Casting the fractional totals to long truncates toward zero. For example, 90
					// minutes in Hours gives 1.
					case TimeSpanConversionType.Days: return (TResult)(object)(long)operandValue.TotalDays;
					case TimeSpanConversionType.Hours: return (TResult)(object)(long)operandValue.TotalHours;
					case TimeSpanConversionType.Minutes: return (TResult)(object)(long)operandValue.TotalMinutes;
					case TimeSpanConversionType.Seconds: return (TResult)(object)(long)operandValue.TotalSeconds;
					default: throw new NotImplementedException();
				}
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(ToString expression)
		{
			var formatEvaluator = this.CreateEvaluator(expression.Format);
			return this.CreateEvaluator_Unary<object, TResult>(expression, (context, operand) =>
			{
				// A null operand returns null, and the format expression is then not evaluated.
				if (operand == null) { return (TResult)(object)null!; }
				// A plain string is wrapped in MaskableString because string.Format ignores a
				// format specifier on a string.
				if (operand is string s) operand = new MaskableString(s);
				var r = formatEvaluator.Evaluate(context);
				// The format is spliced into a composite format item. For example, format "0.00"
				// with 3.14159 gives "3.14" in the current culture.
				return (TResult)(object)string.Format("{0:" + r + "}", operand);
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(Floor expression)
		{
			return this.CreateEvaluator_Unary<object, TResult>(expression, (context, operand) =>
			{
				object? result = null;
				// Two numeric kinds pass through unchanged. The others are floored at the given
				// decimals by scaling with a power of ten, so 3.789 at 2 gives 3.78 and -3.781
				// gives -3.79.
				this.NumericEvaluator.NumericOperation(ref result, operand, null, x => x, null, x => x, null, x => (Math.Floor(x * (decimal)Math.Pow(10, expression.Decimals)) / (decimal)Math.Pow(10, expression.Decimals)), null, x => (Math.Floor(x * Math.Pow(10, expression.Decimals)) / Math.Pow(10, expression.Decimals)));
				return (TResult)result;
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(Truncate expression)
		{
			return this.CreateEvaluator_Unary<object, TResult>(expression, (context, operand) =>
			{
				object? result = null;
				// Like Floor but toward zero, so -3.789 at 2 decimals gives -3.78 instead of
				// -3.79.
				this.NumericEvaluator.NumericOperation(ref result, operand, null, x => x, null, x => x, null, x => (Math.Truncate(x * (decimal)Math.Pow(10, expression.Decimals)) / (decimal)Math.Pow(10, expression.Decimals)), null, x => (Math.Truncate(x * Math.Pow(10, expression.Decimals)) / Math.Pow(10, expression.Decimals)));
				return (TResult)result;
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(DatePart expression)
		{
			return this.CreateEvaluator_Unary<Date, TResult>(expression, delegate (ExpressionContextList context, Date operand)
			{
				int r;
				// Each part maps to the matching Date member. DayOfWeek is cast to int.
				switch (expression.Part)
				{
					case DatePartType.Year:
						r = operand.Year;
						break;
					case DatePartType.Month:
						r = operand.Month;
						break;
					case DatePartType.DayOfMonth:
						r = operand.Day;
						break;
					case DatePartType.DayOfYear:
						r = operand.DayOfYear;
						break;
					case DatePartType.DayOfWeek:
						r = (int)operand.DayOfWeek;
						break;
					default:
						throw new NotImplementedException();
				}
				return (TResult)(object)r;
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(DateTimePart expression)
		{
			return this.CreateEvaluator_Unary<DateTime, TResult>(expression, (context, operand) =>
			{
				int r;
				switch (expression.Part)
				{
					case DateTimePartType.Year:
						r = operand.Year;
						break;
					case DateTimePartType.Month:
						r = operand.Month;
						break;
					case DateTimePartType.DayOfMonth:
						r = operand.Day;
						break;
					case DateTimePartType.DayOfYear:
						r = operand.DayOfYear;
						break;
					case DateTimePartType.DayOfWeek:
						// DateTime.DayOfWeek is System.DayOfWeek, so Sunday gives 0 and Saturday
						// gives 6.
						r = (int)operand.DayOfWeek;
						break;
					case DateTimePartType.Hour:
						r = operand.Hour;
						break;
					case DateTimePartType.Minute:
						r = operand.Minute;
						break;
					case DateTimePartType.Second:
						r = operand.Second;
						break;
					case DateTimePartType.Millisecond:
						r = operand.Millisecond;
						break;
					default:
						throw new NotImplementedException();
				}
				return (TResult)(object)r;
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(Encrypt expression)
		{
			return this.CreateEvaluator_Unary<string, TResult>(expression, (context, operandValue) =>
			{
				// The encryptor comes from the EncryptEvaluationContext in the current context
				// list.
				return (TResult)(object)context.Get<EncryptEvaluationContext>(false).Encryptor.Encrypt(operandValue);
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator<TResult>(UrlEncode expression)
		{
			return this.CreateEvaluator_Unary<string, TResult>(expression, (context, operandValue) =>
			{
				// Uri.EscapeDataString percent-encodes reserved characters, so "a b&c" becomes
				// "a%20b%26c". A null operand throws ArgumentNullException.
				return (TResult)(object)Uri.EscapeDataString(operandValue);
			});
		}

		protected virtual IExpressionEvaluator<TResult> CreateEvaluator_Unary<TOperand, TResult>(IUnary<TOperand> expression, Func<ExpressionContextList, TOperand, TResult> evaluator)
		{
			var operandEvaluator = this.CreateEvaluator(expression.Operand);

			// The operand is evaluated once per evaluation and passed to the callback, which never
			// evaluates it again.
			return new ExpressionEvaluator<TResult>(expression, context => evaluator(context, operandEvaluator.Evaluate(context)), () =>
			{
				operandEvaluator.Dispose();
			});
		}
	}
}
