/*
 * Turns lambda expressions into reflection objects, so members are named in code rather than by
 * strings. Info.Of<T>() returns an InfoGetter whose methods read the lambda body: a member access
 * gives its PropertyInfo or FieldInfo, a call gives its MethodInfo, a new expression gives its
 * constructor, and Path walks a chain of accesses into an ordered PropertyInfo array. The static
 * overloads do the same for lambdas with no parameter or with an object result. Method,
 * Constructor and the field readers cast the body directly, so a differently shaped lambda throws
 * instead of returning null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace MisaZo.Helpers
{
    /// <summary>
    /// Provides helpers for referencing code in a way compatible with refactoring.
    /// </summary>
    public static class Info
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static
            System.Linq.Expressions.Expression
            StripUnary(System.Linq.Expressions.Expression expression)
        {
            // Removes one unary layer, such as the Convert node added when a value-type member is
            // returned as object; deeper nesting stays in place.
            if (expression is UnaryExpression expressionAsUnary)
                return expressionAsUnary.Operand;
            else
                return expression;
        }

        public class InfoGetter<TType>
        {
            internal InfoGetter() { }

            /// <summary>
            /// Builds the path root-first by walking from the outermost access inward and inserting
            /// each step at index 0. For example, x =&gt; x.Items[2].Name yields Items, then an
            /// index entry named "2", then Name; the walk stops at the lambda parameter or at any
            /// other node.
            /// </summary>
            public PropertyInfo[] Path<TValue>(Expression<Func<TType, TValue>> property)
            {
                var list = new List<PropertyInfo>();
                var expression = property.Body;
                while (true)
                {
                    // Only if required.
                    if (expression is UnaryExpression unaryExpression)
                    {
                        expression = unaryExpression.Operand;
                    }

                    // Indexer calls become IndexPropertyInfo entries. The argument must be a
                    // literal int constant: a captured variable is not a ConstantExpression, so
                    // the cast throws.
                    if (expression is MethodCallExpression body && body.Method.Name == "get_Item")
                    {
                        list.Insert(0, new IndexPropertyInfo(body.Object?.Type!, (int)((ConstantExpression)body.Arguments[0]).Value!));
                        expression = body.Object!;
                        continue;
                    }
                    else if (expression is MemberExpression expression2)
                    {
                        // Nullable<T>.Value is skipped, so x.Count.Value records only Count; any
                        // other member must be a property, because a field fails the cast.
                        if (expression2.Member.Name != "Value" || expression2.Member.DeclaringType?.Name != "Nullable`1")
                        {
                            list.Insert(0, (PropertyInfo)expression2.Member);
                        }

                        expression = expression2.Expression;
                        continue;

                    }
                    break;
                }

                return list.ToArray();
            }

            /// <summary>
            /// A member access returns its property. A method call, such as an indexer's get_Item,
            /// is matched to the property on the declaring type whose getter or setter is that
            /// method; First throws if no property matches.
            /// </summary>
            public PropertyInfo Property<TValue>(Expression<Func<TType, TValue>> property)
            {
                var expr = property.Body;
                expr = StripUnary(expr);

                if (expr is MemberExpression mem3)
                {
                    return (PropertyInfo)mem3.Member;
                }
                else if (expr is MethodCallExpression calls)
                {
                    var method = (MethodInfo?)calls.Method;
                    return calls.Method.DeclaringType!.GetPropertiesCached().First(p => p.GetGetMethod(true) == method || p.GetSetMethod(true) == method);
                }
                else throw new ArgumentException($"Could not determine property from given expression", nameof(property));
            }

            public FieldInfo Field<TValue>(Expression<Func<TType, TValue>> field)
            {
                // A boxed value-type field arrives wrapped in a unary Convert, so its operand is
                // used; any other shape fails the cast or yields null.
                if (!(field.Body is MemberExpression expr))
                {
                    var unaryExpression = (UnaryExpression)field.Body;
                    expr = (unaryExpression.Operand as MemberExpression)!;
                }

                return (FieldInfo)expr.Member;
            }

            public MethodInfo Method(Expression<Action<TType>> method)
            {
                // The body must be a call, for example x => x.Save(), which gives Save's
                // MethodInfo.
                return ((MethodCallExpression)method.Body).Method;
            }

            public ConstructorInfo Constructor(Expression<Func<TType>> constructor)
            {
                // The body must be a plain new expression; an object initializer produces a
                // MemberInitExpression, which fails the cast.
                return ((NewExpression)constructor.Body).Constructor!;
            }
        }

        public static InfoGetter<TType> Of<TType>() => new InfoGetter<TType>();

        public static MethodInfo OfMethod(Expression<Action> method)
        {
            return ((MethodCallExpression)method.Body).Method;
        }

        /// <summary>
        /// Same unwrapping as InfoGetter.Field, for a static or captured field accessed without a
        /// parameter.
        /// </summary>
        public static FieldInfo OfField(Expression<Func<object>> field)
        {
            if (!(field.Body is MemberExpression expr))
            {
                var unaryExpression = (UnaryExpression)field.Body;
                expr = (unaryExpression.Operand as MemberExpression)!;
            }

            return (FieldInfo)expr.Member;
        }

        public static PropertyInfo Of<TValue>(Expression<Func<TValue>> property)
        {
            var expr = property.Body;
            expr = StripUnary(expr);

            if (expr is MemberExpression mem3)
            {
                return (PropertyInfo)mem3.Member;
            }
            else if (expr is MethodCallExpression calls)
            {
                MethodInfo method = calls.Method;
                return calls.Method.DeclaringType!.GetPropertiesCached().First(p => p.GetGetMethod(true) == method || p.GetSetMethod(true) == method);
            }
            else throw new ArgumentException($"Could not determine property from given expression", nameof(property));
        }

        [Obsolete]
        public static MethodInfo OfMethod<TType>(Expression<Action<TType>> method)
        {
            return ((MethodCallExpression)method.Body).Method;
        }

        /// <summary>
        /// Uses the same lookup as InfoGetter.Property; the object return type adds a Convert node
        /// for value-type properties, and StripUnary removes it.
        /// </summary>
        [Obsolete]
        public static PropertyInfo Of<TType>(Expression<Func<TType, object>> property)
        {
            var expr = property.Body;
            expr = StripUnary(expr);

            if (expr is MemberExpression mem3)
            {
                return (PropertyInfo)mem3.Member;
            }
            else if (expr is MethodCallExpression calls)
            {
                MethodInfo method = calls.Method;
                return calls.Method.DeclaringType!.GetPropertiesCached().First(p => p.GetGetMethod(true) == method || p.GetSetMethod(true) == method);
            }
            else throw new ArgumentException($"Could not determine property from given expression", nameof(property));
        }

        [Obsolete]
        public static FieldInfo OfField<TType>(Expression<Func<TType, object>> field)
        {
            if (!(field.Body is MemberExpression expr))
            {
                var unaryExpression = (UnaryExpression)field.Body;
                expr = (unaryExpression.Operand as MemberExpression)!;
            }

            return (FieldInfo)expr.Member;
        }

        /// <summary>
        /// Same walk as InfoGetter.Path; the Convert node that the object return type adds at the
        /// top is removed by the first unary check.
        /// </summary>
        [Obsolete]
        public static PropertyInfo[] OfPath<TType>(Expression<Func<TType, object>> property)
        {
            var list = new List<PropertyInfo>();
            var expression = property.Body;
            while (true)
            {
                // Only if required.
                if (expression is UnaryExpression unaryExpression)
                {
                    expression = unaryExpression.Operand;
                }

                if (expression is MethodCallExpression body && body.Method.Name == "get_Item")
                {
                    list.Insert(0, new IndexPropertyInfo(body.Object!.Type, (int)((ConstantExpression)body.Arguments[0]).Value!));
                    expression = body.Object;
                    continue;
                }
                else if (expression is MemberExpression expression2)
                {
                    if (expression2.Member.Name != "Value" || expression2.Member.DeclaringType!.Name != "Nullable`1")
                    {
                        list.Insert(0, (PropertyInfo)expression2.Member);
                    }

                    expression = expression2.Expression;
                    continue;

                }
                break;
            }

            return list.ToArray();
        }
    }
}
