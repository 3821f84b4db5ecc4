/*
 * Extension methods that build expression trees fluently by wrapping the receiver and any
 * arguments in a new node. EnsureCast adapts an expression to the typed interface a node expects:
 * a Wrapper exposes anything as an object-typed expression, and CastImplicit narrows an
 * object-typed expression to T. The collection helpers make a LambdaVariable with the given name
 * and pass it once, at build time, to the caller's callback to build the body. They then hand that
 * same name and the built body to the new node. Coalesce extends an existing Coalesce receiver in
 * place rather than nesting a new one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using MisaZo.Types.Expression;
using MisaZo.Attributes;
using MisaZo.Helpers;

namespace MisaZo.Expressions
{
    public static class _IExpression_Extensions
    {
        /// <summary>
        /// The checks run from cheapest to most general: return the receiver unchanged if it
        /// already has the requested type, wrap it if object is wanted, cast if it is object-typed,
        /// and otherwise wrap and then cast.
        /// </summary>
        public static IExpression<TResult> EnsureCast<TResult>(this IExpression This)
        {
            if (This is IExpression<TResult> expTResult)
                return expTResult;

            // The cast to IExpression<TResult> holds only because TResult is object in this
            // branch.
            if (typeof(TResult) == typeof(object))
                return (IExpression<TResult>)new Wrapper(This);

            if (This is IExpression<object> expObject)
                return new CastImplicit<TResult>(expObject);

            // Two steps are needed because CastImplicit takes only an object-typed operand.
            return new CastImplicit<TResult>((IExpression<object>)new Wrapper(This));
        }

        /// <summary>
        /// Runtime counterpart of EnsureCast&lt;TResult&gt;, for callers that only hold a Type. Any
        /// expectedType other than IExpression&lt;object&gt; is assumed to be generic with the
        /// single type argument that CastImplicit&lt;&gt; needs; for example,
        /// IExpression&lt;string&gt; yields a CastImplicit&lt;string&gt;.
        /// </summary>
        public static IExpression EnsureCast(this IExpression This, Type expectedType)
        {
            if (expectedType.IsAssignableFrom(This.GetType()))
                return This;

            if (expectedType == typeof(IExpression<object>))
            {
                return new Wrapper(This);
            }
            else
            {
                var castType = typeof(CastImplicit<>).MakeGenericType(expectedType.GetGenericArguments());
                // The cast is created without arguments, so its operand is set afterwards through
                // the ICastImplicit interface.
                var cast = (ICastImplicit)NewObjectHelper.Create(castType);
                cast.Operand = This;
                return cast;
            }
        }

        /// <summary>
        /// Chaining a.Coalesce(b).Coalesce(c) yields one node with three operands. When the
        /// receiver is already a Coalesce, that node itself is changed and returned.
        /// </summary>
        public static Coalesce Coalesce(this IExpression This, IExpression expression)
        {
            if (This is Coalesce coalesceThis)
            {
                coalesceThis.Operands.Add(expression.EnsureCast<object>());
                return coalesceThis;
            }

            var ret = new Coalesce();
            ret.Add(This.EnsureCast<object>());
            ret.Add(expression.EnsureCast<object>());
            return ret;
        }

        public static Convert<T> Convert<T>(this IExpression This, bool nullOnFailure = true) => new Convert<T>(This.EnsureCast<object>(), nullOnFailure);

        public static Property<TObject, TResult> Property<TObject, TResult>(this IExpression<TObject> This, Expression<Func<TObject, TResult>> propertyPath) => new Property<TObject, TResult>(This, propertyPath);

        public static Property Property(this IExpression<object> This, params PropertyInfo[] propertyPath) => new Property(This, propertyPath);

        public static Equals EqualsNull(this IExpression This) => new Equals(This.EnsureCast<object>(), Literal<object>.Default, true);

        public static Not NotEqualsNull(this IExpression This) => new Not(This.EqualsNull());

        /// <summary>
        /// A null value is first replaced by the empty string, so the comparison is true for both
        /// null and "".
        /// </summary>
        public static Equals EqualsNullOrEmpty(this IExpression This) => new Equals(
            new Coalesce { This.EnsureCast<object>(), new Literal<object>("") },
            new Literal<object>(""),
            true);

        public static Not NotEqualsNullOrEmpty(this IExpression This) => new Not(This.EqualsNullOrEmpty());

        public static LastOrDefault<T> LastOrDefault<T>(this IExpression<IEnumerable<T>> This) => new LastOrDefault<T>(This);

        public static LastOrDefault LastOrDefault(this IExpression<IEnumerable> This) => new LastOrDefault(This);

        public static Select Select(this IExpression<IEnumerable> This, string lambdaVariableName, Func<IExpression<object>, IExpression<object>> getSelector)
        {
            var selector = getSelector(new LambdaVariable(lambdaVariableName));
            return new Select(This, lambdaVariableName, selector);
        }

        /// <summary>
        /// The GLV variant gives the selector a typed variable but returns the untyped Select.
        /// SelectG returns the typed Select&lt;TResult&gt;.
        /// </summary>
        public static Select SelectGLV<T>(this IExpression<IEnumerable<T>> This, string lambdaVariableName, Func<IExpression<T>, IExpression<object>> getSelector)
        {
            var selector = getSelector(new LambdaVariable(lambdaVariableName).EnsureCast<T>());
            return new Select(This, lambdaVariableName, selector);
        }

        public static IExpression<IEnumerable<TResult>> SelectG<TSource, TResult>(this IExpression<IEnumerable<TSource>> This, string lambdaVariableName, Func<IExpression<TSource>, IExpression<TResult>> getSelector)
        {
            var selector = getSelector(new LambdaVariable(lambdaVariableName).EnsureCast<TSource>());
            return new Select<TResult>(This, lambdaVariableName, selector);
        }

        public static SelectMany SelectManyGLV<T>(this IExpression<IEnumerable<T>> This, string lambdaVariableName, Func<IExpression<T>, IExpression<IEnumerable>> getSelector)
        {
            var selector = getSelector(new LambdaVariable(lambdaVariableName).EnsureCast<T>());
            return new SelectMany(This, lambdaVariableName, selector);
        }

        public static IExpression<IEnumerable<TResult>> SelectManyG<TSource, TResult>(this IExpression<IEnumerable<TSource>> This, string lambdaVariableName, Func<IExpression<TSource>, IExpression<IEnumerable<TResult>>> getSelector)
        {
            var selector = getSelector(new LambdaVariable(lambdaVariableName).EnsureCast<TSource>());
            return new SelectMany<TResult>(This, lambdaVariableName, selector);
        }

        public static Where Where(this IExpression<IEnumerable> This, string lambdaVariableName, Func<IExpression<object>, IExpression<bool>> getPredicate)
        {
            var predicate = getPredicate(new LambdaVariable(lambdaVariableName));
            return new Where(This, lambdaVariableName, predicate);
        }

        public static IExpression<IEnumerable<T>> WhereG<T>(this IExpression<IEnumerable<T>> This, string lambdaVariableName, Func<IExpression<T>, IExpression<bool>> getPredicate)
        {
            var predicate = getPredicate(new LambdaVariable(lambdaVariableName).EnsureCast<T>());
            return new Where<T>(This, lambdaVariableName, predicate);
        }

        /// <summary>
        /// Ordering is always ascending; no overload here takes a direction.
        /// </summary>
        public static IExpression<IEnumerable<T>> OrderByG<T>(this IExpression<IEnumerable<T>> This, string lambdaVariableName, Func<IExpression<T>, IExpression<IComparable>> getOrderKey)
        {
            var orderKey = getOrderKey(new LambdaVariable(lambdaVariableName).EnsureCast<T>());
            return new OrderBy<T>(This, lambdaVariableName, orderKey, Enums.Direction.Ascending);
        }

        public static Count Count(this IExpression<IEnumerable> This) => new Count(This);

        public static Sum Sum(this IExpression<IEnumerable> This) => new Sum(This);

        public static FirstOrDefault<T> FirstOrDefault<T>(this IExpression<IEnumerable<T>> This) => new FirstOrDefault<T>(This);

        public static FirstOrDefault FirstOrDefault(this IExpression<IEnumerable> This) => new FirstOrDefault(This);

        public static Distinct<T> Distinct<T>(this IExpression<IEnumerable<T>> This) => new Distinct<T>(This);

        public static CollectionConcat Concat(this IExpression<IEnumerable> This, IExpression<IEnumerable> collection) => new CollectionConcat(This, collection);

        public static CollectionConcat<T> ConcatG<T>(this IExpression<IEnumerable<T>> This, IExpression<IEnumerable<T>> collection) => new CollectionConcat<T>(This, collection);

        public static Floor Floor(this IExpression This, int numDecimals) => new Floor(This.EnsureCast<object>(), numDecimals);

        public static Encrypt Encrypt(this IExpression<string> This) => new Encrypt(This);

        public static UrlEncode UrlEncode(this IExpression<string> This) => new UrlEncode(This);

        public static StringToLower ToLower(this IExpression<string> This) => new StringToLower(This);

        public static StringReplace Replace(this IExpression<string> This, IExpression<string> search, IExpression<string> replace) => new StringReplace(This, search, replace);

        public static StringContains Contains(this IExpression<string> This, IExpression<string> search) => new StringContains(This, search);

        public static ToString ToString(this IExpression This, IExpression<string> format) => new ToString(This.EnsureCast<object>(), format);

        public static ToDelimitedString ToDelimitedString(this IExpression<IEnumerable> This, string delimiter) => new ToDelimitedString(This, delimiter);

        public static Any Any(this IExpression<IEnumerable> This) => new Any(This);

        /// <summary>
        /// The item is widened to object so that it fits the non-generic CollectionContains node.
        /// </summary>
        public static CollectionContains Contains<T>(this IExpression<IEnumerable<T>> This, IExpression<T> item) => new CollectionContains(This, item.EnsureCast<object>());

        /// <summary>
        /// Named GetTypeE because an extension method named GetType would always be hidden by the
        /// instance method object.GetType().
        /// </summary>
        public static GetType GetTypeE(this IExpression This) => new GetType(This.EnsureCast<object>());
    }
}
