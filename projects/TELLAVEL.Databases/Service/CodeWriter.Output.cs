/*
 * Sends an expression to the most specific one-parameter Output overload of CodeWriter, found by
 * reflection. The chosen delegate is cached by result type and expression type. A ResultTypeCache
 * per result type holds the candidate overloads and the MethodInfo chosen for each expression
 * type, and is read and filled under locks. FindOutputMethod makes the choice, closing a generic
 * overload over the expression type's base chain.
 */
namespace TELLAVEL.Databases.Service
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using Expression = MisaZo.Types.Expression;

	public partial class CodeWriter
	{
		/// <summary>
		/// Writes any expression: the one-parameter Output method whose parameter type is the closest to the expression's type
		/// (a generic one is made for the type's generic arguments), found once per result and expression type.
		/// </summary>
		protected void Output<TResult>(Expression.IExpression<TResult> expression)
		{
			var type = expression.GetType();
			// The outer dictionary holds an inner dictionary typed for each result type, so it is
			// cast back here.
			var delegatesByExpressionType = (Dictionary<System.Type, Action<Expression.IExpression<TResult>>>)_delegatesByResultTypeAndExpressionType
				.GetByKeyOrAdd(typeof(TResult), () => new Dictionary<System.Type, Action<Expression.IExpression<TResult>>>());
			var action = delegatesByExpressionType.GetByKeyOrAdd(type, () =>
			{
				ResultTypeCache cache;
				lock (_cacheByTresult)
				{
					// Overloads taking an IExpression<> itself are left out, since this dispatcher
					// would otherwise be a candidate for every expression and could call itself.
					cache = _cacheByTresult.GetByKeyOrAdd(typeof(TResult), () => new ResultTypeCache
					{
						AllGenericMethods = typeof(CodeWriter).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
							.Where(m => m.Name == nameof(Output) && m.GetParameters().Length == 1
								&& !(m.GetParameters()[0].ParameterType.IsGenericType && m.GetParameters()[0].ParameterType.GetGenericTypeDefinition() == typeof(Expression.IExpression<>)))
							.ToArray(),
					});
				}

				MethodInfo method;
				lock (cache)
					method = cache.MethodsByExpressionType.GetByKeyOrAdd(type, () => FindOutputMethod(cache.AllGenericMethods, type));
				// Binds the chosen method to this writer as an Action of its exact parameter type.
				// Output_Generic, made over the result type and that parameter type, returns the
				// Action over IExpression<TResult> that is cached.
				var delegat = Delegate.CreateDelegate(typeof(Action<>).MakeGenericType(method.GetParameters()[0].ParameterType), this, method);
				return (Action<Expression.IExpression<TResult>>)typeof(CodeWriter).GetMethod(nameof(Output_Generic), BindingFlags.Instance | BindingFlags.NonPublic)
					.MakeGenericMethod(typeof(TResult), method.GetParameters()[0].ParameterType)
					.Invoke(this, new object[] { delegat });
			});
			action(expression);
		}

		/// <summary>
		/// Keeps the candidate whose parameter accepts the type and is the narrowest so far: a
		/// candidate replaces the best only when the best's parameter type is assignable from its
		/// own. When neither is assignable from the other, the earlier one stays. A generic
		/// candidate is closed with the arguments of the first type in the BaseType chain with the
		/// same generic definition, e.g. a type deriving from G&lt;int&gt; turns
		/// Output&lt;T&gt;(G&lt;T&gt;) into Output&lt;int&gt;(G&lt;int&gt;). Without such a type
		/// the candidate is skipped.
		/// </summary>
		private static MethodInfo FindOutputMethod(IEnumerable<MethodInfo> methods, System.Type type)
		{
			MethodInfo best = null;
			foreach (var candidate in methods)
			{
				var method = candidate;
				if (method.IsGenericMethodDefinition)
				{
					var parameterDefinition = method.GetParameters()[0].ParameterType.GetGenericTypeDefinition();
					var match = type.SelectUpTree(t => t.BaseType).FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == parameterDefinition);
					if (match == null)
						continue;
					method = method.MakeGenericMethod(match.GetGenericArguments());
				}

				var parameterType = method.GetParameters()[0].ParameterType;
				if (parameterType.IsAssignableFrom(type) && (best == null || best.GetParameters()[0].ParameterType.IsAssignableFrom(parameterType)))
					best = method;
			}
			// With no accepting overload the exception comes out of the cache factory on the first
			// Output call for that type.
			return best ?? throw new NotImplementedException("No output for " + type.Name + ".");
		}
	}
}
