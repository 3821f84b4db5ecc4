/*
 * Translates a tree of IExpression nodes into a System.Linq.Expressions tree, and compares and
 * rewrites LINQ expression trees. ConvertFrom and the ConvertToLambda overloads seed a Context
 * with one replacement that maps the input node to a target expression, usually a lambda
 * parameter. Convert then recursively dispatches a node by its interface or class to a DoConvert
 * overload, which converts any children first and builds the LINQ node. Select, SelectMany, Where
 * and OrderBy push extra replacements for their iteration variable into that shared Context while
 * their body converts. AreEqual compares trees node kind by node kind, and the Replace methods
 * swap nodes through ExpressionVisitor subclasses.
 */
using System;
using System.Collections;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MisaZo.Comparers;
using MisaZo.Enums;
using MisaZo.Types;
using MisaZo.Types.Expression;
using MisaZo.Expressions;
using ICollection = MisaZo.Types.Expression.ICollection;

namespace MisaZo.Helpers
{
	public static class LinqHelper
	{
		/// <summary>
		/// Equality comparer over LINQ expressions, used for argument lists and switch test values.
		/// Equality goes through AreEqual, and the hash delegate returns 0 for every expression, so
		/// hashing tells no two expressions apart and equality alone decides.
		/// </summary>
		private static readonly
			DelegateEqualityComparer<System.Linq.Expressions.Expression>
			_delegateEqualityComparer
				= new DelegateEqualityComparer<System.Linq.Expressions.Expression>(AreEqual, _ => 0);
		/// <summary>
		/// MethodInfo of string.Concat(string, string), taken from the call inside the lambda.
		/// Concat nodes pass it to Expression.Add so the add node calls Concat rather than looking
		/// for a + operator, which string does not define.
		/// </summary>
		private static readonly
			MethodInfo _stringConcatMethodInfo
				= Info.OfMethod
			(
				() => string.Concat("", "")
			);
		/// <summary>
		/// Static property access to Date.Today, with a null instance because the property is
		/// static. One node is built once and handed out for every Today node, so the date is read
		/// each time the compiled lambda runs, not when the tree is converted.
		/// </summary>
		private static readonly
			MemberExpression _todayLE
				= Expression.Property
				(
					null,
					Info.Of<Date>
					(
						() => Date.Today
					)
				);
		/// <summary>
		/// Same pattern for DateTime.UtcNow: Now nodes read the UTC clock, not local time, and the
		/// reading happens when the lambda runs.
		/// </summary>
		private static readonly
			MemberExpression _utcNowLE
				= Expression.Property
				(
					null,
					Info.Of<DateTime>
					(
						() => DateTime.UtcNow
					)
				);

		/// <summary>
		/// Structural equality of two LINQ expression trees. After the null and NodeType checks, it
		/// tries each supported node class in turn through AreEqual_Type, which yields null when x
		/// is not of that class. The first non-null answer is returned, and children are compared
		/// by recursing into this method. Node classes outside this chain, such as lambdas or
		/// object creation, reach the NotImplementedException at the end.
		/// </summary>
		public static bool AreEqual(System.Linq.Expressions.Expression x, System.Linq.Expressions.Expression y)
		{
			if (x == null && y == null) return true;
			// XOR is true when exactly one side is null; past this line both sides are non-null.
			if (x == null ^ y == null) return false;
			// AreEqual_Type casts y with a hard cast whenever x matches, so the chain counts on
			// this check: equal NodeType is taken to mean both nodes share the same expression
			// class.
			if (x.NodeType != y.NodeType) return false;

			// Null or ConstantExpression
			bool?
				matchedConstant
					= AreEqual_Type<ConstantExpression>
					(
						x, y,
						(x2, y2) => Equals(x2.Value, y2.Value)
					);

			// matchedConstant is null only when x is not a ConstantExpression. Constant values
			// were compared with object.Equals, so a boxed 1 matches another boxed 1, while int 1
			// and long 1 do not, because Int32.Equals returns false for a boxed Int64.
			if (!matchedConstant.HasValue)
			{
				// ParameterExpression
				bool?
					matchedParameter
						= AreEqual_Type<ParameterExpression>
						(
							x, y,
							(x2, y2) => Equals(x2.Type, y2.Type)
						);

				// Parameters are matched on Type alone, with neither name nor identity counting,
				// so the x in x => x and the y in y => y, both int, compare equal.
				if (!matchedParameter.HasValue)
				{
					// UnaryExpression
					bool?
						matchedUnary
							= AreEqual_Type<UnaryExpression>
							(
								x, y,
								(x2, y2)
									=> AreEqual
									(
										x2.Operand,
										y2.Operand
									)
							);

					// Only the operand is compared. The unary node's own Type and Method take no
					// part, so two Convert nodes over equal operands match even when they convert
					// to different types.
					if (!matchedUnary.HasValue)
					{
						// BinaryExpression
						bool?
							matchedBinary
								= AreEqual_Type<BinaryExpression>
								(
									x, y,
									(x2, y2)
										=> AreEqual
										(
											x2.Left, y2.Left
										)
										&& AreEqual
										(
											x2.Right,
											y2.Right
										)
								);

						// Left is compared with left and right with right, so a + b and b + a
						// differ. The operator method and any conversion lambda of the binary node
						// are not compared.
						if (!matchedBinary.HasValue)
						{
							// ConditionalExpression
							bool?
								matchedConditional
									= AreEqual_Type<ConditionalExpression>
									(
										x, y,
										(x2, y2)
											=> AreEqual
											(
												x2.Test,
												y2.Test
											)
											&& AreEqual
											(
												x2.IfTrue,
												y2.IfTrue
											)
											&& AreEqual
											(
												x2.IfFalse,
												y2.IfFalse
											)
									);

							// All three parts must match: the test, the true branch and the false
							// branch.
							if (!matchedConditional.HasValue)
							{
								// SwitchExpression
								bool?
									matchedSwitch
										= AreEqual_Type<SwitchExpression>
										(
											x, y,
											(x2, y2)
												=> AreEqual
												(
													x2.SwitchValue,
													y2.SwitchValue
												)
												&& AreEqual
												(
													x2.DefaultBody,
													y2.DefaultBody
												)
												&& x2.Cases.SequenceEqualAnyOrder
												(
													y2.Cases,
													new DelegateEqualityComparer<SwitchCase>
													(
														(x3, y3)
															=> x3.TestValues.SequenceEqualAnyOrder
															(
																y3.TestValues,
																_delegateEqualityComparer
															)
															&& AreEqual
															(
																x3.Body,
																y3.Body
															),
														_ => 0
													)
												)
										);

								// Switch cases may appear in any order, and so may the test values
								// within a case; both comparisons use SequenceEqualAnyOrder with
								// comparers built on this method. A case matches another when its
								// test values match in any order and its body is equal.
								if (!matchedSwitch.HasValue)
								{
									// MethodCallExpression
									bool?
										matchedMethodCall
											= AreEqual_Type<MethodCallExpression>
											(
												x, y,
												(x2, y2) 
													=> Equals
													(
														x2.Method,
														y2.Method
													)
													&& AreEqual
													(
														x2.Object,
														y2.Object
													)
													&& x2.Arguments.SequenceEqual
													(
														y2.Arguments,
														_delegateEqualityComparer
													)
											);

									// Calls match when the MethodInfo is equal, the instance is
									// equal, and the arguments match one by one in order. Two
									// static calls both have a null Object, which the null checks
									// at the top accept.
									if (!matchedMethodCall.HasValue)
									{
										// MemberExpression
										bool?
											matchedMember
												= AreEqual_Type<MemberExpression>
												(
													x, y,
													(x2, y2) 
														=> Equals
														(
															x2.Member.Name,
															y2.Member.Name
														)
														&& Equals
														(
															x2.Member.DeclaringType,
															y2.Member.DeclaringType
														)
														&& AreEqual
														(
															x2.Expression,
															y2.Expression
														)
												);

										// Members match on name and declaring type rather than on
										// MemberInfo equality, plus the instance expression, which
										// is null on both sides for static members. If x fits none
										// of the classes tried, there is no comparison for it and
										// this throws.
										if (!matchedMember.HasValue)
											throw new NotImplementedException();

										return matchedMember.Value;
									}
									else
										return matchedMethodCall.Value;
								}
								else
									return matchedSwitch.Value;
							}
							else
								return matchedConditional.Value;
						}
						else
							return matchedBinary.Value;
					}
					else
						return matchedUnary.Value;
				}
				else
					return matchedParameter.Value;
			}
			else
				return matchedConstant.Value;
		}

		/// <summary>
		/// Returns null when x is not a T, which tells AreEqual to try the next class. Otherwise it
		/// casts y to T, which throws InvalidCastException if y is of another class, and returns
		/// the result of compare.
		/// </summary>
		private static bool? AreEqual_Type<T>
		(
			System.Linq.Expressions.Expression x, System.Linq.Expressions.Expression y,
			Func<T, T, bool> compare
		)
			where T : System.Linq.Expressions.Expression
		{
			var xAsT = x as T;

			if (xAsT is not null)
			{
				T yAsT = (T)y;
				return compare(xAsT, yAsT);
			}
			else
				return null;
		}

		/// <summary>
		/// Converts an IExpression tree to a LINQ expression of returnType. A fresh Context starts
		/// with one replacement: any node for which isSource returns true becomes target as it
		/// stands, and its children are never converted. If the converted tree's type is not
		/// exactly returnType, a Convert node is wrapped around it; for example, an int result with
		/// returnType object is boxed by Convert(result, object).
		/// </summary>
		public static System.Linq.Expressions.Expression ConvertFrom
		(
			IExpression expression,
			Predicate<IExpression> isSource, System.Linq.Expressions.Expression target,
			Type returnType
		)
		{
			var context = new Context();

			context.Replacements.Add
			(
				Tuple.Create
				(
					isSource,
					target
				)
			);

			System.Linq.Expressions.Expression
				converted
					= Convert
					(
						expression,
						context
					);

			if (!Equals(converted.Type, returnType))
				converted
					= Expression.Convert
					(
						converted,
						returnType
					);

			return converted;
		}

		/// <summary>
		/// The source node is matched with ==, which on the IExpression interface is reference
		/// equality. Only that very instance is replaced, not another node that looks the same.
		/// </summary>
		public static System.Linq.Expressions.Expression ConvertFrom
		(
			IExpression expression,
			IExpression source, System.Linq.Expressions.Expression target,
			Type returnType
		)
		{
			return ConvertFrom
			(
				expression,
				e => e == source, target,
				returnType
			);
		}

		private class Visitor
			: ExpressionVisitor
		{
			private readonly System.Linq.Expressions.Expression
				_x,
				_y;

			public Visitor
			(
				System.Linq.Expressions.Expression x,
				System.Linq.Expressions.Expression y
			)
			{
				_x = x;
				_y = y;
			}

			public override System.Linq.Expressions.Expression Visit(System.Linq.Expressions.Expression node)
			{
				return base.Visit(node);
			}
		}

		/// <summary>
		/// State shared by one whole conversion. Replacements is scanned in insertion order, and
		/// the first entry whose predicate accepts a node supplies that node's LINQ expression. The
		/// lambda-building collection operators add entries for their iteration variable around the
		/// conversion of their body.
		/// </summary>
		private class Context
		{
			public readonly List<Tuple<Predicate<IExpression>, System.Linq.Expressions.Expression>> Replacements
				= new List<Tuple<Predicate<IExpression>, System.Linq.Expressions.Expression>>();
		}

		/// <summary>
		/// Central dispatcher that every DoConvert overload calls back into for child nodes.
		/// Replacements win over everything else, then Wrapper nodes are unwrapped, then the node
		/// is tested against a fixed list of interfaces and classes. A node implementing several of
		/// them goes to the first in this order, and anything unmatched throws
		/// NotImplementedException.
		/// </summary>
		private static System.Linq.Expressions.Expression Convert(IExpression expression, Context context)
		{
			var replacement
				= context.Replacements
					.FirstOrDefault(r => r.Item1(expression));

			// Checked first so that a replaced node, such as the lambda input or an iteration
			// variable, is never converted itself. FirstOrDefault yields null when no predicate
			// accepts the node.
			if (replacement is not null)
				return replacement.Item2;

			var wrapper
				= expression as Wrapper;

			// Only the wrapped value is converted, with the same context, so replacements reach
			// inside wrappers as well.
			if (wrapper is not null)
				return Convert(wrapper.Value, context);

			var unary
				= expression as IUnary;

			if (unary is not null)
				return DoConvert(unary, context);

			var binary
				= expression as IBinary;

			if (binary is not null)
				return DoConvert(binary, context);

			var multiple
				= expression as IMultiple;

			if (multiple is not null)
				return DoConvert(multiple, context);

			var collection
				= expression as ICollection;

			if (collection is not null)
				return DoConvert(collection, context);

			var str
				= expression as IString;

			if (str is not null)
				return DoConvert(str, context);

			var iif
				= expression as IIif;

			if (iif is not null)
				return DoConvert(iif, context);

			var switc
				= expression as ISwitch;

			if (switc is not null)
				return DoConvert(switc, context);

			var property
				= expression as IProperty;

			if (property is not null)
				return DoConvert(property, context);

			var literal
				= expression as ILiteral;

			if (literal is not null)
				return DoConvert(literal, context);

			var now
				= expression as Now;

			if (now is not null)
				return DoConvert(now, context);

			var today
				= expression as Today;

			if (today is not null)
				return DoConvert(today, context);

			var dateDiff
				= expression as DateDiff;

			if (dateDiff is not null)
				return DoConvert(dateDiff, context);

			var dateAdd
				= expression as DateAdd;

			if (dateAdd is not null)
				return DoConvert(dateAdd, context);

			var dateTimeDiff
				= expression as DateTimeDiff;

			if (dateTimeDiff is not null)
				return DoConvert(dateTimeDiff, context);

			var dateTimeAdd
				= expression as DateTimeAdd;

			if (dateTimeAdd is not null)
				return DoConvert(dateTimeAdd, context);

			throw new NotImplementedException();
		}

		/// <summary>
		/// Second-level dispatch for single-operand nodes, tried in this order. The first type the
		/// node matches picks the overload, and any other unary node throws.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvert(IUnary unary, Context context)
		{
			var getType
				= unary as GetType;

			if (getType is not null)
				return DoConvertUnary(getType, context);

			var castImplicit
				= unary as ICastImplicit;

			if (castImplicit is not null)
				return DoConvertUnary(castImplicit, context);

			var convert
				= unary as IConvert;

			if (convert is not null)
				return DoConvertUnary(convert, context);

			var not
				= unary as Not;

			if (not is not null)
				return DoConvertUnary(not, context);

			var minus
				= unary as Minus;

			if (minus is not null)
				return DoConvertUnary(minus, context);

			var toString
				= unary as ToString;

			if (toString is not null)
				return DoConvertUnary(toString, context);

			var timeSpanTo
				= unary as TimeSpanTo;

			if (timeSpanTo is not null)
				return DoConvertUnary(timeSpanTo, context);

			var datePart
				= unary as DatePart;

			if (datePart is not null)
				return DoConvertUnary(datePart, context);

			var floor
				= unary as Floor;

			if (floor is not null)
				return DoConvertUnary(floor, context);

			throw new NotImplementedException();
		}

		/// <summary>
		/// Calls object.GetType on the converted operand, so the resulting node is of type Type. A
		/// switch over such a node with string constants is turned into a switch on Type.Name by
		/// DoConvert(ISwitch).
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertUnary(GetType getType, Context context)
		{
			return Expression.Call
			(
				Convert(getType.Operand, context),
				typeof(object).GetMethod("GetType")
			);
		}

		/// <summary>
		/// The target type is the first generic argument of the node's runtime class, so the node
		/// must be an instance of a generic class that lists the target first. A cast to the
		/// non-generic IEnumerable, or to the type the operand already has, adds nothing and
		/// returns the operand unchanged. Any other target gets an Expression.Convert, for example
		/// int to long.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertUnary(ICastImplicit castImplicit, Context context)
		{
			System.Linq.Expressions.Expression
				operand
					= Convert(castImplicit.Operand, context);

			Type
				toType
					= castImplicit.GetType().GetGenericArguments()[0];

			if (toType == typeof(IEnumerable) || toType == operand.Type)
				return operand;
			else
				return Expression.Convert(operand, toType);
		}

		/// <summary>
		/// Reads the target type the same way as the implicit cast, with three outcomes. The same
		/// type returns the operand untouched, and string calls a ToString method on the operand.
		/// Anything else becomes Expression.Convert, such as Convert(operand, double) for an int
		/// operand, which Expression.Convert accepts only for types with a defined conversion.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertUnary(IConvert convert, Context context)
		{
			System.Linq.Expressions.Expression
				operand
					= Convert(convert.Operand, context);

			Type
				toType
					= convert.GetType().GetGenericArguments()[0];

			if (toType == operand.Type)
			{
				return operand;
			}
			else if (toType == typeof(string))
			{
				// No arguments are passed, so the first method named ToString that reflection
				// lists on the operand type has to take none, or Expression.Call throws.
				return Expression.Call
				(
					operand,
					operand.Type.GetMethods().First
					(
						mi => mi.Name == "ToString"
					)
				);
			}
			else
			{
				return Expression.Convert
				(
					operand,
					toType
				);
			}
		}

		/// <summary>
		/// Expression.Not is logical negation for bool operands and bitwise complement for integer
		/// ones.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertUnary(Not not, Context context)
		{
			return Expression.Not(Convert(not.Operand, context));
		}

		/// <summary>
		/// Arithmetic negation; the operand type must have a unary minus, as the numeric types do.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertUnary(Minus minus, Context context)
		{
			return Expression.Negate(Convert(minus.Operand, context));
		}

		/// <summary>
		/// Formats the operand with a ToString(string) overload, passing the converted Format node
		/// as the format argument. A nullable operand is first converted to its underlying type,
		/// because Nullable&lt;T&gt; itself has no ToString(string). For DateTime? the call becomes
		/// ToString(format) on the DateTime value.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertUnary(ToString toString, Context context)
		{
			System.Linq.Expressions.Expression
				operand
					= Convert(toString.Operand, context);

			// Converting Nullable<T> to T in an expression tree reads Value, so a null operand
			// throws InvalidOperationException when the lambda runs, not at conversion time.
			if (operand.Type.IsNullable())
				operand
					= Expression.Convert
					(
						operand,
						operand.Type.GetTypeOrNullableType()
					);

			return Expression.Call
			(
				operand,
				operand.Type.GetMethods().First
				(
					m => m.Name == "ToString" && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(string)
				),
				Convert(toString.Format, context)
			);
		}

		/// <summary>
		/// Turns a TimeSpan into a number in the requested unit. Days reads the whole-days
		/// component, an int, while the other units read the Total properties, which are doubles
		/// with fractions: for 1 day 12 hours, Days gives 1 but Hours gives 36. A nullable operand
		/// is unwrapped first, as in the ToString conversion.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertUnary(TimeSpanTo timeSpanTo, Context context)
		{
			System.Linq.Expressions.Expression
				operand
					= Convert(timeSpanTo.Operand, context);

			if (operand.Type.IsNullable())
				operand
					= Expression.Convert
					(
						operand,
						operand.Type.GetTypeOrNullableType()
					);

			switch (timeSpanTo.Type)
			{
				case TimeSpanConversionType.Days:
					return Expression.Property(operand, Info.Of<TimeSpan>().Property(_ => _.Days));
				case TimeSpanConversionType.Hours:
					return Expression.Property(operand, Info.Of<TimeSpan>().Property(_ => _.TotalHours));
				case TimeSpanConversionType.Minutes:
					return Expression.Property(operand, Info.Of<TimeSpan>().Property(_ => _.TotalMinutes));
				case TimeSpanConversionType.Seconds:
					return Expression.Property(operand, Info.Of<TimeSpan>().Property(_ => _.TotalSeconds));
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Reads one component of a Date through the Date property matching the requested part.
		/// Because each PropertyInfo belongs to Date, the operand must be a Date once any nullable
		/// wrapper is removed, and a null value throws when the lambda runs.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertUnary(DatePart datePart, Context context)
		{
			System.Linq.Expressions.Expression
				operand
					= Convert(datePart.Operand, context);

			if (operand.Type.IsNullable())
				operand
					= Expression.Convert
					(
						operand,
						operand.Type.GetTypeOrNullableType()
					);

			switch (datePart.Part)
			{
				case DatePartType.Day:
					return Expression.Property(operand, Info.Of<Date>().Property(_ => _.Day));
				case DatePartType.DayOfWeek:
					return Expression.Property(operand, Info.Of<Date>().Property(_ => _.DayOfWeek));
				case DatePartType.DayOfYear:
					return Expression.Property(operand, Info.Of<Date>().Property(_ => _.DayOfYear));
				case DatePartType.Month:
					return Expression.Property(operand, Info.Of<Date>().Property(_ => _.Month));
				case DatePartType.Year:
					return Expression.Property(operand, Info.Of<Date>().Property(_ => _.Year));
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Rounds down to Decimals decimal places by scaling: floor(x * 10^d) / 10^d, with 10^d
		/// computed now and embedded as constants. For x = 3.14159 and d = 2, 314.159 floors to
		/// 314, giving 3.14; for -3.14159 it floors to -315, giving -3.15, since Math.Floor goes
		/// toward negative infinity. Decimal operands with a nonzero d go through double and back,
		/// so they carry double precision in between.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertUnary(Floor floor, Context context)
		{
			System.Linq.Expressions.Expression
				operand
					= Convert(floor.Operand, context);

			if (operand.Type.IsNullable())
				operand
					= Expression.Convert
					(
						operand,
						operand.Type.GetTypeOrNullableType()
					);

			// Only double and decimal operands are handled, and other types throw. With d = 0, the
			// double case calls Math.Floor(double) directly and the decimal case calls
			// Math.Floor(decimal) wrapped in a Convert to decimal. A negative d floors to tens:
			// 1234 with d = -1 gives floor(123.4) / 0.1, which is 1230 up to double rounding.
			if (operand.Type == typeof(double))
				if (floor.Decimals != 0)
					return Expression.Divide
					(
						Expression.Call
						(
							Info.OfMethod
							(
								() => Math.Floor(0.0)
							),
							Expression.Multiply
							(
								operand,
								Expression.Constant(Math.Pow(10, floor.Decimals))
							)
						),
						Expression.Constant(Math.Pow(10, floor.Decimals))
					);
				else
					return Expression.Call
					(
						Info.OfMethod
						(
							() => Math.Floor(0.0)
						),
						operand
					);
			else if (operand.Type == typeof(decimal))
				if (floor.Decimals != 0)
					return Expression.Convert
					(
						Expression.Divide
						(
							Expression.Call
							(
								Info.OfMethod
								(
									() => Math.Floor(0.0)
								),
								Expression.Multiply
								(
									Expression.Convert(operand, typeof(double)),
									Expression.Constant(Math.Pow(10, floor.Decimals))
								)
							),
							Expression.Constant(Math.Pow(10, floor.Decimals))
						),
						typeof(decimal)
					);
				else
					return Expression.Convert
					(
						Expression.Call
						(
							Info.OfMethod
							(
								() => Math.Floor(default(decimal))
							),
							operand
						),
						typeof(decimal)
					);
			else
				throw new NotImplementedException();
		}

		/// <summary>
		/// Second-level dispatch for two-operand nodes. Each match hands its node to a
		/// DoConvertBinary wrapper, and an unmatched node throws.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvert(IBinary binary, Context context)
		{
			var subtract
				= binary as Subtract;

			if (subtract is not null)
				return DoConvertBinary(subtract, context);

			var divide
				= binary as Divide;

			if (divide is not null)
				return DoConvertBinary(divide, context);

			var equals
				= binary as Equals;

			if (equals is not null)
				return DoConvertBinary(equals, context);

			var greater
				= binary as Greater;

			if (greater is not null)
				return DoConvertBinary(greater, context);

			var greaterOrEquals
				= binary as GreaterOrEquals;

			if (greaterOrEquals is not null)
				return DoConvertBinary(greaterOrEquals, context);

			var less
				= binary as Less;

			if (less is not null)
				return DoConvertBinary(less, context);

			var lessOrEquals
				= binary as LessOrEquals;

			if (lessOrEquals is not null)
				return DoConvertBinary(lessOrEquals, context);

			throw new NotImplementedException();
		}

		/// <summary>
		/// Each wrapper below only names the Expression factory for its operator.
		/// DoConvertBinaryCommon converts both sides, aligns their types and calls the factory with
		/// left, then right.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertBinary(Subtract subtract, Context context)
		{
			return DoConvertBinaryCommon(subtract, context, Expression.Subtract);
		}

		private static System.Linq.Expressions.Expression DoConvertBinary(Divide divide, Context context)
		{
			return DoConvertBinaryCommon(divide, context, Expression.Divide);
		}

		private static System.Linq.Expressions.Expression DoConvertBinary(Equals equals, Context context)
		{
			return DoConvertBinaryCommon(equals, context, Expression.Equal);
		}

		private static System.Linq.Expressions.Expression DoConvertBinary(Greater greater, Context context)
		{
			return DoConvertBinaryCommon(greater, context, Expression.GreaterThan);
		}

		private static System.Linq.Expressions.Expression DoConvertBinary(GreaterOrEquals greaterOrEquals, Context context)
		{
			return DoConvertBinaryCommon(greaterOrEquals, context, Expression.GreaterThanOrEqual);
		}

		private static System.Linq.Expressions.Expression DoConvertBinary(Less less, Context context)
		{
			return DoConvertBinaryCommon(less, context, Expression.LessThan);
		}

		private static System.Linq.Expressions.Expression DoConvertBinary(LessOrEquals lessOrEquals, Context context)
		{
			return DoConvertBinaryCommon(lessOrEquals, context, Expression.LessThanOrEqual);
		}

		/// <summary>
		/// Converts both operands and, when their types differ, applies the first matching rule.
		/// The plain side is lifted to Nullable when the other side is the nullable form of the
		/// same type. An int or DayOfWeek right side becomes a DaySpan when the left is a Date, and
		/// a DayOfWeek left side becomes int against an int. An int left side is widened to double
		/// or decimal. If no rule fits, the operands pass through unchanged, and the factory throws
		/// InvalidOperationException when the operator is undefined for them.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertBinaryCommon
		(
			IBinary binary,
			Context context,
			Func<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression, System.Linq.Expressions.Expression> method
		)
		{
			System.Linq.Expressions.Expression
				left1
					= Convert(binary.Left, context),
				right1
					= Convert(binary.Right, context);

			if (!Equals(left1.Type, right1.Type))
			{
				// Example: a left int? and a right int give Convert(right, int?), so Equal
				// compares two int? values.
				if
				(
					typeof(Nullable<>).IsGenericDefinitionOf(left1.Type)
					&& !typeof(Nullable<>).IsGenericDefinitionOf(right1.Type)
					&& left1.Type.GetTypeOrNullableType() == right1.Type
				)
				{
					right1
						= Expression.Convert
						(
							right1,
							typeof(Nullable<>).MakeGenericType(right1.Type)
						);
				}
				else if
				(
					typeof(Nullable<>).IsGenericDefinitionOf(right1.Type)
					&& !typeof(Nullable<>).IsGenericDefinitionOf(left1.Type)
					&& right1.Type.GetTypeOrNullableType() == left1.Type
				)
				{
					left1
						= Expression.Convert
						(
							left1,
							typeof(Nullable<>).MakeGenericType(left1.Type)
						);
				}
				else if
				(
					left1.Type.MatchesOrIsNullableOfMatch(t => t == typeof(Date))
					&& right1.Type.MatchesOrIsNullableOfMatch(t => t == typeof(int))
				)
				{
					// Both sides lose any nullable wrapper before the DaySpan is built, so the
					// result is not lifted and a null value throws when the lambda runs.
					if (left1.Type.IsNullable())
						left1 = Expression.Convert(left1, left1.Type.GetTypeOrNullableType());

					if (right1.Type.IsNullable())
						right1 = Expression.Convert(right1, right1.Type.GetTypeOrNullableType());

					right1
						= Expression.New
						(
							typeof(DaySpan).GetConstructor(new Type[] { typeof(int) }),
							right1
						);
				}
				else if
				(
					left1.Type.MatchesOrIsNullableOfMatch(t => t == typeof(Date))
					&& right1.Type.MatchesOrIsNullableOfMatch(t => t == typeof(DayOfWeek))
				)
				{
					if (left1.Type.IsNullable())
						left1 = Expression.Convert(left1, left1.Type.GetTypeOrNullableType());

					if (right1.Type.IsNullable())
						right1 = Expression.Convert(right1, right1.Type.GetTypeOrNullableType());

					// The DayOfWeek value becomes its number through Convert to int, Sunday being
					// 0, so Friday turns into new DaySpan(5).
					right1
						= Expression.New
						(
							typeof(DaySpan).GetConstructor(new Type[] { typeof(int) }),
							Expression.Convert(right1, typeof(int))
						);
				}
				else if
				(
					left1.Type.MatchesOrIsNullableOfMatch(t => t == typeof(DayOfWeek))
					&& right1.Type.MatchesOrIsNullableOfMatch(t => t == typeof(int))
				)
				{
					// With a nullable right side, the left goes through DayOfWeek? to int?, a
					// route that accepts a left side of either DayOfWeek or DayOfWeek?. Otherwise
					// the left is converted straight to int, which unwraps a DayOfWeek? left side.
					if (right1.Type.IsNullable())
						left1 = Expression.Convert(Expression.Convert(left1, typeof(DayOfWeek?)), typeof(int?));
					else
						left1 = Expression.Convert(left1, typeof(int));
				}
				else if
				(
					left1.Type.MatchesOrIsNullableOfMatch(t => t == typeof(int))
					&& right1.Type.MatchesOrIsNullableOfMatch(t => t == typeof(double))
				)
				{
					// Only the int side is widened: 3 > 2.5 becomes Convert(3, double) > 2.5,
					// lifted to double? when the right side is nullable.
					if (right1.Type.IsNullable())
						left1 = Expression.Convert(Expression.Convert(left1, typeof(int?)), typeof(double?));
					else
						left1 = Expression.Convert(left1, typeof(double));
				}
				else if
				(
					left1.Type.MatchesOrIsNullableOfMatch(t => t == typeof(int))
					&& right1.Type.MatchesOrIsNullableOfMatch(t => t == typeof(decimal))
				)
				{
					// Same widening toward decimal, lifted to decimal? when the right side is
					// nullable.
					if (right1.Type.IsNullable())
						left1 = Expression.Convert(Expression.Convert(left1, typeof(int?)), typeof(decimal?));
					else
						left1 = Expression.Convert(left1, typeof(decimal));
				}
			}

			return method(left1, right1);
		}

		/// <summary>
		/// Second-level dispatch for nodes with an operand list. Add and Multiply reach
		/// DoConvertMultipleCommon with type harmonizing on, while And, Or and Coalesce have it
		/// off. Concat and new-array nodes have their own builders, and anything else throws.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvert(IMultiple multiple, Context context)
		{
			var add
				= multiple as Add;

			if (add is not null)
				return DoConvertMultiple(add, context);

			var multiply
				= multiple as Multiply;

			if (multiply is not null)
				return DoConvertMultiple(multiply, context);

			var and
				= multiple as And;

			if (and is not null)
				return DoConvertMultiple(and, context);

			var or
				= multiple as Or;

			if (or is not null)
				return DoConvertMultiple(or, context);

			var coalesce
				= multiple as Coalesce;

			if (coalesce is not null)
				return DoConvertMultiple(coalesce, context);

			var concat
				= multiple as Concat;

			if (concat is not null)
				return DoConvertMultiple(concat, context);

			var newArray
				= multiple as INewArray;

			if (newArray is not null)
				return DoConvertMultiple(newArray, context);

			throw new NotImplementedException();
		}

		/// <summary>
		/// Adding a number of days to a date is special-cased, but only for exactly two operands
		/// with a Date or DateTime first, possibly nullable, and an int second. The date is
		/// unwrapped and the int is wrapped in a DaySpan, so date + 7 becomes date + new
		/// DaySpan(7). Any other shape falls through to DoConvertMultipleCommon, which converts the
		/// operands again.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertMultiple(Add add, Context context)
		{
			if (add.Operands.Count == 2)
			{
				System.Linq.Expressions.Expression
					operand1
						= Convert(add.Operands[0], context),
					operand2
						= Convert(add.Operands[1], context);
				if
				(
					(
						operand1.Type.MatchesOrIsNullableOfMatch
						(
							t => t == typeof(Date) || t == typeof(DateTime)
						)
					)
					&& (operand2.Type.MatchesOrIsNullableOfMatch
						(
							t => t == typeof(int)
						)
					)
				)
				{
					// The first single-parameter DaySpan constructor is used, and the count is
					// converted to int, which unwraps an int? operand. A null date or count throws
					// when the lambda runs.
					return Expression.Add
					(
						Expression.Convert(operand1, operand1.Type.GetTypeOrNullableType()),
						Expression.New
						(
							typeof(DaySpan).GetConstructors().First
							(
								c => c.GetParameters().Length == 1
							),
							Expression.Convert
							(
								operand2,
								typeof(int)
							)
						)
					);
				}
			}

			return DoConvertMultipleCommon(add, context, Expression.Add, true);
		}

		private static System.Linq.Expressions.Expression DoConvertMultiple(Multiply multiply, Context context)
		{
			return DoConvertMultipleCommon(multiply, context, Expression.Multiply, true);
		}

		/// <summary>
		/// AndAlso and OrElse short-circuit. Operand types are left alone here, so each operand
		/// must already suit the operator, typically bool.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertMultiple(And and, Context context)
		{
			return DoConvertMultipleCommon(and, context, Expression.AndAlso, false);
		}

		private static System.Linq.Expressions.Expression DoConvertMultiple(Or or, Context context)
		{
			return DoConvertMultipleCommon(or, context, Expression.OrElse, false);
		}

		/// <summary>
		/// Coalesce folds from the left, so a ?? b ?? c becomes (a ?? b) ?? c, which yields the
		/// same value as the right-nested form.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertMultiple(Coalesce coalesce, Context context)
		{
			return DoConvertMultipleCommon(coalesce, context, Expression.Coalesce, false);
		}

		/// <summary>
		/// Joins strings by folding from the left with Expression.Add bound to string.Concat, so
		/// operands a, b and c give Concat(Concat(a, b), c). A single operand is returned as
		/// converted. No conversion is inserted, so every operand must already be typed string to
		/// fit Concat's parameters.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertMultiple(Concat concat, Context context)
		{
			System.Linq.Expressions.Expression
				left
					= Convert(concat.Operands[0], context);

			for (int i = 1; i < concat.Operands.Count; i++)
			{
				Expression
					right
						= Convert
						(
							concat.Operands[i],
							context
						);

				left
					= Expression.Add
					(
						left,
						right,
						_stringConcatMethodInfo
					);
			}

			return left;
		}

		/// <summary>
		/// Builds an array literal whose element type is the deepest base class all operand types
		/// share. Each operand's BaseType chain is reversed so the top comes first, and the chains
		/// are compared level by level while every chain has that level and all agree. Chains
		/// [object, Shape, Circle] and [object, Shape, Square] give Shape. If they differ at the
		/// second level, or a chain has only one entry, the element type stays object. Interfaces
		/// are not considered, and Min throws on an empty operand list.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertMultiple(INewArray newArray, Context context)
		{
			System.Linq.Expressions.Expression[]
				operands
					= newArray
						.Operands
						.Select
						(
							o => Convert(o, context)
						)
						.ToArray();

			List<List<Type>>
				typeTreesDescending
					= operands
						.Select
						(
							o => o.Type.SelectUpTree(t => t.BaseType).Reverse().ToList()
						)
						.ToList();

			int
				min
					= typeTreesDescending.Min
					(
						l => l.Count
					);

			Type
				commonType
					= typeof(object);

			// j starts at 1 because index 0 is the top of each chain, which is object for any
			// class or struct, and commonType already starts as object.
			for (int j = 1; j < min; j++)
			{
				Type type = typeTreesDescending[0][j];

				bool allMatch = true;

				for (int i = 1; i < typeTreesDescending.Count; i++)
					if (!Equals(typeTreesDescending[i][j], type))
					{
						allMatch = false;
						break;
					}

				if (!allMatch)
					break;

				commonType = type;
			}

			return Expression.NewArrayInit
			(
				commonType,
				operands
			);
		}

		/// <summary>
		/// Converts all operands and folds them from the left with method, so a, b, c becomes (a op
		/// b) op c. With harmonizing on, it walks the operands with a running commonType and
		/// rewrites entries of operands, always converting from the untouched operandsBefore, so a
		/// later promotion re-converts earlier operands without stacking conversions. Example with
		/// int, int? and double: the int? lifts commonType to int? and converts the first operand.
		/// The double then promotes it to double?, converting the third operand and re-converting
		/// the first two, so all three add as double?.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertMultipleCommon
		(
			IMultiple multiple,
			Context context,
			Func<System.Linq.Expressions.Expression, System.Linq.Expressions.Expression, System.Linq.Expressions.Expression> method,
			bool harmonizeOperandTypes
		)
		{
			List<System.Linq.Expressions.Expression>
				operandsBefore
					= multiple
						.Operands
						.Select
						(
							e => Convert(e, context)
						)
						.ToList();

			// A separate copy: operands receives the converted forms, while operandsBefore keeps
			// the originals for re-conversion.
			List<System.Linq.Expressions.Expression>
				operands = operandsBefore.ToList();

			Type
				commonType = null;

			if (harmonizeOperandTypes)
			{
				// The first operand's type seeds commonType, so the operand list must not be empty
				// here.
				commonType = operandsBefore[0].Type;

				for (int i = 1; i < operandsBefore.Count; i++)
				{
					Type
						type
							= operandsBefore[i].Type;

					if (!Equals(type, commonType))
					{
						Type
							unadulteratedCommonType
								= commonType.GetTypeOrNullableType(),
							unadulteratedType
								= type.GetTypeOrNullableType();

						// The two types share an underlying type and differ only in nullability. A
						// plain operand after a nullable commonType is lifted, while a nullable
						// operand after a plain commonType makes commonType nullable and lifts all
						// earlier operands.
						if (Equals(unadulteratedType, unadulteratedCommonType))
						{
							if (commonType.IsNullable() && !type.IsNullable())
							{
								operands[i]
									= Expression.Convert(operandsBefore[i], commonType);
							}
							else if (!commonType.IsNullable() && type.IsNullable())
							{
								commonType = type;
								for (int j = 0; j < i; j++)
								{
									operands[j]
										= Expression.Convert(operandsBefore[j], commonType);
								}
							}
						}
						else
						{
							// An int followed by a double promotes commonType to double, kept
							// nullable if it was, and every earlier operand is re-converted to it;
							// for operands int then double, the first becomes Convert(a, double).
							if (unadulteratedCommonType == typeof(int) && unadulteratedType == typeof(double))
							{
								unadulteratedCommonType = unadulteratedType;
								if (commonType.IsNullable())
								{
									commonType = typeof(Nullable<>).MakeGenericType(unadulteratedCommonType);
									if (!type.IsNullable())
									{
										operands[i]
											= Expression.Convert(operandsBefore[i], commonType);
									}
								}
								else
									commonType = unadulteratedCommonType;

								for (int j = 0; j < i; j++)
								{
									operands[j]
										= Expression.Convert(operandsBefore[j], commonType);
								}
							}
							else if (unadulteratedCommonType == typeof(DateTime) && unadulteratedType == typeof(TimeSpan))
							{
								// DateTime plus TimeSpan needs no common type, because DateTime
								// defines + with TimeSpan. commonType stays DateTime, and a
								// nullable TimeSpan is unwrapped, which throws on null when the
								// lambda runs.
								if (type.IsNullable())
								{
									operands[i]
										= Expression.Convert
										(
											operands[i],
											typeof(TimeSpan)
										);
								}
							}
							else
							{
								// Any other mismatch converts the operand straight to commonType;
								// a short after an int, for example, becomes Convert(value, int).
								operands[i]
									= Expression.Convert(operandsBefore[i], commonType);
							}
						}
					}
				}
			}

			System.Linq.Expressions.Expression
				result
					= operands[0];

			// A single operand is returned as is; operands and operandsBefore always have the same
			// length.
			for (int i = 1; i < operandsBefore.Count; i++)
			{
				result
					= method
					(
						result,
						operands[i]
					);
			}

			return result;
		}

		/// <summary>
		/// Second-level dispatch for collection operators, tried in this order. The four
		/// lambda-taking operators share IIteratedCollection and branch again there.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvert(ICollection collection, Context context)
		{
			var sum
				= collection as Sum;

			if (sum is not null)
				return DoConvertCollection(sum, context);

			var any
				= collection as Any;

			if (any is not null)
				return DoConvertCollection(any, context);

			var count
				= collection as Count;

			if (count is not null)
				return DoConvertCollection(count, context);

			var inCollection
				= collection as CollectionContains;

			if (inCollection is not null)
				return DoConvertCollection(inCollection, context);

			var firstOrDefault
				= collection as IFirstOrDefault;

			if (firstOrDefault is not null)
				return DoConvertCollection(firstOrDefault, context);

			var lastOrDefault
				= collection as ILastOrDefault;

			if (lastOrDefault is not null)
				return DoConvertCollection(lastOrDefault, context);

			var toDelimitedString
				= collection as ToDelimitedString;

			if (toDelimitedString is not null)
				return DoConvertCollection(toDelimitedString, context);

			var distinct
				= collection as IDistinct;

			if (distinct is not null)
				return DoConvertCollection(distinct, context);

			var collectionConcat
				= collection as ICollectionConcat;

			if (collectionConcat is not null)
				return DoConvertCollection(collectionConcat, context);

			var iteratedCollection
				= collection as IIteratedCollection;

			if (iteratedCollection is not null)
				return DoConvertCollection(iteratedCollection, context);

			throw new NotImplementedException();
		}

		/// <summary>
		/// Picks the non-generic Enumerable.Sum overload whose return type equals the element type.
		/// List&lt;int&gt; calls Sum(IEnumerable&lt;int&gt;), which returns int, and int?[] calls
		/// Sum(IEnumerable&lt;int?&gt;), which returns int?. The selector-taking Sum overloads are
		/// generic definitions and are filtered out. An element type without such an overload, such
		/// as string, makes First throw InvalidOperationException.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertCollection(Sum sum, Context context)
		{
			System.Linq.Expressions.Expression
				source
					= Convert(sum.Source, context);

			// Type.GetCollectionItemType() will not work here, since a Collection or List is not necessarily IEnumerable<T>
			Type
				collectionItemType
					= source.Type.IsArray ? source.Type.GetElementType() : source.Type.GetGenericArguments()[0];

			return Expression.Call
			(
				typeof(Enumerable)
					.GetMethods()
					.First
					(
						m => m.Name == "Sum" && m.ReturnType == collectionItemType && !m.IsGenericMethodDefinition
					),
				source
			);
		}

		/// <summary>
		/// Closes the single-parameter Enumerable.Any&lt;TSource&gt; on the element type. The
		/// overload is taken from the lambda and reduced to its generic definition so it can be
		/// closed again. Any returns false for an empty source.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertCollection(Any any, Context context)
		{
			System.Linq.Expressions.Expression
				source
					= Convert(any.Source, context);

			Type
				collectionItemType
					= source.Type.GetCollectionItemType();

			return Expression.Call
			(
				Info.OfMethod
				(
					() => Enumerable.Any(default(IEnumerable<object>))
				)
					.GetGenericMethodDefinition()
					.MakeGenericMethod(collectionItemType),
				source
			);
		}

		/// <summary>
		/// Same construction as Any, producing Enumerable.Count&lt;TSource&gt;(source), which is an
		/// int.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertCollection(Count count, Context context)
		{
			System.Linq.Expressions.Expression
				source
					= Convert(count.Source, context);

			Type
				collectionItemType
					= source.Type.GetCollectionItemType();

			return Expression.Call
			(
				Info.OfMethod
				(
					() => Enumerable.Count(default(IEnumerable<object>))
				)
					.GetGenericMethodDefinition()
					.MakeGenericMethod(collectionItemType),
				source
			);
		}

		/// <summary>
		/// Calls the two-parameter Enumerable.Contains&lt;TSource&gt;(source, item); the
		/// three-parameter overload takes a comparer. The item is converted but not cast, so its
		/// type must already fit the element type, or Expression.Call throws ArgumentException.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertCollection(CollectionContains contains, Context context)
		{
			System.Linq.Expressions.Expression
				source
					= Convert(contains.Source, context);

			Type
				collectionItemType
					= source.Type.IsArray ? source.Type.GetElementType() : source.Type.GetGenericArguments()[0];

			System.Linq.Expressions.Expression
				item
					= Convert
					(
						contains.Item,
						context
					);

			return Expression.Call
			(
				typeof(Enumerable)
					.GetMethods()
					.First
					(
						m => m.Name == "Contains" && m.GetParameters().Length == 2
					)
					.MakeGenericMethod(collectionItemType),
				source,
				item
			);
		}

		/// <summary>
		/// Enumerable.FirstOrDefault with only the source, so an empty source yields the element
		/// type's default, which is null for reference and nullable types.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertCollection(IFirstOrDefault firstOrDefault, Context context)
		{
			System.Linq.Expressions.Expression
				source
					= Convert(firstOrDefault.Source, context);

			Type
				collectionItemType
					= source.Type.IsArray ? source.Type.GetElementType() : source.Type.GetGenericArguments()[0];

			return Expression.Call
			(
				typeof(Enumerable)
					.GetMethods()
					.First
					(
						m => m.Name == "FirstOrDefault" && m.GetParameters().Length == 1
					)
					.MakeGenericMethod(collectionItemType),
				source
			);
		}

		/// <summary>
		/// Same as FirstOrDefault but for the last element. Last over the method list still finds
		/// the single-source overload, the only LastOrDefault with one parameter.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertCollection(ILastOrDefault lastOrDefault, Context context)
		{
			System.Linq.Expressions.Expression
				source
					= Convert(lastOrDefault.Source, context);

			Type
				collectionItemType
					= source.Type.IsArray ? source.Type.GetElementType() : source.Type.GetGenericArguments()[0];

			return Expression.Call
			(
				typeof(Enumerable)
					.GetMethods()
					.Last
					(
						m => m.Name == "LastOrDefault" && m.GetParameters().Length == 1
					)
					.MakeGenericMethod(collectionItemType),
				source
			);
		}

		/// <summary>
		/// Calls the ToDelimitedString extension method found through a string[] receiver, passing
		/// the source and the delimiter as a constant fixed at conversion time. The source has to
		/// fit that method's first parameter type.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertCollection(ToDelimitedString toDelimitedString, Context context)
		{
			System.Linq.Expressions.Expression
				source
					= Convert(toDelimitedString.Source, context);

			return Expression.Call
			(
				Info.Of<string[]>().Method
				(
					_ => _.ToDelimitedString("")
				),
				source,
				Expression.Constant(toDelimitedString.Delimiter)
			);
		}

		/// <summary>
		/// Enumerable.Distinct&lt;TSource&gt; with the element type's default equality comparer,
		/// closed the same way as Any.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertCollection(IDistinct distinct, Context context)
		{
			System.Linq.Expressions.Expression
				source
					= Convert(distinct.Source, context);

			Type
				collectionItemType
					= source.Type.IsArray ? source.Type.GetElementType() : source.Type.GetGenericArguments()[0];

			MethodInfo
				method
					= Info.OfMethod
					(
						() => Enumerable.Distinct(default(IEnumerable<object>))
					);

			return Expression.Call
			(
				method
					.GetGenericMethodDefinition()
					.MakeGenericMethod(collectionItemType),
				source
			);
		}

		/// <summary>
		/// Appends the converted Collection after Source with Enumerable.Concat&lt;TSource&gt;. The
		/// element type comes from Source alone, so Collection must be an enumerable of that same
		/// element type.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertCollection(ICollectionConcat collectionConcat, Context context)
		{
			System.Linq.Expressions.Expression
				source
					= Convert(collectionConcat.Source, context),
				other
					= Convert
					(
						collectionConcat.Collection,
						context
					);

			// Type.GetCollectionItemType() will not work here, since a Collection or List is not necessarily IEnumerable<T>
			Type
				collectionItemType
					= source.Type.IsArray ? source.Type.GetElementType() : source.Type.GetGenericArguments()[0];

			MethodInfo
				concatMethodInfo
					= Info.OfMethod
					(
						() => Enumerable.Concat(default(IEnumerable<object>), default(IEnumerable<object>))
					)
					.GetGenericMethodDefinition();

			return Expression.Call
			(
				concatMethodInfo
					.MakeGenericMethod(collectionItemType),
				source,
				other
			);
		}

		/// <summary>
		/// Dispatch among the operators that take a lambda over the elements; each builds a
		/// parameter for its iteration variable.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertCollection(IIteratedCollection iteratedCollection, Context context)
		{
			var select
				= iteratedCollection as ISelect;

			if (select is not null)
				return DoConvertIteratedCollection(select, context);

			var selectMany
				= iteratedCollection as ISelectMany;

			if (selectMany is not null)
				return DoConvertIteratedCollection(selectMany, context);

			var where
				= iteratedCollection as IWhere;

			if (where is not null)
				return DoConvertIteratedCollection(where, context);

			var orderBy
				= iteratedCollection as IOrderBy;

			if (orderBy is not null)
				return DoConvertIteratedCollection(orderBy, context);

			throw new NotImplementedException();
		}

		/// <summary>
		/// Builds source.Select(v =&gt; selector). A parameter typed as the element type and named
		/// VariableName represents the iteration variable. Every LambdaVariable in the selector
		/// with that name gets a replacement entry matched by reference, so Convert turns each one
		/// into that parameter. The selector is then converted, the entries are passed to
		/// RemoveRange, and Select is closed on the element type and the selector's result type.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertIteratedCollection(ISelect select, Context context)
		{
			System.Linq.Expressions.Expression
				source
					= Convert(select.Source, context);

			// Type.GetCollectionItemType() will not work here, since a Collection or List is not necessarily IEnumerable<T>
			Type
				collectionItemType
					= source.Type.IsArray ? source.Type.GetElementType() : source.Type.GetGenericArguments()[0];

			ParameterExpression
				parameterLE
					= Expression.Parameter(collectionItemType, select.VariableName);

			var usedLambdaVariables
				= new ExpressionRecursiveSelector()
					.EnumerateRecursively<LambdaVariable>(select.Selector)
					.Where
					(
						lv => lv.Name == select.VariableName
					)
					.ToList();

			var newReplacements
				= usedLambdaVariables
					.Select
					(
						lv => new Tuple<Predicate<IExpression>, System.Linq.Expressions.Expression>
						(
							e => e == lv,
							parameterLE
						)
					);

			// Added before the selector is converted, so the variable resolves to parameterLE
			// anywhere inside it. The entries go after any existing ones, and the first matching
			// entry wins.
			context
				.Replacements
				.AddRange(newReplacements);

			System.Linq.Expressions.Expression
				selectorLE
					= Convert
					(
						select.Selector,
						context
					);

			context.Replacements.RemoveRange
			(
				newReplacements
			);

			// Enumerable has two Select overloads. The one whose selector is Func<TSource,
			// TResult> is picked, not the one that also takes an index through Func<TSource, int,
			// TResult>.
			MethodInfo
				selectMethodInfo
					= typeof(Enumerable).GetMethods()
						.Where
						(
							m => m.Name == "Select"
						)
						.First
						(
							m => m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>)
						);

			// Example: a List<string> source with a selector of type int closes Select<string,
			// int>, which returns IEnumerable<int>.
			MethodInfo
				selectMethodInfo1
					= selectMethodInfo
						.MakeGenericMethod
						(
							collectionItemType,
							selectorLE.Type
						);

			var result = Expression.Call
			(
				selectMethodInfo1,
				source,
				Expression.Lambda
				(
					selectorLE,
					parameterLE
				)
			);

			return result;
		}

		/// <summary>
		/// Same scheme as Select, building source.SelectMany(v =&gt; selector).
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertIteratedCollection(ISelectMany selectMany, Context context)
		{
			System.Linq.Expressions.Expression
				source
					= Convert(selectMany.Source, context);

			// Type.GetCollectionItemType() will not work here, since a Collection or List is not necessarily IEnumerable<T>
			Type
				collectionItemType
					= source.Type.IsArray ? source.Type.GetElementType() : source.Type.GetGenericArguments()[0];

			ParameterExpression
				parameterLE
					= Expression.Parameter(collectionItemType, selectMany.VariableName);

			var usedLambdaVariables
				= new ExpressionRecursiveSelector()
					.EnumerateRecursively<LambdaVariable>(selectMany.Selector)
					.Where
					(
						lv => lv.Name == selectMany.VariableName
					)
					.ToList();

			var newReplacements
				= usedLambdaVariables
					.Select
					(
						lv => new Tuple<Predicate<IExpression>, System.Linq.Expressions.Expression>
						(
							e => e == lv,
							parameterLE
						)
					);

			context
				.Replacements
				.AddRange(newReplacements);

			System.Linq.Expressions.Expression
				selectorLE
					= Convert
					(
						selectMany.Selector,
						context
					);

			context.Replacements.RemoveRange
			(
				newReplacements
			);

			// Picks the first two-parameter SelectMany that reflection lists. The result's element
			// type is the first generic argument of the selector's type, so the selector must be
			// typed as a generic collection; a List<string> selector yields IEnumerable<string>.
			MethodInfo
				selectManyMethodInfo
					= typeof(Enumerable).GetMethods()
						.Where
						(
							m => m.Name == "SelectMany"
						)
						.First
						(
							m => m.GetParameters().Length == 2
						);

			MethodInfo
				selectManyMethodInfo1
					= selectManyMethodInfo
						.MakeGenericMethod
						(
							collectionItemType,
							selectorLE.Type.GetGenericArguments()[0]
						);

			var result = Expression.Call
			(
				selectManyMethodInfo1,
				source,
				Expression.Lambda
				(
					selectorLE,
					parameterLE
				)
			);

			return result;
		}

		/// <summary>
		/// Same scheme as Select, building source.Where(v =&gt; predicate). The converted predicate
		/// must be typed bool for the resulting lambda to fit Where.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertIteratedCollection(IWhere where, Context context)
		{
			System.Linq.Expressions.Expression
				source
					= Convert(where.Source, context);

			// Type.GetCollectionItemType() will not work here, since a Collection or List is not necessarily IEnumerable<T>
			Type
				collectionItemType
					= source.Type.IsArray ? source.Type.GetElementType() : source.Type.GetGenericArguments()[0];

			ParameterExpression
				parameterLE
					= Expression.Parameter(collectionItemType, where.VariableName);

			var usedLambdaVariables
				= new ExpressionRecursiveSelector()
					.EnumerateRecursively<LambdaVariable>(where.Predicate)
					.Where
					(
						lv => lv.Name == where.VariableName
					)
					.ToList();

			var newReplacements
				= usedLambdaVariables
					.Select
					(
						lv => new Tuple<Predicate<IExpression>, System.Linq.Expressions.Expression>
						(
							e => e == lv,
							parameterLE
						)
					);

			context
				.Replacements
				.AddRange(newReplacements);

			System.Linq.Expressions.Expression
				predicateLE
					= Convert
					(
						where.Predicate,
						context
					);

			context.Replacements.RemoveRange
			(
				newReplacements
			);

			MethodInfo
				whereMethodInfo
					= typeof(Enumerable).GetMethods()
						.Where
						(
							m => m.Name == "Where"
						)
						.First
						(
							m => m.GetParameters()[1].ParameterType.GetGenericTypeDefinition() == typeof(Func<,>)
						);

			// Where is closed with all generic arguments of the source type, so the source must be
			// a generic type whose only argument is its element type; List<int>, for example,
			// gives Where<int>.
			MethodInfo
				whereMethodInfo1
					= whereMethodInfo
						.MakeGenericMethod
						(
							source.Type.GetGenericArguments()
						);

			var result = Expression.Call
			(
				whereMethodInfo1,
				source,
				Expression.Lambda
				(
					predicateLE,
					parameterLE
				)
			);

			return result;
		}

		/// <summary>
		/// Same scheme again for ordering. The order-key lambda and the Direction value, embedded
		/// as a constant, go to the OrderBy extension in _IEnumerable_T_Extensions, whose generic
		/// definition is taken from the lambda and closed with the source type's generic arguments.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertIteratedCollection(IOrderBy orderBy, Context context)
		{
			System.Linq.Expressions.Expression
				source
					= Convert(orderBy.Source, context);

			// Type.GetCollectionItemType() will not work here, since a Collection or List is not necessarily IEnumerable<T>
			Type
				collectionItemType
					= source.Type.IsArray ? source.Type.GetElementType() : source.Type.GetGenericArguments()[0];

			ParameterExpression
				parameterLE
					= Expression.Parameter(collectionItemType, orderBy.VariableName);

			var usedLambdaVariables
				= new ExpressionRecursiveSelector()
					.EnumerateRecursively<LambdaVariable>(orderBy.OrderKey)
					.Where
					(
						lv => lv.Name == orderBy.VariableName
					)
					.ToList();

			var newReplacements
				= usedLambdaVariables
					.Select
					(
						lv => new Tuple<Predicate<IExpression>, System.Linq.Expressions.Expression>
						(
							e => e == lv,
							parameterLE
						)
					);

			context
				.Replacements
				.AddRange(newReplacements);

			System.Linq.Expressions.Expression
				orderKeyLE
					= Convert
					(
						orderBy.OrderKey,
						context
					);

			context.Replacements.RemoveRange
			(
				newReplacements
			);

			MethodInfo
				orderByMethodInfo
					= Info.OfMethod
					(
						() => _IEnumerable_T_Extensions.OrderBy<object, object>(default(IEnumerable<object>), default(Func<object, object>), default(Direction))
					)
					.GetGenericMethodDefinition();


			var result = Expression.Call
			(
				orderByMethodInfo.MakeGenericMethod
				(
					source.Type.GetGenericArguments()
				),
				source,
				Expression.Lambda
				(
					orderKeyLE,
					parameterLE
				),
				Expression.Constant(orderBy.Direction)
			);

			return result;
		}

		/// <summary>
		/// Dispatch among the string operations; anything else throws.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvert(IString str, Context context)
		{
			var stringReplace
				= str as StringReplace;

			if (stringReplace is not null)
				return DoConvertString(stringReplace, context);

			var toLower
				= str as StringToLower;

			if (toLower is not null)
				return DoConvertString(toLower, context);

			var toUpper
				= str as StringToUpper;

			if (toUpper is not null)
				return DoConvertString(toUpper, context);

			throw new NotImplementedException();
		}

		/// <summary>
		/// Calls String.Replace(string, string) on the converted String, with the converted Search
		/// and Replace as arguments; all three must be typed string.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertString(StringReplace stringReplace, Context context)
		{
			System.Linq.Expressions.Expression
				left
					= Convert(stringReplace.String, context);

			return Expression.Call
			(
				left,
				Info.Of<string>().Method
				(
					s => s.Replace(default(string), default(string))
				),
				Convert(stringReplace.Search, context),
				Convert(stringReplace.Replace, context)
			);
		}

		/// <summary>
		/// The parameterless ToLower, which follows the current culture when the compiled lambda
		/// runs. ToUpper below is built the same way.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvertString(StringToLower toLower, Context context)
		{
			System.Linq.Expressions.Expression
				left
					= Convert(toLower.String, context);

			return Expression.Call
			(
				left,
				Info.Of<string>().Method
				(
					s => s.ToLower()
				)
			);
		}

		private static System.Linq.Expressions.Expression DoConvertString(StringToUpper toUpper, Context context)
		{
			System.Linq.Expressions.Expression
				operand
					= Convert(toUpper.String, context);

			return Expression.Call
			(
				operand,
				Info.Of<string>().Method
				(
					s => s.ToUpper()
				)
			);
		}

		/// <summary>
		/// Builds condition ? then : else. Expression.Condition requires both branches to have the
		/// same type, so when they differ the else branch is converted to the then branch's type: a
		/// then of int? and an else of int give Convert(else, int?). The condition must be typed
		/// bool.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvert(IIif iif, Context context)
		{
			System.Linq.Expressions.Expression
				condition
					= Convert(iif.Condition, context),
				then
					= Convert(iif.Then, context),
				els
					= Convert(iif.Else, context);

			if (!Equals(then.Type, els.Type))
			{
				if (then.Type.IsAssignableFrom(els.Type))
				{
					els
						= Expression.Convert
						(
							els,
							then.Type
						);
				}
				else
				{
					els
						= Expression.Convert
						(
							els,
							then.Type
						);
				}
			}

			return Expression.Condition
			(
				condition,
				then,
				els
			);
		}

		/// <summary>
		/// Builds a switch expression. Each case's statement is converted and its constant is
		/// wrapped as a ConstantExpression. Statement types are then aligned to the first case's
		/// type, and finally everything is aligned to the default branch's type. With no cases,
		/// statementType stays null, IsAssignableFrom(null) is false, and the conversion throws
		/// NotImplementedException.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvert(ISwitch switc, Context context)
		{
			System.Linq.Expressions.Expression
				o
					= Convert
					(
						switc.Operand,
						context
					),
				def
					= Convert
					(
						switc.Default,
						context
					);

			List<k<System.Linq.Expressions.Expression, ConstantExpression>>
				cases
					= switc
						.Cases
						.Select
						(
							c => new k<System.Linq.Expressions.Expression, ConstantExpression>
							(
								Convert
								(
									c.Statement,
									context
								),
								Expression.Constant
								(
									c.Constant
								)
							)
						)
						.ToList();

			Type
				statementType
					= null,
				constantType
					= null;

			// A later case whose type is assignable from the first case's type is converted to the
			// first case's type, and a case of an unrelated type throws. constantType is taken
			// from the first case only.
			for (int i = 0; i < cases.Count; i++)
			{
				var kvp = cases[i];

				if (statementType == null)
				{
					statementType = kvp.Statement.Type;
				}
				else
				{
					if (!Equals(statementType, kvp.Statement.Type))
					{
						if (kvp.Statement.Type.IsAssignableFrom(statementType))
						{
							cases[i] = new k<System.Linq.Expressions.Expression, ConstantExpression>
							(
								Expression.Convert
								(
									kvp.Statement,
									statementType
								),
								kvp.Constant
							);
						}
						else
						{
							throw new NotImplementedException();
						}
					}
				}

				if (constantType == null)
					constantType = kvp.Constant.Type;
			}

			// A switch on a Type with string case constants compares the type's Name instead. A
			// case "String" matches when the operand is typeof(string), since Name holds the
			// unqualified name.
			if (o.Type == typeof(Type) && constantType == typeof(string))
				o = Expression.PropertyOrField
				(
					o,
					"Name"
				);

			// If the default branch's type can hold the case type, every case statement is
			// converted to it; int cases with an object default, for example, become
			// Convert(statement, object). The reverse direction throws.
			if (!Equals(statementType, def.Type))
			{
				if (def.Type.IsAssignableFrom(statementType))
				{
					cases
						= cases
							.Select
							(
								c => new k<System.Linq.Expressions.Expression, ConstantExpression>
								(
									Expression.Convert
									(
										c.Statement,
										def.Type
									),
									c.Constant
								)
							)
							.ToList();
				}
				else
				{
					throw new NotImplementedException();
				}
			}

			return Expression.Switch
			(
				o,
				def,
				cases.Select
				(
					c => Expression.SwitchCase
					(
						c.Statement,
						c.Constant
					)
				)
					.ToArray()
			);
		}

		/// <summary>
		/// Walks Path from the converted Object, one member per part. A part that parses as an
		/// integer on an enumerable value becomes an indexer call through the Item property, so "2"
		/// on a List&lt;T&gt; reads o[2]. Other parts are read with PropertyOrField, after a cast
		/// when the member is missing from the properties the type reports: to the declaring
		/// interface for interfaces, and down to a subclass for classes.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvert(IProperty property, Context context)
		{
			System.Linq.Expressions.Expression
				o
					= Convert
					(
						property.Object,
						context
					);

			foreach (string
					part
				in property
					.Path)
			{
				int?
					index
						= IntHelper.Parse(part);

				if (index.HasValue && typeof(IEnumerable).IsAssignableFrom(o.Type))
				{
					o
						= Expression.Property
						(
							o,
							"Item",
							Expression.Constant(index.Value)
						);
				}
				else
				{
					if (!o.Type.GetPropertiesCached().Any(p => p.Name == part))
					{
						// When an interface does not report the property through
						// GetPropertiesCached, GetPropertiesUpHierarchyCached is searched, and the
						// value is cast to the interface that declares the property found. A name
						// found nowhere throws ArgumentOutOfRangeException.
						if (o.Type.IsInterface)
						{
							var propertyInfo = o.Type.GetPropertiesUpHierarchyCached().FirstOrDefault(p => p.Name == part);

							if (propertyInfo != null)
								o
									= Expression.Convert
									(
										o,
										propertyInfo.DeclaringType
									);
							else
								throw new ArgumentOutOfRangeException
								(
									nameof(part),
									$"Could not find property '{part}' on type '{o.Type}'."
								);
						}
						else
						{
							//need to cast BaseType back to inherited class or property access will fail
							o
								= Expression.Convert
								(
									o,
									o
										.Type
										.GetNonAbstractSubClasses(AppDomain.CurrentDomain.GetAssemblies())
										.First
										(
											t => t.GetPropertiesCached().Any(p => p.Name == part)
										)
										.GetPropertiesCached()
										.First
										(
											p => p.Name == part
										)
										.GetMostBaseDefinition()
										.DeclaringType
								);
						}
					}

					// PropertyOrField also accepts fields, so a part may name a public field as
					// well as a property.
					o
						= Expression.PropertyOrField
						(
							o,
							part
						);
				}
			}

			return o;
		}

		/// <summary>
		/// Expression.Constant takes the type of the runtime value, so a null literal becomes a
		/// constant of type object and a boxed 5 becomes a constant of type int.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvert(ILiteral literal, Context context)
		{
			return Expression.Constant(literal.Value);
		}

		private static System.Linq.Expressions.Expression DoConvert(Today today, Context context)
		{
			return _todayLE;
		}

		private static System.Linq.Expressions.Expression DoConvert(Now now, Context context)
		{
			return _utcNowLE;
		}

		/// <summary>
		/// Counts whole units between Start and End with Date's Diff methods, called on End with
		/// Start as the argument. Both sides are converted to Date, which unwraps a nullable value
		/// and throws on null when the lambda runs. Day, DayOfWeek and DayOfYear all count days,
		/// and other parts throw.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvert(DateDiff dateDiff, Context context)
		{
			switch (dateDiff.Part)
			{
				case DatePartType.Year:
					return Expression.Call
					(
						Expression.Convert
						(
							Convert
							(
								dateDiff.End,
								context
							),
							typeof(Date)
						),
						Info.Of<Date>().Method
						(
							_d => _d.DiffYears(default(Date))
						),
						Expression.Convert
						(
							Convert
							(
								dateDiff.Start,
								context
							),
							typeof(Date)
						)
					);
				case DatePartType.Month:
					return Expression.Call
					(
						Expression.Convert
						(
							Convert
							(
								dateDiff.End,
								context
							),
							typeof(Date)
						),
						Info.Of<Date>().Method
						(
							_d => _d.DiffMonths(default(Date))
						),
						Expression.Convert
						(
							Convert
							(
								dateDiff.Start,
								context
							),
							typeof(Date)
						)
					);
				case DatePartType.Day:
				case DatePartType.DayOfWeek:
				case DatePartType.DayOfYear:
					return Expression.Call
					(
						Expression.Convert
						(
							Convert
							(
								dateDiff.End,
								context
							),
							typeof(Date)
						),
						Info.Of<Date>().Method
						(
							_d => _d.DiffDays(default(Date))
						),
						Expression.Convert
						(
							Convert
							(
								dateDiff.Start,
								context
							),
							typeof(Date)
						)
					);
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Adds Number units to Date: years and months go through Date.AddYears and AddMonths, and
		/// days are added as new DaySpan(Number). Number is converted to int, which truncates
		/// toward zero, so 2.7 days adds 2.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvert(DateAdd dateAdd, Context context)
		{
			switch (dateAdd.Part)
			{
				case DatePartType.Year:
					return Expression.Call
					(
						Expression.Convert
						(
							Convert
							(
								dateAdd.Date,
								context
							),
							typeof(Date)
						),
						Info.Of<Date>().Method
						(
							_d => _d.AddYears(default(int))
						),
						Expression.Convert
						(
							Convert
							(
								dateAdd.Number,
								context
							),
							typeof(int)
						)
					);
				case DatePartType.Month:
					return Expression.Call
					(
						Expression.Convert
						(
							Convert
							(
								dateAdd.Date,
								context
							),
							typeof(Date)
						),
						Info.Of<Date>().Method
						(
							_d => _d.AddMonths(default(int))
						),
						Expression.Convert
						(
							Convert
							(
								dateAdd.Number,
								context
							),
							typeof(int)
						)
					);
				case DatePartType.Day:
				case DatePartType.DayOfWeek:
				case DatePartType.DayOfYear:
					return Expression.Add
					(
						Expression.Convert
						(
							Convert
							(
								dateAdd.Date,
								context
							),
							typeof(Date)
						),
						Expression.New
						(
							typeof(DaySpan)
								.GetConstructor
								(
									new Type[]
									{
										typeof(int)
									}
								),
							Expression.Convert
							(
								Convert
								(
									dateAdd.Number,
									context
								),
								typeof(int)
							)
						)
					);
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Same shape as DateDiff over DateTime, using the Diff methods from _DateTime_Extensions
		/// and adding the parts Hour, Minute, Second and Millisecond. End and Start are both
		/// converted to DateTime, with End passed first.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvert(DateTimeDiff dateTimeDiff, Context context)
		{
			switch (dateTimeDiff.Part)
			{
				case DateTimePartType.Year:
					return Expression.Call
					(
						Expression.Convert
						(
							Convert
							(
								dateTimeDiff.End,
								context
							),
							typeof(DateTime)
						),
						Info.Of<DateTime>().Method
						(
							_d => _DateTime_Extensions.DiffYears(default(DateTime), default(DateTime))
						),
						Expression.Convert
						(
							Convert
							(
								dateTimeDiff.Start,
								context
							),
							typeof(DateTime)
						)
					);
				case DateTimePartType.Month:
					return Expression.Call
					(
						Expression.Convert
						(
							Convert
							(
								dateTimeDiff.End,
								context
							),
							typeof(DateTime)
						),
						Info.Of<DateTime>().Method
						(
							_d => _DateTime_Extensions.DiffMonths(default(DateTime), default(DateTime))
						),
						Expression.Convert
						(
							Convert
							(
								dateTimeDiff.Start,
								context
							),
							typeof(DateTime)
						)
					);
				case DateTimePartType.Day:
				case DateTimePartType.DayOfWeek:
				case DateTimePartType.DayOfYear:
					return Expression.Call
					(
						Expression.Convert
						(
							Convert
							(
								dateTimeDiff.End,
								context
							),
							typeof(DateTime)
						),
						Info.Of<DateTime>().Method
						(
							_d => _DateTime_Extensions.DiffDays(default(DateTime), default(DateTime))
						),
						Expression.Convert
						(
							Convert
							(
								dateTimeDiff.Start,
								context
							),
							typeof(DateTime)
						)
					);
				case DateTimePartType.Hour:
					return Expression.Call
					(
						Expression.Convert
						(
							Convert
							(
								dateTimeDiff.End,
								context
							),
							typeof(DateTime)
						),
						Info.Of<DateTime>().Method
						(
							_d => _DateTime_Extensions.DiffHours(default(DateTime), default(DateTime))
						),
						Expression.Convert
						(
							Convert
							(
								dateTimeDiff.Start,
								context
							),
							typeof(DateTime)
						)
					);
				case DateTimePartType.Minute:
					return Expression.Call
					(
						Expression.Convert
						(
							Convert
							(
								dateTimeDiff.End,
								context
							),
							typeof(DateTime)
						),
						Info.Of<DateTime>().Method
						(
							_d => _DateTime_Extensions.DiffMinutes(default(DateTime), default(DateTime))
						),
						Expression.Convert
						(
							Convert
							(
								dateTimeDiff.Start,
								context
							),
							typeof(DateTime)
						)
					);
				case DateTimePartType.Second:
					return Expression.Call
					(
						Expression.Convert
						(
							Convert
							(
								dateTimeDiff.End,
								context
							),
							typeof(DateTime)
						),
						Info.Of<DateTime>().Method
						(
							_d => _DateTime_Extensions.DiffSeconds(default(DateTime), default(DateTime))
						),
						Expression.Convert
						(
							Convert
							(
								dateTimeDiff.Start,
								context
							),
							typeof(DateTime)
						)
					);
				case DateTimePartType.Millisecond:
					return Expression.Call
					(
						Expression.Convert
						(
							Convert
							(
								dateTimeDiff.End,
								context
							),
							typeof(DateTime)
						),
						Info.Of<DateTime>().Method
						(
							_d => _DateTime_Extensions.DiffMilliseconds(default(DateTime), default(DateTime))
						),
						Expression.Convert
						(
							Convert
							(
								dateTimeDiff.Start,
								context
							),
							typeof(DateTime)
						)
					);
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Adds Number units to a DateTime. Years and months go through AddYears and AddMonths with
		/// Number converted to int, truncating toward zero. The parts from day to millisecond use
		/// the double-taking Add methods, so fractions survive: Number 1.5 with Hour adds 90
		/// minutes.
		/// </summary>
		private static System.Linq.Expressions.Expression DoConvert(DateTimeAdd dateTimeAdd, Context context)
		{
			switch (dateTimeAdd.Part)
			{
				case DateTimePartType.Year:
					return Expression.Call
					(
						Expression.Convert
						(
							Convert
							(
								dateTimeAdd.DateTime,
								context
							),
							typeof(DateTime)
						),
						Info.Of<DateTime>().Method
						(
							_d => _d.AddYears(default(int))
						),
						Expression.Convert
						(
							Convert
							(
								dateTimeAdd.Number,
								context
							),
							typeof(int)
						)
					);
				case DateTimePartType.Month:
					return Expression.Call
					(
						Expression.Convert
						(
							Convert
							(
								dateTimeAdd.DateTime,
								context
							),
							typeof(DateTime)
						),
						Info.Of<DateTime>().Method
						(
							_d => _d.AddMonths(default(int))
						),
						Expression.Convert
						(
							Convert
							(
								dateTimeAdd.Number,
								context
							),
							typeof(int)
						)
					);
				case DateTimePartType.Day:
				case DateTimePartType.DayOfWeek:
				case DateTimePartType.DayOfYear:
					return Expression.Call
					(
						Expression.Convert
						(
							Convert
							(
								dateTimeAdd.DateTime,
								context
							),
							typeof(DateTime)
						),
						Info.Of<DateTime>().Method
						(
							_d => _d.AddDays(default(double))
						),
						Expression.Convert
						(
							Convert
							(
								dateTimeAdd.Number,
								context
							),
							typeof(double)
						)
					);
				case DateTimePartType.Hour:
					return Expression.Call
					(
						Expression.Convert
						(
							Convert
							(
								dateTimeAdd.DateTime,
								context
							),
							typeof(DateTime)
						),
						Info.Of<DateTime>().Method
						(
							_d => _d.AddHours(default(double))
						),
						Expression.Convert
						(
							Convert
							(
								dateTimeAdd.Number,
								context
							),
							typeof(double)
						)
					);
				case DateTimePartType.Minute:
					return Expression.Call
					(
						Expression.Convert
						(
							Convert
							(
								dateTimeAdd.DateTime,
								context
							),
							typeof(DateTime)
						),
						Info.Of<DateTime>().Method
						(
							_d => _d.AddMinutes(default(double))
						),
						Expression.Convert
						(
							Convert
							(
								dateTimeAdd.Number,
								context
							),
							typeof(double)
						)
					);
				case DateTimePartType.Second:
					return Expression.Call
					(
						Expression.Convert
						(
							Convert
							(
								dateTimeAdd.DateTime,
								context
							),
							typeof(DateTime)
						),
						Info.Of<DateTime>().Method
						(
							_d => _d.AddSeconds(default(double))
						),
						Expression.Convert
						(
							Convert
							(
								dateTimeAdd.Number,
								context
							),
							typeof(double)
						)
					);
				case DateTimePartType.Millisecond:
					return Expression.Call
					(
						Expression.Convert
						(
							Convert
							(
								dateTimeAdd.DateTime,
								context
							),
							typeof(DateTime)
						),
						Info.Of<DateTime>().Method
						(
							_d => _d.AddMilliseconds(default(double))
						),
						Expression.Convert
						(
							Convert
							(
								dateTimeAdd.Number,
								context
							),
							typeof(double)
						)
					);
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Lets the caller build the tree around a marker node for the input. The marker is a
		/// Convert&lt;TInput&gt; over a literal holding a fresh Guid string, and that value tells
		/// it apart from any other Convert&lt;TInput&gt; node. The predicate recognizes it by its
		/// class, its operand's class and an equal string, and the overload below then replaces it
		/// with the lambda parameter.
		/// </summary>
		public static Expression<Func<TInput, TOutput>> ConvertToLambda<TInput, TOutput>(Func<IExpression<TInput>, IExpression<object>> getExpression)
		{
			string
				nonceValue
					= Guid.NewGuid().ToString("N");

			Convert<TInput>
				inputIExpression
					= new Convert<TInput>
					(
						new Literal<object>(nonceValue),
						true
					);

			IExpression<object>
				iexpression
					= getExpression(inputIExpression);

			return ConvertToLambda<TInput, TOutput>
			(
				iexpression,
				e => e is Convert<TInput> inputConvert && inputConvert.Operand is Literal<object> nonceLiteral && object.Equals(nonceLiteral.Value, nonceValue)
			);
		}

		/// <summary>
		/// Reference-equality version: only the given inputExpression instance is replaced by the
		/// parameter.
		/// </summary>
		public static Expression<Func<TInput, TOutput>> ConvertToLambda<TInput, TOutput>(IExpression<object> expression, IExpression<object> inputExpression)
		{
			return ConvertToLambda<TInput, TOutput>
			(
				expression,
				e => e == inputExpression
			);
		}

		/// <summary>
		/// Wraps ConvertFrom in a typed lambda. ConvertFrom adds a Convert to TOutput when the
		/// body's type differs, so Expression.Lambda&lt;Func&lt;TInput, TOutput&gt;&gt; receives a
		/// body of exactly the return type.
		/// </summary>
		public static Expression<Func<TInput, TOutput>> ConvertToLambda<TInput, TOutput>(IExpression<object> expression, Predicate<IExpression> isInputExpression)
		{
			// Setup input parameter
			ParameterExpression
				input
					= Expression.Parameter
					(
						typeof(TInput),
						"input"
					);

			// create our lambda function
			return Expression.Lambda<Func<TInput, TOutput>>
			(
				// recursively convert properties, applying transformations and type safety as we go
				LinqHelper.ConvertFrom
				(
					expression,
					isInputExpression,
					input,
					typeof(TOutput)
				),
				input
			);
		}

		/// <summary>
		/// Untyped version: Expression.Lambda infers the delegate type from the parameter and the
		/// body, which ConvertFrom has brought to outputType, so the result is a Func&lt;inputType,
		/// outputType&gt; lambda.
		/// </summary>
		public static LambdaExpression ConvertToLambda(IExpression expression, Predicate<IExpression> isInputExpression, Type inputType, Type outputType)
		{
			// Setup input parameter
			ParameterExpression
				input
					= Expression.Parameter
					(
						inputType,
						"input"
					);

			return Expression.Lambda
			(
				LinqHelper.ConvertFrom
				(
					expression,
					isInputExpression,
					input,
					outputType
				),
				input
			);
		}

		/// <summary>
		/// Replaces every occurrence of source, matched by reference, with target anywhere in
		/// expression. Inside lambdas, source is also swapped in parameter lists when target is a
		/// ParameterExpression and dropped from them otherwise, so replacing x with the constant 5
		/// in x =&gt; x + 1 yields () =&gt; 5 + 1.
		/// </summary>
		public static System.Linq.Expressions.Expression Replace
		(
			System.Linq.Expressions.Expression expression,
			System.Linq.Expressions.Expression source,
			System.Linq.Expressions.Expression target
		)
		{
			System.Linq.Expressions.Expression
				result
					= (new ParameterReplacerVisitor(source, target))
						.VisitAndConvert
						(
							expression
						);

			return
					result;
		}
		
		/// <summary>
		/// Removes the source parameter from a lambda and substitutes target for its uses. The
		/// rebuilt lambda's delegate type is inferred again, so TOutput must equal it or the cast
		/// throws InvalidCastException. Replacing the first parameter of an
		/// Expression&lt;Func&lt;int, string, bool&gt;&gt;, for example, needs TOutput to be
		/// Func&lt;string, bool&gt;.
		/// </summary>
		public static System.Linq.Expressions.Expression<TOutput> Replace<TInput, TOutput>
		(
			System.Linq.Expressions.Expression<TInput> expression,
			ParameterExpression source,
			System.Linq.Expressions.Expression target
		)
		{
			return (new ParameterReplacerVisitor<TOutput>(source, target))
				.VisitAndConvert<TInput>
				(
					expression
				);
		}

		private class ParameterReplacerVisitor
			: ExpressionVisitor
		{
			private
				System.Linq.Expressions.Expression
				_source;
			private
				System.Linq.Expressions.Expression
				_target;

			public ParameterReplacerVisitor
			(
				System.Linq.Expressions.Expression source,
				System.Linq.Expressions.Expression target
			)
			{
				_source = source;
				_target = target;
			}

			internal
				System.Linq.Expressions.Expression
				VisitAndConvert
				(
					System.Linq.Expressions.Expression root
				)
			{
				return Visit(root);
			}

			/// <summary>
			/// Rebuilds the lambda with Expression.Lambda, which infers a new delegate type from
			/// the rewritten parameter list and body instead of keeping T.
			/// </summary>
			protected override System.Linq.Expressions.Expression VisitLambda<T>(Expression<T> node)
			{
				var list
					= new List<ParameterExpression>();

				for(int i = 0; i < node.Parameters.Count; i++)
				{
					ParameterExpression
						p
							= node.Parameters[i];

					if(p == _source)
					{
						if(_target is ParameterExpression target)
							list.Add(target);
					}
					else
					{
						list.Add(p);
					}
				}

				return Expression.Lambda
				(
					Visit(node.Body),
					list
				);
			}

			/// <summary>
			/// The source check comes before base.Visit, so a matching node is replaced whole and
			/// its children are not visited.
			/// </summary>
			public override System.Linq.Expressions.Expression Visit(System.Linq.Expressions.Expression node)
			{
				return node == _source ? _target : base.Visit(node);
			}
		}

		private class ParameterReplacerVisitor<TOutput>
			: ExpressionVisitor
		{
			private
				ParameterExpression
				_source;
			private
				System.Linq.Expressions.Expression
				_target;

			public ParameterReplacerVisitor
			(
				ParameterExpression source,
				System.Linq.Expressions.Expression target
			)
			{
				_source = source;
				_target = target;
			}

			internal
				Expression<TOutput>
				VisitAndConvert<T>
				(
					Expression<T> root
				)
			{
				// VisitLambda is called on the root directly, so the root lambda itself is never
				// compared with the source parameter; only its parameter list is filtered and its
				// body visited.
				return (Expression<TOutput>)VisitLambda<T>(root);
			}

			protected override System.Linq.Expressions.Expression VisitLambda<T>(Expression<T> node)
			{
				// Source is dropped whatever target is, unlike the non-generic visitor, which
				// keeps a parameter target in its place.
				IEnumerable<ParameterExpression>
					parameters
						= node
							.Parameters
							.Where
							(
								p => p != _source
							);

				return System.Linq.Expressions.Expression.Lambda
				(
					Visit(node.Body),
					parameters
				);
			}

			public override System.Linq.Expressions.Expression Visit(System.Linq.Expressions.Expression node)
			{
				return node == _source ? _target : base.Visit(node);
			}
		}

		public static
			System.Linq.Expressions.Expression
			Substitute(System.Linq.Expressions.Expression expression)
		{
			throw new NotImplementedException();
		}
	}
}
