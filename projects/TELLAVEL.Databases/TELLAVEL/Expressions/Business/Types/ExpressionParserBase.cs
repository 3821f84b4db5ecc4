/*
 * Parses infix operators that follow an already-parsed left operand. Parse_CheckFollowing looks at
 * the next token and does one of three things: it stops at a delimiter, hands off to the binary
 * branch, or hands off to the multi-operand branch. Each branch reads the operator and pushes the
 * new node onto the context's Grouped stack. It then parses the right side through the recursive
 * Parse call, pops the node, and loops back into Parse_CheckFollowing with the result as the new
 * left operand. Operands are fitted to the node's expected types by EnsureCast. Unless Strict is
 * set, a failure rolls the tokenizer back to its snapshot and returns the left operand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using MisaZo.Enums;
using MisaZo.Helpers;
using MisaZo.Types;
using MisaZo.Types.Expression;

namespace TELLAVEL.Expressions.Business.Types
{
    public abstract class ExpressionParserBase<TTokenType, TContext> : ParserBase<TTokenType, TContext, IExpression>
       where TTokenType : struct
       where TContext : ExpressionParserBase<TTokenType, TContext>.Context, new()
    {
        /// <summary>
        /// Each entry holds the operator text, a node factory and a negate flag. "!=" and
        /// "&lt;&gt;" build Equals with the flag set, so the result is wrapped in Not. Matching
        /// compares the whole token text, ignoring case.
        /// </summary>
        protected static readonly Tuple<string, Func<IBinary>, bool>[] _binaryExpressions = new Tuple<string, Func<IBinary>, bool>[]
        {
            Tuple.Create(">", new Func<IBinary>(() => new Greater()), false),
            Tuple.Create("<", new Func<IBinary>(() => new Less()), false),
            Tuple.Create(">=", new Func<IBinary>(() => new GreaterOrEquals()), false),
            Tuple.Create("<=", new Func<IBinary>(() => new LessOrEquals()), false),
            Tuple.Create("!=", new Func<IBinary>(() => new Equals()), true),
            Tuple.Create("<>", new Func<IBinary>(() => new Equals()), true),
            Tuple.Create("-", new Func<IBinary>(() => new Subtract()), false),
            Tuple.Create("/", new Func<IBinary>(() => new Divide()), false),
            Tuple.Create("=", new Func<IBinary>(() => new Equals()), false),
            Tuple.Create("==", new Func<IBinary>(() => new Equals()), false)
        };

        /// <summary>
        /// These operators build nodes that hold a list of operands. Chains of the same operator
        /// are flattened into one node instead of being nested, and "or"/"and" match in any case.
        /// </summary>
        protected static readonly Tuple<string, Func<IMultiple>>[] _multipleExpressions = new Tuple<string, Func<IMultiple>>[]
        {
            Tuple.Create<string, Func<IMultiple>>("OR", () => new Or()),
            Tuple.Create<string, Func<IMultiple>>("AND", () => new And()),
            Tuple.Create<string, Func<IMultiple>>("+", () => new Add()),
            Tuple.Create<string, Func<IMultiple>>("*", () => new Multiply()),
            Tuple.Create<string, Func<IMultiple>>("&", () => new Concat())
        };

        protected abstract string EqualsSymbolText { get; }

        public class Context : ParserBase<TTokenType, TContext, IExpression>.Context
        {
            /// <summary>
            /// Holds the operator nodes whose right side is being parsed, innermost on top. The
            /// multi-operand branch reads the top entry to compare precedence.
            /// </summary>
            public Stack<IGrouped> Grouped = new Stack<IGrouped>();
        }

        /// <summary>
        /// When true, parse failures propagate. When false, the parser backtracks and keeps the
        /// shorter expression.
        /// </summary>
        public bool Strict { get; set; }

        protected virtual Tuple<string, Func<IBinary>, bool>[] BinaryExpressions => _binaryExpressions;

        protected virtual Tuple<string, Func<IMultiple>>[] MultipleExpressions => _multipleExpressions;

        protected virtual IExpression Parse_CheckFollowing(TContext context, IExpression left)
        {
            var token = context.Tokenizer.Peek(Direction.Forward);
            // A missing token gives null text, meaning end of input. A null token and every listed
            // delimiter end the operator chain, so left goes back to the caller unchanged.
            switch (token?.Text)
            {
                case null:
                case ")":
                case ",":
                case "?":
                case ":":
                case ";":
                case "}":
                case "{":
                case "]":
                case "default":
                    return left;
            }

            if (BinaryExpressions.Any(x => string.Equals(x.Item1, token.Value.Text, StringComparison.InvariantCultureIgnoreCase)))
            {
                return Parse_CheckFollowing_Binary(context, left);
            }
            else if (MultipleExpressions.Any(x => string.Equals(x.Item1, token.Value.Text, StringComparison.InvariantCultureIgnoreCase)))
            {
                return Parse_CheckFollowing_Multiple(context, left);
            }
            else
            {
                // A token that is neither a delimiter nor a known operator cannot follow an
                // operand.
                throw context.Tokenizer.CreateInvalidTokenException(token);
            }
        }

        protected virtual IExpression Parse_CheckFollowing_Binary(TContext context, IExpression left)
        {
            // Records the position before the operator so that a failed right side can be undone.
            var snapshot = context.Tokenizer.SnapshotCreate();
            try
            {
                var token = context.Tokenizer.Read(Direction.Forward).Value;

                var expression = BinaryExpressions.First(x => string.Equals(x.Item1, token.Text, StringComparison.InvariantCultureIgnoreCase));
                var binary = expression.Item2();
                bool negate = expression.Item3;
                // Pushing before parsing lets nested operators see this node. The finally block
                // keeps the stack balanced even when Parse throws.
                context.Grouped.Push(binary);
                IExpression right;
                try { right = Parse(context); }
                finally { context.Grouped.Pop(); }

                SetProperty(binary, b => b.Left, left);
                SetProperty(binary, b => b.Right, right);

                // For "a != b" this builds Not(Equals(a, b)). The check then continues so that
                // operators after the comparison chain onto it.
                return negate ? Parse_CheckFollowing(context, new Not((IExpression<bool>)binary)) : Parse_CheckFollowing(context, binary);
            }
            catch
            {
                if (Strict) throw;
                context.Tokenizer.SnapshotRollback(snapshot);
                return left;
            }
        }

        protected virtual IExpression Parse_CheckFollowing_Multiple(TContext context, IExpression left)
        {
            var snapshot = context.Tokenizer.SnapshotCreate();
            try
            {
                var token = context.Tokenizer.Read(Direction.Forward).Value;

                var expression = MultipleExpressions.First(x => string.Equals(x.Item1, token.Text, StringComparison.InvariantCultureIgnoreCase));
                var multiple = expression.Item2();

                // If the enclosing operator has higher Precedence, the operator is handed back to
                // it. For "x * y + z", while the right side of * is parsed, seeing + returns just
                // y, provided Multiply's Precedence exceeds Add's. The outer level then reads +
                // with Multiply(x, y) as its left operand.
                if (context.Grouped.Count > 0)
                {
                    if (context.Grouped.Peek().Precedence > multiple.Precedence)
                    {
                        context.Tokenizer.SnapshotRollback(snapshot);
                        return left;
                    }
                }

                // For "a + b + c" the left operand is already Add(a, b), so c is appended to it
                // rather than building Add(Add(a, b), c).
                if (left.GetType() == multiple.GetType())
                {
                    multiple = (IMultiple)left;
                }
                else
                {
                    MultipleAddOperand(multiple, left);
                }

                context.Grouped.Push(multiple);
                IExpression right;
                try { right = Parse(context); }
                finally { context.Grouped.Pop(); }

                // An operator with nothing after it is an error in strict mode. Otherwise the
                // operator token is un-read.
                if (right == null)
                {
                    if (Strict) throw context.Tokenizer.CreateParserException("Expected expression after a multiple operator " + token.Text + " but found no valid expressions.");
                    context.Tokenizer.SnapshotRollback(snapshot);
                    return left;
                }
                else if (right.GetType() == multiple.GetType())
                {
                    var newMultiple = (IMultiple)right;
                    foreach (var m in newMultiple.Operands)
                    {
                        multiple.AddOperand(m);
                    }
                }
                else
                {
                    MultipleAddOperand(multiple, right);
                }


                return Parse_CheckFollowing(context, multiple);
            }
            catch
            {
                if (Strict) throw;
                context.Tokenizer.SnapshotRollback(snapshot);
                return left;
            }
        }

        protected virtual void MultipleAddOperand(IMultiple multiple, IExpression value)
        {
            // The first parameter of the node's public Add method decides what operand type it
            // accepts. EnsureCast adapts the value to that type.
            var add = multiple.GetType().GetMethod("Add");
            var addType = add.GetParameters()[0].ParameterType;
            value = EnsureCast(value, addType);
            multiple.AddOperand(value);
        }

        protected virtual void SetProperty<T>(T target, Expression<Func<T, object>> property, IExpression value)
        {
            // The name comes from the lambda, but the property is looked up again on the runtime
            // type. This gives the concrete property type, which can be narrower than the one the
            // lambda declares on T.
            var info = MisaZo.Helpers.Info.Of<T>().Property<object>(property);
            var pInfo = target.GetType().GetProperty(info.Name);

            var pType = pInfo.PropertyType;
            value = EnsureCast(value, pType);

            info.SetValue(target, value, null);
        }

        private IExpression EnsureCast(IExpression value, Type expectedType)
        {
            // Values that already fit pass through. Otherwise the expected type must be generic,
            // and its first argument is compared with the value's own result type.
            if (!expectedType.IsAssignableFrom(value.GetType()))
            {
                var pgat = expectedType.GetGenericArguments()[0];
                var gtype = value.GetType();

                // The value's result type comes from its own type when it is an IExpression<>
                // itself. Otherwise it comes from the first IExpression<> interface it implements.
                var valueType = typeof(IExpression<>).IsGenericDefinitionOf(gtype)
                    ? gtype.GetGenericArguments()[0]
                    : gtype.GetInterfaces().First(i => typeof(IExpression<>).IsGenericDefinitionOf(i)).GetGenericArguments()[0];

                if (pgat == typeof(object))
                {
                    // An object slot accepts reference results as they are, but value-type results
                    // are wrapped first.
                    if (valueType.IsValueType) value = new Wrapper(value);
                }
                else if (valueType == typeof(object))
                {
                    // A value yielding object that must fill, say, an IExpression<bool> slot gets
                    // a CastImplicit<bool> around it.
                    var castImplicitType = typeof(CastImplicit<>).MakeGenericType(pgat);
                    var castImplicit = (ICastImplicit)NewObjectHelper.Create(castImplicitType);
                    castImplicit.Operand = value;
                    value = castImplicit;
                }
                else
                {
                    // Two different non-object result types, such as bool into a decimal slot,
                    // cannot be adapted.
                    throw new Exception("Incompatible operand type");
                }
            }
            return value;
        }
    }
}
