/*
 * Models expression trees as plain objects. Each node derives from Base<TResult> and does four
 * jobs: it lists its child nodes through Dependencies, copies itself through a copy constructor
 * behind Clone, renders readable text in ToString, and compares structurally. Structural
 * comparison uses the runtime type, the ordered child list and node-specific data. Operator
 * overloads on Base build n-ary, binary and unary nodes; they merge nested n-ary nodes of the same
 * kind and adapt operands of another result type with Wrapper or CastImplicit. Text rendering adds
 * parentheses by comparing IGrouped.Precedence values. Nothing here evaluates a node; the classes
 * hold structure only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using MisaZo.Enums;
using MisaZo.Helpers;
using MisaZo.Interfaces;
using MisaZo.Objects;
using MisaZo.Types;
using System.Reflection;
using System.ComponentModel;
using Expr = MisaZo.Types.Expression;

namespace MisaZo.Types
{
    namespace Expression
    {
        #region Inner types
        #region IExpression

        /// <summary>
        /// Untyped view of every node. Dependencies yields the direct child nodes in a fixed order;
        /// Base uses that order for equality and hashing. The list can contain null entries for
        /// children not yet set. CloneExpression returns a copy typed only as IExpression, for
        /// callers that do not know the result type.
        /// </summary>
        public interface IExpression
        {
            IEnumerable<IExpression> Dependencies { get; }

            IExpression CloneExpression();
        }

        #endregion

        #region Base types

        /// <summary>
        /// Leaf node carrying a constant. Value exposes it boxed as object, so code can read
        /// literals without knowing the generic value type.
        /// </summary>
        public interface ILiteral : IExpression
        {
            object Value { get; }
        }

        /// <summary>
        /// Node with exactly one child. The implementations in this file store the operand in a
        /// typed property and cast on set, so assigning an operand of the wrong result type through
        /// this interface throws InvalidCastException.
        /// </summary>
        public interface IUnary : IExpression
        {
            IExpression Operand { get; set; }
        }

        /// <summary>
        /// Typed view whose operand must produce TOperand. It hides the untyped property with new,
        /// so which property a call reaches depends on the static type of the reference used.
        /// </summary>
        public interface IUnary<TOperand> : IUnary
        {
            new IExpression<TOperand> Operand { get; set; }
        }

        /// <summary>
        /// Node with a left and a right child that also takes part in precedence-based
        /// parenthesizing through IGrouped. The untyped setters in BinaryBase cast to the typed
        /// operand and throw InvalidCastException on a mismatch.
        /// </summary>
        public interface IBinary : IExpression, IGrouped
        {
            IExpression Left { get; set; }
            IExpression Right { get; set; }
        }

        public interface IBinary<TOperand> : IBinary
        {
            new IExpression<TOperand> Left { get; set; }
            new IExpression<TOperand> Right { get; set; }
        }

        /// <summary>
        /// Precedence decides parentheses when a node is printed inside another. A child is wrapped
        /// unless its Precedence is strictly greater than its parent's. Ranks used here: 10 for
        /// AND/OR/XOR and bitwise AND, 20 for comparisons, 25 for additive nodes and MAX, 30 for
        /// multiplicative ones, 40 for unary nodes, 45 for COALESCE and 50 for array literals.
        /// </summary>
        public interface IGrouped
        {
            int Precedence { get; }
        }

        /// <summary>
        /// Node with any number of operands under one operator. AddOperand takes an untyped operand
        /// and adapts it to the operand type; the operator overloads in Base fill these nodes this
        /// way without knowing the concrete generic type.
        /// </summary>
        public interface IMultiple : IExpression, IGrouped
        {
            void AddOperand(IExpression operand);
            IEnumerable<IExpression> Operands { get; }
        }

        public interface IMultiple<TOperand> : IMultiple
        {
            /// <summary>
            /// Typed operand list. The setter replaces the whole list, so code still holding the
            /// old list no longer sees later additions.
            /// </summary>
            new IList<IExpression<TOperand>> Operands { get; set; }
        }

        #endregion

        #region MultipleBase

        /// <summary>
        /// Shared base of n-ary operators such as AND, OR, + and *, and of list-shaped nodes such
        /// as COALESCE, MAX and array literals. Operand order matters for the text output and for
        /// equality, because Base compares Dependencies as a sequence. Implementing IEnumerable
        /// together with the public Add method lets callers write collection initializers such as
        /// new And { a, b }.
        /// </summary>
        public abstract class MultipleBase<TOperand, TResult> : Base<TResult>, IMultiple<TOperand>, IGrouped, IEnumerable
        {
            public MultipleBase()
            {
                // Starts with an empty list so that Add and the operator helpers can append
                // straight away. A node with zero operands prints only its prefix and postfix.
                Operands = new List<IExpression<TOperand>>();
            }

            public MultipleBase(MultipleBase<TOperand, TResult> source)
            {
                // Builds a new list from the source operands, each passed through IfNotNullClone.
                // Adding or removing operands on the copy therefore leaves the source's list
                // untouched.
                Operands = source.Operands.Select(o => o.IfNotNullClone()).ToList();
            }

            public IList<IExpression<TOperand>> Operands { get; set; }

            /// <summary>
            /// Typed append used by collection initializers. Unlike the untyped AddOperand further
            /// down, it performs no conversion.
            /// </summary>
            public void Add(IExpression<TOperand> operand)
            {
                Operands.Add(operand);
            }

            public IEnumerator GetEnumerator()
            {
                return Operands.GetEnumerator();
            }

            /// <summary>
            /// Writes the prefix, then the operands joined by the operator with a space on each
            /// side, then the postfix. An operand that is IGrouped gets parentheses unless its rank
            /// is strictly above this node's; operands that are not IGrouped, such as literals,
            /// never get them. Example: a Multiply (30) over an Add (25) and c prints (a + b) * c.
            /// An And (10) over two Greater nodes (20) prints a &gt; b AND c &gt; d.
            /// </summary>
            public override string ToString()
            {
                var res = new StringBuilder(PrefixString);
                var isFirst = true;
                foreach (var operand in Operands)
                {
                    if (isFirst)
                        isFirst = false;
                    else
                    {
                        res.Append(" ");
                        res.Append(OperatorString);
                        res.Append(" ");
                    }

                    // Equal rank counts as needing parentheses. An Add built by hand directly
                    // inside another Add therefore prints as a + (b + c); the merging done by the
                    // + operator avoids such nesting.
                    var isGrouped = operand as IGrouped;
                    if (isGrouped != null && !(isGrouped.Precedence > Precedence))
                    {
                        res.Append("(");
                    }

                    // StringBuilder.Append(object) appends the operand's ToString and nothing for
                    // a null operand, so an unset slot leaves only the surrounding separators.
                    res.Append(operand);

                    if (isGrouped != null && !(isGrouped.Precedence > Precedence))
                    {
                        res.Append(")");
                    }
                }
                res.Append(PostfixString);
                return res.ToString();
            }

            /// <summary>
            /// Hidden from property grids through Browsable(false). Each concrete operator supplies
            /// a fixed rank.
            /// </summary>
            [Browsable(false)]
            public abstract int Precedence { get; }

            /// <summary>
            /// Hooks for function-style or bracketed rendering. COALESCE, MAX and array literals
            /// set a prefix and a postfix, so the same joining loop produces their syntax.
            /// </summary>
            protected virtual string PrefixString => "";
            protected abstract string OperatorString { get; }
            protected virtual string PostfixString => "";

            /// <summary>
            /// IMultiple.Operands returns the typed list itself, and Dependencies reuses that list.
            /// The child order seen by equality is therefore exactly the operand order.
            /// </summary>
            IEnumerable<IExpression> IMultiple.Operands => Operands;

            protected override IEnumerable<IExpression> Dependencies => Operands;

            /// <summary>
            /// Adapts an untyped operand before appending it. An operand that already produces
            /// TOperand is added as is. One typed as IExpression&lt;object&gt; is wrapped in
            /// CastImplicit&lt;TOperand&gt;. Anything else is first put in a Wrapper to get an
            /// object-typed node, then cast. Operands are not cloned, so one node instance can sit
            /// in several trees.
            /// </summary>
            void IMultiple.AddOperand(IExpression operand)
            {
                var typed = operand as IExpression<TOperand>;
                var expr = typed ?? (operand is IExpression<object> op ? new CastImplicit<TOperand>(op) : new CastImplicit<TOperand>(new Wrapper(operand)));
                Add(expr);
            }

            /// <summary>
            /// This node holds no state beyond its operands. Two nodes of the same runtime type are
            /// equal exactly when their operand sequences are equal, and the extra hash part is a
            /// constant.
            /// </summary>
            protected override bool Equals_Other(Base<TResult> obj) => true;

            protected override int GetHashCode_Other() => 0;
        }

        #endregion

        #region Base

        /// <summary>
        /// Root of all concrete nodes. Subclasses supply Clone through a copy constructor,
        /// Dependencies for their ordered children, and Equals_Other and GetHashCode_Other for data
        /// that is not a child node. Base combines these into Equals and GetHashCode, so nodes
        /// compare structurally and can serve as dictionary keys. It also overloads C# operators to
        /// build nodes, which changes what == and != mean for Base-typed values.
        /// </summary>
        public abstract class Base<TResult> : IExpression<TResult>
        {
            /// <summary>
            /// Shared empty child list for leaf nodes, so they avoid allocating a new array on each
            /// call.
            /// </summary>
            protected static readonly IExpression[] NoDependencies = new IExpression[] { };

            public Base()
            {
            }

            /// <summary>
            /// Nothing to copy at this level. Subclass copy constructors chain here and then copy
            /// or clone their own members.
            /// </summary>
            public Base(Base<TResult> source)
            {
            }

            /// <summary>
            /// Returns a copy typed by result. The concrete nodes here implement it by calling
            /// their own copy constructor, and each constructor decides member by member how deep
            /// the copy goes.
            /// </summary>
            public abstract IExpression<TResult> Clone();

            protected abstract IEnumerable<IExpression> Dependencies { get; }
            protected abstract int GetHashCode_Other();
            protected abstract bool Equals_Other(Base<TResult> obj);

            /// <summary>
            /// XORs three parts that mirror the checks in Equals: the runtime type's hash, the
            /// collection hash of the ordered children, and the node-specific part. Identical parts
            /// cancel under XOR, so unequal trees can share a hash and Equals still has to decide.
            /// </summary>
            public override int GetHashCode() => GetType().GetHashCode() ^ Dependencies.GetCollectionHashCode() ^ GetHashCode_Other();

            /// <summary>
            /// Routes object.Equals to the typed overload. Anything that is not a
            /// Base&lt;TResult&gt; turns into null there and compares unequal.
            /// </summary>
            public override bool Equals(object obj) => Equals(obj as Base<TResult>);

            /// <summary>
            /// Compares in three steps. First the runtime types must match exactly, so a Greater
            /// never equals a GreaterOrEquals and a subclass never equals its base. Then the child
            /// lists must match in order through SequenceEqual, which calls Equals on each child
            /// and so recurses down the tree. Last comes the subclass data. Because the type check
            /// runs first, every Equals_Other may cast its argument to its own class without
            /// testing.
            /// </summary>
            public virtual bool Equals(Base<TResult> obj)
            {
                // Written as is null rather than == null, because == on Base is overloaded to
                // build an Equals node; is null always tests the reference.
                if (obj is null) return false;
                if (GetType() != obj.GetType()) return false;
                var dependencies = Dependencies.ToList();
                var otherDependencies = obj.Dependencies.ToList();
                if (!dependencies.SequenceEqual(otherDependencies)) return false;
                return Equals_Other(obj);
            }

            /// <summary>
            /// + with an untyped right side builds an Add over object operands. When either side is
            /// statically a string expression, the Concat overloads below are the better match, and
            /// the result is a concatenation instead. Nested nodes of the same kind are merged, so
            /// a + b + c yields one Add with three operands.
            /// </summary>
            public static Add operator +(Base<TResult> left, IExpression right)
            {
                return Multiple<object, Add>(left, right);
            }

            public static Concat operator +(Base<TResult> left, IExpression<string> right)
            {
                return Multiple<string, Concat>(left, right);
            }

            public static Concat operator +(IExpression<string> left, Base<TResult> right)
            {
                return Multiple<string, Concat>(left, right);
            }

            /// <summary>
            /// Covers the case where both sides are Base-typed string nodes. Without this overload,
            /// that call would be ambiguous between the two Concat overloads above.
            /// </summary>
            public static Concat operator +(Base<TResult> left, Base<string> right)
            {
                return Multiple<string, Concat>(left, right);
            }

            /// <summary>
            /// * builds a Multiply over object operands. A side that is already a Multiply is
            /// merged rather than nested.
            /// </summary>
            public static Multiply operator *(Base<TResult> left, IExpression right)
            {
                return Multiple<object, Multiply>(left, right);
            }

            /// <summary>
            /// &amp; picks And when the right side is a bool expression and BitwiseAnd when it is
            /// an int expression. A left side with another result type is adapted through
            /// CastImplicit by the helper.
            /// </summary>
            public static And operator &(Base<TResult> left, IExpression<bool> right)
            {
                return Multiple<bool, And>(left, right);
            }

            public static BitwiseAnd operator &(Base<TResult> left, IExpression<int> right)
            {
                return Multiple<int, BitwiseAnd>(left, right);
            }

            /// <summary>
            /// | builds an Or with bool operands whatever the right side's static type. Sides that
            /// are not bool expressions are wrapped in CastImplicit&lt;bool&gt;.
            /// </summary>
            public static Or operator |(Base<TResult> left, IExpression right)
            {
                return Multiple<bool, Or>(left, right);
            }

            /// <summary>
            /// Subtraction and division are binary, not n-ary, so they are never merged. a - b - c
            /// nests as Subtract(Subtract(a, b), c) and prints as (a - b) - c, because equal rank
            /// gets parentheses.
            /// </summary>
            public static Subtract operator -(Base<TResult> left, IExpression right)
            {
                return Binary<object, Subtract>(left, right);
            }

            public static Divide operator /(Base<TResult> left, IExpression right)
            {
                return Binary<object, Divide>(left, right);
            }

            /// <summary>
            /// Comparisons return Base&lt;bool&gt;, so they can feed the logical operators. For
            /// example, (x &gt; 1) &amp; (y &lt; 2) builds one And over two comparison nodes.
            /// </summary>
            public static Base<bool> operator >(Base<TResult> left, IExpression right)
            {
                return Binary<object, Greater>(left, right);
            }

            public static Base<bool> operator >=(Base<TResult> left, IExpression right)
            {
                return Binary<object, GreaterOrEquals>(left, right);
            }

            public static Base<bool> operator <(Base<TResult> left, IExpression right)
            {
                return Binary<object, Less>(left, right);
            }

            public static Base<bool> operator <=(Base<TResult> left, IExpression right)
            {
                return Binary<object, LessOrEquals>(left, right);
            }

            /// <summary>
            /// With == overloaded, a == b between Base values builds an Equals node and does not
            /// test equality. Real comparisons in this file go through Equals or is null.
            /// </summary>
            public static Base<bool> operator ==(Base<TResult> left, IExpression right)
            {
                return Binary<object, Equals>(left, right);
            }

            /// <summary>
            /// The compiler requires != alongside ==. It is built as Not over an Equals node and
            /// prints as NOT a == b.
            /// </summary>
            public static Base<bool> operator !=(Base<TResult> left, IExpression right)
            {
                return new Not(Binary<object, Equals>(left, right));
            }

            /// <summary>
            /// Unary minus keeps an object-typed operand and wraps any other in a Wrapper.
            /// </summary>
            public static Minus operator -(Base<TResult> operand)
            {
                return Unary<object, Minus>(operand);
            }

            /// <summary>
            /// ! builds Not. An operand that is not a bool expression is cast with
            /// CastImplicit&lt;bool&gt;, which requires it to be an object-typed expression;
            /// otherwise the helper's cast throws InvalidCastException.
            /// </summary>
            public static Not operator !(Base<TResult> operand)
            {
                return Unary<bool, Not>(operand);
            }

            /// <summary>
            /// Lets plain values join expressions: Base&lt;int&gt; n = 5 stores a
            /// Literal&lt;int&gt; whose Value is 5. The conversion only targets a Base with the
            /// same TResult.
            /// </summary>
            public static implicit operator Base<TResult>(TResult value)
            {
                return new Literal<TResult>(value);
            }

            /// <summary>
            /// Exposes the protected Dependencies and the typed Clone through the public untyped
            /// IExpression members, so outside code reaches children and copies only through the
            /// interface.
            /// </summary>
            IEnumerable<IExpression> IExpression.Dependencies => Dependencies;

            IExpression IExpression.CloneExpression()
            {
                return Clone();
            }
            /// <summary>
            /// Creates an empty n-ary node and appends left and then right, keeping source order.
            /// Example: with a = Add[x, y], the expression a + z arrives here as (a, z). Because a
            /// is an Add, x and y are appended one by one, then z, giving Add[x, y, z].
            /// </summary>
            private static TExpression Multiple<TOperand, TExpression>(IExpression left, IExpression right)
                where TExpression : IMultiple, new()
            {
                var res = new TExpression();
                Multiple_AddOperand<TOperand, TExpression>(res, left);
                Multiple_AddOperand<TOperand, TExpression>(res, right);
                return res;
            }

            private static void Multiple_AddOperand<TOperand, TExpression>(TExpression res, IExpression item)
                where TExpression : IMultiple
            {
                // Merging step: an operand of the very same node type contributes its operands
                // instead of itself. Those operands are reused, not cloned, so the old node and
                // the new one share the same child instances.
                if (item is TExpression expr)
                {
                    foreach (var x in expr.Operands)
                        res.AddOperand(x);
                }
                else if (item is IExpression<TOperand>)
                {
                    // An item that already yields the operand type is appended unchanged.
                    res.AddOperand(item);
                }
                else
                {
                    // For other result types, a Wrapper is enough when the operands are object.
                    // Otherwise a CastImplicit<TOperand> is inserted: over the item itself when it
                    // is object-typed, over a Wrapper of it when not. AddOperand repeats the same
                    // type check, so these adapters reach it already typed and pass straight
                    // through.
                    if (typeof(TOperand) == typeof(object))
                        res.AddOperand(new Wrapper(item));
                    else
                        res.AddOperand(new CastImplicit<TOperand>(item as IExpression<object> ?? new Wrapper(item)));
                }
            }

            /// <summary>
            /// Creates the node and sets Left and Right through the IBinary setters, which cast to
            /// the typed operand properties. Each side is adapted first so that the cast succeeds.
            /// Binary nodes take exactly two sides, so nothing is merged.
            /// </summary>
            private static TExpression Binary<TOperand, TExpression>(IExpression left, IExpression right)
                where TExpression : IBinary, new()
            {
                var res = new TExpression();
                Binary_AddOperand<TOperand, TExpression>(left, x => res.Left = x);
                Binary_AddOperand<TOperand, TExpression>(right, x => res.Right = x);
                return res;
            }

            /// <summary>
            /// Same adaptation as the n-ary helper, without merging. In the non-object branch the
            /// item is cast straight to IExpression&lt;object&gt;, so an item of any other result
            /// type throws InvalidCastException. Every call in this file passes object as TOperand
            /// and takes the Wrapper branch instead.
            /// </summary>
            private static void Binary_AddOperand<TOperand, TExpression>(IExpression item, Action<IExpression> set)
                where TExpression : IBinary
            {
                if (item is IExpression<TOperand>)
                {
                    set(item);
                }
                else
                {
                    if (typeof(TOperand) == typeof(object))
                        set(new Wrapper(item));
                    else
                        set(new CastImplicit<TOperand>((IExpression<object>)item));
                }
            }

            /// <summary>
            /// Sets the single operand by the same rules. It is kept when it already yields
            /// TOperand and wrapped in a Wrapper for object operands. Otherwise it is cast through
            /// CastImplicit&lt;TOperand&gt;, which requires an object-typed operand.
            /// </summary>
            private static TExpression Unary<TOperand, TExpression>(IExpression operand)
                where TExpression : IUnary, new()
            {
                var res = new TExpression();
                if (operand is IExpression<TOperand>)
                {
                    res.Operand = operand;
                }
                else
                {
                    if (typeof(TOperand) == typeof(object))
                        res.Operand = new Wrapper(operand);
                    else
                        res.Operand = new CastImplicit<TOperand>((IExpression<object>)operand);
                }

                return res;
            }
        }

        #endregion

        #region BinaryBase

        /// <summary>
        /// Shared base for two-operand operators whose sides share one operand type. Dependencies
        /// lists Left and then Right, so swapping the sides changes equality even for operators
        /// that read the same either way.
        /// </summary>
        public abstract class BinaryBase<TOperand, TResult> : Base<TResult>, IBinary<TOperand>
        {
            public BinaryBase()
            {
                // Both sides start null so the operator helpers can assign them afterwards through
                // IBinary.
                Left = null;
                Right = null;
            }

            public BinaryBase(IExpression<TOperand> left, IExpression<TOperand> right)
            {
                Left = left;
                Right = right;
            }

            /// <summary>
            /// Each side is taken through IfNotNullClone rather than copied by reference.
            /// </summary>
            public BinaryBase(BinaryBase<TOperand, TResult> source)
            {
                Left = source.Left.IfNotNullClone();
                Right = source.Right.IfNotNullClone();
            }

            public IExpression<TOperand> Left { get; set; }
            public IExpression<TOperand> Right { get; set; }

            /// <summary>
            /// Prints the left side, the operator and the right side separated by spaces. A side
            /// gets parentheses when it is IGrouped and its rank is not above this node's. Example:
            /// Subtract(a, Add(b, c)) prints a - (b + c), while Subtract(Multiply(a, b), c) prints
            /// a * b - c, because 30 is above 25.
            /// </summary>
            public override string ToString()
            {
                var res = new StringBuilder("");

                var isLeftGrouped = Left as IGrouped;
                // The parenthesis test is evaluated separately for opening and closing so both
                // always agree. A null side is not IGrouped and prints as empty text with no
                // parentheses.
                if (isLeftGrouped != null && !(isLeftGrouped.Precedence > Precedence))
                {
                    res.Append("(");
                }

                res.Append(Left);

                if (isLeftGrouped != null && !(isLeftGrouped.Precedence > Precedence))
                {
                    res.Append(")");
                }

                res.Append(" ");

                res.Append(OperatorString);

                res.Append(" ");

                var isRightGrouped = Right as IGrouped;
                if (isRightGrouped != null && !(isRightGrouped.Precedence > Precedence))
                {
                    res.Append("(");
                }

                res.Append(Right);

                if (isRightGrouped != null && !(isRightGrouped.Precedence > Precedence))
                {
                    res.Append(")");
                }

                res.Append("");
                return res.ToString();
            }

            /// <summary>
            /// Untyped setters used by the operator helpers. The cast throws InvalidCastException
            /// when the value does not produce TOperand.
            /// </summary>
            IExpression IBinary.Left
            {
                get => Left;
                set => Left = (IExpression<TOperand>)value;
            }

            IExpression IBinary.Right
            {
                get => Right;
                set => Right = (IExpression<TOperand>)value;
            }

            /// <summary>
            /// Always two entries, with null where a side is unset, so even a half-built node keeps
            /// a fixed child layout for equality.
            /// </summary>
            protected override IEnumerable<IExpression> Dependencies => new IExpression<TOperand>[] { Left, Right };

            public abstract int Precedence { get; }
            protected abstract string OperatorString { get; }

            /// <summary>
            /// Binary operators carry no data beyond their two sides, so the runtime type and the
            /// sides alone decide equality.
            /// </summary>
            protected override bool Equals_Other(Base<TResult> obj) => true;

            protected override int GetHashCode_Other() => 0;
        }

        #endregion

        #region Greater

        /// <summary>
        /// Greater-than comparison at rank 20. That is above AND/OR (10), so a &gt; b AND c &gt; d
        /// needs no parentheses. It is below arithmetic (25 and 30), so a + b &gt; c prints without
        /// them as well.
        /// </summary>
        public class Greater : BinaryBase<object, bool>
        {
            public Greater()
            {
            }

            public Greater(IExpression<object> left, IExpression<object> right) : base(left, right)
            {
            }

            public Greater(Greater source) : base(source)
            {
            }

            public override int Precedence => 20;

            protected override string OperatorString => ">";

            public override IExpression<bool> Clone()
            {
                return new Greater(this);
            }
        }

        #endregion

        #region GreaterOrEquals

        /// <summary>
        /// Greater-or-equal comparison with the same rank and layout as Greater; only the operator
        /// text differs.
        /// </summary>
        public class GreaterOrEquals : BinaryBase<object, bool>
        {
            public GreaterOrEquals()
            {
            }

            public GreaterOrEquals(IExpression<object> left, IExpression<object> right) : base(left, right)
            {
            }

            public GreaterOrEquals(GreaterOrEquals source) : base(source)
            {
            }

            public override int Precedence => 20;

            protected override string OperatorString => ">=";

            public override IExpression<bool> Clone()
            {
                return new GreaterOrEquals(this);
            }
        }

        #endregion

        #region Less

        /// <summary>
        /// Less-than comparison at rank 20, built by the &lt; operator on Base.
        /// </summary>
        public class Less : BinaryBase<object, bool>
        {
            public Less()
            {
            }

            public Less(IExpression<object> left, IExpression<object> right) : base(left, right)
            {
            }

            public Less(Less source) : base(source)
            {
            }

            public override int Precedence => 20;

            protected override string OperatorString => "<";

            public override IExpression<bool> Clone()
            {
                return new Less(this);
            }
        }

        #endregion

        #region LessOrEquals

        /// <summary>
        /// Less-or-equal comparison at rank 20, built by the &lt;= operator on Base.
        /// </summary>
        public class LessOrEquals : BinaryBase<object, bool>
        {
            public LessOrEquals()
            {
            }

            public LessOrEquals(IExpression<object> left, IExpression<object> right) : base(left, right)
            {
            }

            public LessOrEquals(LessOrEquals source) : base(source)
            {
            }

            public override int Precedence => 20;

            protected override string OperatorString => "<=";

            public override IExpression<bool> Clone()
            {
                return new LessOrEquals(this);
            }
        }

        #endregion

        #region Equals

        /// <summary>
        /// Equality test node, also produced by the == and != operators on Base. CaseSensitive
        /// travels with clones. Equals_Other is inherited from BinaryBase and returns true, so two
        /// nodes that differ only in CaseSensitive compare equal and hash the same.
        /// </summary>
        public class Equals : BinaryBase<object, bool>, IStringCaseSensitivity
        {
            public Equals()
            {
                // Every constructor path defaults CaseSensitive to true. This matches the
                // DefaultValue attribute, which property grids use to tell a changed value from
                // the default.
                CaseSensitive = true;
            }

            public Equals(IExpression<object> left, IExpression<object> right, bool caseSensitive = true) : base(left, right)
            {
                CaseSensitive = caseSensitive;
            }

            public Equals(Equals source) : base(source)
            {
                CaseSensitive = source.CaseSensitive;
            }

            [DefaultValue(true)]
            public bool CaseSensitive { get; set; }
            public override int Precedence => 20;

            public override IExpression<bool> Clone()
            {
                return new Equals(this);
            }

            protected override string OperatorString => "==";
        }

        #endregion

        #region And

        /// <summary>
        /// N-ary logical AND at rank 10, filled by the &amp; operator. Because &amp; merges nested
        /// And nodes, a &amp; b &amp; c becomes one And with three operands and prints as a AND b
        /// AND c.
        /// </summary>
        public class And : MultipleBase<bool, bool>
        {
            public And()
            {
            }

            public And(And source) : base(source)
            {
            }

            public override int Precedence => 10;

            public override IExpression<bool> Clone()
            {
                return new And(this);
            }

            protected override string OperatorString => "AND";
        }

        #endregion

        #region BitwiseAnd

        /// <summary>
        /// Integer bitwise AND, also at rank 10 and printed with &amp;. In text it sits at the same
        /// level as AND and OR, so it gets parentheses inside either of them.
        /// </summary>
        public class BitwiseAnd : MultipleBase<int, int>
        {
            public BitwiseAnd()
            {
            }

            public BitwiseAnd(BitwiseAnd source) : base(source)
            {
            }

            public override int Precedence => 10;

            public override IExpression<int> Clone() => new BitwiseAnd(this);

            protected override string OperatorString => "&";
        }

        #endregion

        #region Or

        /// <summary>
        /// N-ary OR at rank 10. An And nested in an Or, or the reverse, is parenthesized because
        /// both ranks are equal, as in (a AND b) OR c.
        /// </summary>
        public class Or : MultipleBase<bool, bool>
        {
            public Or()
            {
            }

            public Or(Or source) : base(source)
            {
            }

            public override int Precedence => 10;

            public override IExpression<bool> Clone()
            {
                return new Or(this);
            }

            protected override string OperatorString => "OR";
        }

        #endregion

        #region Xor

        /// <summary>
        /// Binary exclusive OR at rank 10. No operator overload builds it, so it is created
        /// directly and its sides are set through Left and Right.
        /// </summary>
        public class Xor : BinaryBase<bool, bool>
        {
            public Xor()
            {
            }

            public Xor(Xor source) : base(source)
            {
            }

            public override int Precedence => 10;

            public override IExpression<bool> Clone()
            {
                return new Xor(this);
            }

            protected override string OperatorString => "XOR";
        }

        #endregion

        #region Concat

        /// <summary>
        /// String concatenation at rank 25, printed with &amp;. The + overloads build it when a
        /// string expression is involved, and operands that are not strings are adapted with
        /// CastImplicit&lt;string&gt;.
        /// </summary>
        public class Concat : MultipleBase<string, string>
        {
            public Concat()
            {
            }

            public Concat(Concat source) : base(source)
            {
            }

            public override int Precedence => 25;

            public override IExpression<string> Clone()
            {
                return new Concat(this);
            }

            protected override string OperatorString => "&";
        }

        #endregion

        #region Add

        /// <summary>
        /// Numeric addition over object operands at rank 25. Operands with other result types reach
        /// it wrapped in Wrapper by the operator helpers.
        /// </summary>
        public class Add : MultipleBase<object, object>
        {
            public Add()
            {
            }

            public Add(Add source) : base(source)
            {
            }

            public override int Precedence => 25;

            public override IExpression<object> Clone()
            {
                return new Add(this);
            }

            protected override string OperatorString => "+";
        }

        #endregion

        #region Multiply

        /// <summary>
        /// Multiplication over object operands at rank 30, so an Add operand is parenthesized and a
        /// unary operand is not.
        /// </summary>
        public class Multiply : MultipleBase<object, object>
        {
            public Multiply()
            {
            }

            public Multiply(Multiply source) : base(source)
            {
            }

            public override int Precedence => 30;

            public override IExpression<object> Clone()
            {
                return new Multiply(this);
            }

            protected override string OperatorString => "*";
        }

        #endregion

        #region Subtract

        /// <summary>
        /// Binary subtraction at rank 25. Unlike Add it is never merged, so chained subtraction
        /// nests to the left.
        /// </summary>
        public class Subtract : BinaryBase<object, object>
        {
            public Subtract()
            {
            }

            public Subtract(Subtract source) : base(source)
            {
            }

            public Subtract(IExpression<object> left, IExpression<object> right) : base(left, right)
            {
            }

            public override int Precedence => 25;

            protected override string OperatorString => "-";

            public override IExpression<object> Clone()
            {
                return new Subtract(this);
            }
        }

        #endregion

        #region Divide

        /// <summary>
        /// Binary division at rank 30. An additive operand on either side is parenthesized, as in
        /// (a + b) / c.
        /// </summary>
        public class Divide : BinaryBase<object, object>
        {
            public Divide()
            {
            }

            public Divide(Divide source) : base(source)
            {
            }

            public Divide(IExpression<object> left, IExpression<object> right) : base(left, right)
            {
            }

            public override int Precedence => 30;

            protected override string OperatorString => "/";

            public override IExpression<object> Clone()
            {
                return new Divide(this);
            }
        }

        #endregion

        #region Modulo

        /// <summary>
        /// Remainder over int operands at rank 30, printed with %.
        /// </summary>
        public class Modulo : BinaryBase<int, int>
        {
            public Modulo()
            {
            }

            public Modulo(IExpression<int> left, IExpression<int> right) : base(left, right)
            {
            }

            public Modulo(Modulo source) : base(source)
            {
            }

            public override int Precedence => 30;

            protected override string OperatorString => "%";

            public override IExpression<int> Clone()
            {
                return new Modulo(this);
            }
        }

        #endregion

        #region ModuloInt

        /// <summary>
        /// Remainder over int operands at rank 30, printed with %, with its own runtime type for
        /// equality.
        /// </summary>
        public class ModuloInt : BinaryBase<int, int>
        {
            public ModuloInt()
            {
            }

            public ModuloInt(IExpression<int> left, IExpression<int> right) : base(left, right)
            {
            }

            public ModuloInt(ModuloInt source) : base(source)
            {
            }

            public override int Precedence => 30;

            protected override string OperatorString => "%";

            public override IExpression<int> Clone()
            {
                return new ModuloInt(this);
            }
        }

        #endregion

        #region ModuloLong

        /// <summary>
        /// Remainder over long operands at rank 30. Its sides must be long expressions, so int
        /// nodes need an adapter first.
        /// </summary>
        public class ModuloLong : BinaryBase<long, long>
        {
            public ModuloLong()
            {
            }

            public ModuloLong(IExpression<long> left, IExpression<long> right) : base(left, right)
            {
            }

            public ModuloLong(ModuloLong source) : base(source)
            {
            }

            public override int Precedence => 30;

            protected override string OperatorString => "%";

            public override IExpression<long> Clone()
            {
                return new ModuloLong(this);
            }
        }

        #endregion

        #region Coalesce

        /// <summary>
        /// Renders as COALESCE(...) through the prefix and postfix hooks. Its rank of 45 is above
        /// every grouped node except NewArray, so in the joining loop almost any grouped operand
        /// gets parentheses.
        /// </summary>
        public class Coalesce : MultipleBase<object, object>
        {
            public Coalesce()
            {
            }

            public Coalesce(Coalesce source) : base(source)
            {
            }

            public override int Precedence => 45;

            public override IExpression<object> Clone()
            {
                return new Coalesce(this);
            }

            protected override string PrefixString => "COALESCE(";

            protected override string OperatorString => ", ";

            protected override string PostfixString => ")";
        }

        #endregion

        #region Maximum

        /// <summary>
        /// Renders as MAX(...) but keeps rank 25. Additive and lower-ranked grouped operands get
        /// parentheses, while multiplicative and unary ones do not.
        /// </summary>
        public class Maximum : MultipleBase<object, object>
        {
            public Maximum()
            {
            }

            public Maximum(Maximum source) : base(source)
            {
            }

            public override int Precedence => 25;

            public override IExpression<object> Clone()
            {
                return new Maximum(this);
            }

            protected override string PrefixString => "MAX(";

            protected override string OperatorString => ", ";

            protected override string PostfixString => ")";
        }

        #endregion

        #region Literal

        /// <summary>
        /// Leaf holding a constant of TValue; the implicit conversion on Base creates these from
        /// plain values.
        /// </summary>
        public class Literal<TValue> : Base<TValue>, ILiteral
        {
            /// <summary>
            /// One shared instance per TValue holding default(TValue), for example 0 for int and
            /// null for reference types. Value has a public setter, so a change to it is seen by
            /// every user of this instance.
            /// </summary>
            public static readonly Literal<TValue> Default = new Literal<TValue>(default(TValue));

            public Literal()
            {
            }

            public Literal(TValue value)
            {
                Value = value;
            }

            public Literal(Literal<TValue> source)
            {
                Value = source.Value;
            }

            public TValue Value { get; set; }

            /// <summary>
            /// Strings are quoted with embedded quotes doubled: the value He said "hi" prints as
            /// "He said ""hi""". The string test must come before the IEnumerable test, because a
            /// string is itself a sequence of chars and would otherwise print as a bracketed char
            /// list.
            /// </summary>
            public override string ToString()
            {
                if (Value is string str)
                    return "\"" + str.Replace("\"", "\"\"") + "\"";
                // Other sequences print in square brackets with string elements quoted, for
                // example [1, 2, "x"]. A null Value falls through to the last line and prints as
                // null.
                if (Value is IEnumerable enumerable)
                {
                    return "[" + String.Join(", ", enumerable.Cast<object>().Select(x => x is string ? "\"" + ((string)x).Replace("\"", "\"\"") + "\"" : x).ToArray()) + "]";
                }
                return ((object)Value ?? "null").ToString();
            }

            public override IExpression<TValue> Clone()
            {
                return new Literal<TValue>(this);
            }

            /// <summary>
            /// A literal has no children, so equality rests on the runtime type and Value alone.
            /// </summary>
            protected override IEnumerable<IExpression> Dependencies => NoDependencies;
            object ILiteral.Value => Value;
            /// <summary>
            /// Hash of the value, or 0 for null, so two literals holding null get equal hashes.
            /// </summary>
            protected override int GetHashCode_Other() => Value != null ? Value.GetHashCode() : 0;
            /// <summary>
            /// Uses object.Equals on the values, so collection values compare by their own Equals,
            /// which for arrays and List&lt;T&gt; is reference identity. Two literals holding
            /// separate but identical arrays are therefore unequal. The cast is safe because
            /// Base.Equals has already matched the runtime types.
            /// </summary>
            protected override bool Equals_Other(Base<TValue> obj) => Equals(Value, ((Literal<TValue>)obj).Value);
        }

        #endregion

        #region NewObject

        /// <summary>
        /// Node that builds an anonymous object from name/value pairs, printed as new { A = x, B =
        /// y }. The values of the pairs are its children.
        /// </summary>
        public class NewObject : Base<object>
        {
            #region Inner types

            #region Property

            /// <summary>
            /// Name/value pair inside NewObject. The name handling, including its part of equality
            /// and hashing, comes from NamedObjectBase.
            /// </summary>
            public class Property : NamedObjectBase
            {
                public Property()
                {
                }

                public Property(string name, IExpression<object> value) : base(name)
                {
                    Value = value;
                }

                /// <summary>
                /// Copies the name through the base and takes the source's Value node by reference.
                /// A copied pair and its source therefore share the same value node.
                /// </summary>
                public Property(Property source) : base(source)
                {
                    Value = source.Value;
                }
            
                public IExpression<object> Value { get; set; }

                /// <summary>
                /// Prints Name = value. A null value leaves nothing after the equals sign.
                /// </summary>
                public override string ToString() => Name + " = " + Value?.ToString();
                public override bool Equals(INamedObject obj) => base.Equals(obj) && Equals(Value, ((Property)obj).Value);
                /// <summary>
                /// Combines the base hash with the value's hash, using 0 for a null value, matching
                /// the value check in Equals.
                /// </summary>
                public override int GetHashCode() => base.GetHashCode() ^ (Value?.GetHashCode() ?? 0);
            }

            #endregion

            #endregion

            public NewObject()
            {
                Properties = new List<Property>();
            }

            public NewObject(NewObject source) : base(source)
            {
                // Each pair is copied into a new Property, so the copy's list can change on its
                // own. The value nodes inside are shared, as the Property copy constructor takes
                // them by reference.
                Properties = source.Properties.Select(p => new Property(p)).ToList();
            }

            public IList<Property> Properties { get; set; }

            public override string ToString()
            {
                // Joins the pairs' text with commas inside new { }. An empty list prints as new {
                // } with two spaces.
                return "new { " + String.Join(", ", Properties.Select(p => p.ToString()).ToArray()) + " }";
            }

            public override IExpression<object> Clone() => new NewObject(this);

            /// <summary>
            /// Only non-null values count as children, taken in list order.
            /// </summary>
            protected override IEnumerable<IExpression> Dependencies => Properties.Where(p => p.Value != null).Select(p => p.Value);

            /// <summary>
            /// Compares the pairs sorted by Name, so pair order does not matter at this step. By
            /// the time this runs, Base.Equals has already compared the non-null values in list
            /// order.
            /// </summary>
            protected override bool Equals_Other(Base<object> obj)
            {
                var n = obj as NewObject;
                if (n is null) return false;
                return Properties.OrderBy(p => p.Name).SequenceEqual(n.Properties.OrderBy(p => p.Name));
            }

            protected override int GetHashCode_Other() => Properties.GetCollectionHashCode();
            
        }

        #endregion

        #region NewArray

        /// <summary>
        /// Array literal of object elements, drawn with new[] { and } as prefix and postfix. At
        /// rank 50 it prints without parentheses inside any other grouped node.
        /// </summary>
        public class NewArray : MultipleBase<object, IEnumerable>, INewArray
        {
            public NewArray()
            {
            }

            public NewArray(NewArray source) : base(source)
            {
            }

            public override int Precedence => 50;

            protected override string PrefixString => "new[] { ";

            protected override string OperatorString => ", ";

            protected override string PostfixString => " }";

            public override IExpression<IEnumerable> Clone() => new NewArray(this);
        }

        /// <summary>
        /// Typed array literal: elements must produce T and the result is IEnumerable&lt;T&gt;.
        /// Untyped operands are adapted by AddOperand as in MultipleBase.
        /// </summary>
        public class NewArray<T> : MultipleBase<T, IEnumerable<T>>, INewArray
        {
            public NewArray()
            {
            }

            public NewArray(NewArray<T> source) : base(source)
            {
            }

            public override int Precedence => 50;

            protected override string PrefixString => "new[] { ";

            protected override string OperatorString => ", ";

            protected override string PostfixString => " }";

            public override IExpression<IEnumerable<T>> Clone() => new NewArray<T>(this);
        }

        #endregion

        #region UnaryBase

        /// <summary>
        /// Base for single-operand nodes. The rank is fixed at 40 and cannot be overridden, so a
        /// unary node prints without parentheses under arithmetic or logical operators but gets
        /// them inside COALESCE (45) or an array literal (50).
        /// </summary>
        public abstract class UnaryBase<TOperand, TResult> : Base<TResult>, IGrouped, IUnary<TOperand>
        {
            public UnaryBase()
            {
            }

            public UnaryBase(IExpression<TOperand> operand)
            {
                Operand = operand;
            }

            public UnaryBase(UnaryBase<TOperand, TResult> source)
            {
                // The operand goes through IfNotNullClone; subclasses copy their own settings
                // after this base constructor returns.
                Operand = source.Operand.IfNotNullClone();
            }

            public IExpression<TOperand> Operand { get; set; }
            [Browsable(false)]
            public int Precedence => 40;

            IExpression IUnary.Operand
            {
                get => Operand;
                set => Operand = (IExpression<TOperand>)value;
            }

            /// <summary>
            /// One-element child list, holding null while the operand is unset.
            /// </summary>
            protected override IEnumerable<IExpression> Dependencies => new IExpression<TOperand>[] { Operand };

            /// <summary>
            /// Settings that subclasses add are left out of equality unless the subclass overrides
            /// these two members. DateTimePart and DatePart override them. The rounding nodes,
            /// Convert and the TimeSpan nodes do not.
            /// </summary>
            protected override bool Equals_Other(Base<TResult> obj) => true;

            protected override int GetHashCode_Other() => 0;
        }

        #endregion

        #region Minus

        /// <summary>
        /// Arithmetic negation over an object operand; the unary - operator on Base builds it.
        /// </summary>
        public class Minus : UnaryBase<object, object>
        {
            public Minus()
            {
            }

            public Minus(IExpression<object> operand) : base(operand)
            {
            }

            public Minus(Minus source) : base(source)
            {
            }

            public override IExpression<object> Clone()
            {
                return new Minus(this);
            }

            /// <summary>
            /// Prints the operand text with a leading minus sign; an unset operand prints as a lone
            /// minus.
            /// </summary>
            public override string ToString()
            {
                return "-" + Operand?.ToString();
            }
        }

        #endregion

        #region Plus

        /// <summary>
        /// Unary plus over an object operand. It has no operand constructor, so the operand is
        /// assigned after construction.
        /// </summary>
        public class Plus : UnaryBase<object, object>
        {
            public Plus()
            {
            }

            public Plus(Plus source) : base(source)
            {
            }

            public override IExpression<object> Clone()
            {
                return new Plus(this);
            }
        }

        #endregion

        #region Abs

        /// <summary>
        /// Absolute value, printed as ABS(x).
        /// </summary>
        public class Abs : UnaryBase<object, object>
        {
            public Abs()
            {
            }

            public Abs(IExpression<object> operand) : base(operand)
            {
            }

            public Abs(Abs source) : base(source)
            {
            }

            public override IExpression<object> Clone()
            {
                return new Abs(this);
            }

            public override string ToString()
            {
                return "ABS(" + Operand?.ToString() + ")";
            }
        }

        #endregion

        #region Round

        /// <summary>
        /// Rounding node printed as ROUND(x, n), with Decimals as a plain int rather than a child
        /// node. Example: Decimals 2 over x prints ROUND(x, 2).
        /// </summary>
        public class Round : UnaryBase<object, object>
        {
            public Round()
            {
            }

            public Round(IExpression<object> operand, int decimals) : base(operand)
            {
                Decimals = decimals;
            }

            public Round(Round source) : base(source)
            {
                Decimals = source.Decimals;
            }

            public int Decimals { get; set; }

            public override IExpression<object> Clone()
            {
                return new Round(this);
            }

            public override string ToString()
            {
                return "ROUND(" + Operand?.ToString() + ", " + Decimals.ToString() + ")";
            }
        }

        #endregion

        #region Truncate

        /// <summary>
        /// Truncation node printed as TRUNC(x, n). Decimals is plain data and is copied by the copy
        /// constructor.
        /// </summary>
        public class Truncate : UnaryBase<object, object>
        {
            public Truncate()
            {
            }

            public Truncate(IExpression<object> operand, int decimals) : base(operand)
            {
                Decimals = decimals;
            }

            public Truncate(Truncate source) : base(source)
            {
                Decimals = source.Decimals;
            }

            public int Decimals { get; set; }

            public override IExpression<object> Clone()
            {
                return new Truncate(this);
            }

            public override string ToString()
            {
                return "TRUNC(" + Operand?.ToString() + ", " + Decimals.ToString() + ")";
            }
        }

        #endregion

        #region Floor

        /// <summary>
        /// Floor node printed as FLOOR(x, n). Decimals is plain data and is copied by the copy
        /// constructor.
        /// </summary>
        public class Floor : UnaryBase<object, object>
        {
            public Floor()
            {
            }

            public Floor(IExpression<object> operand, int decimals) : base(operand)
            {
                Decimals = decimals;
            }

            public Floor(Floor source) : base(source)
            {
                Decimals = source.Decimals;
            }

            public int Decimals { get; set; }

            public override IExpression<object> Clone()
            {
                return new Floor(this);
            }

            public override string ToString()
            {
                return "FLOOR(" + Operand?.ToString() + ", " + Decimals.ToString() + ")";
            }
        }

        #endregion

        #region Not

        /// <summary>
        /// Logical negation. The ! operator builds it, and it is also the outer node of every !=
        /// built by the operators.
        /// </summary>
        public class Not : UnaryBase<bool, bool>
        {
            public Not()
            {
            }

            public Not(IExpression<bool> operand) : base(operand)
            {
            }

            public Not(Not source) : base(source)
            {
            }

            public override IExpression<bool> Clone()
            {
                return new Not(this);
            }

            /// <summary>
            /// Prints NOT followed by a space and the operand text.
            /// </summary>
            public override string ToString()
            {
                return "NOT " + Operand?.ToString();
            }
        }

        #endregion

        #region Convert

        /// <summary>
        /// Conversion contract: a single operand plus a NullOnFailure flag carried with the node.
        /// </summary>
        public interface IConvert : IUnary, IExpression
        {
            bool NullOnFailure { get; set; }
        }

        /// <summary>
        /// Marks nodes that carry a NullOnFailure flag; DefaultValue gives true as its default for
        /// property grids.
        /// </summary>
        public interface IUnreliableExpression : IExpression
        {
            [DefaultValue(true)]
            bool NullOnFailure { get; set; }
        }

        /// <summary>
        /// Explicit conversion of an object operand to TResult. NullOnFailure defaults to true in
        /// both the parameterless and the operand constructors and is copied by the copy
        /// constructor. It does not affect equality, which UnaryBase decides from the operand
        /// alone.
        /// </summary>
        public class Convert<TResult> : UnaryBase<object, TResult>, IUnreliableExpression, IConvert
        {
            public Convert()
            {
                NullOnFailure = true;
            }

            public Convert(IExpression<object> operand, bool nullOnFailure = true) : base(operand)
            {
                NullOnFailure = nullOnFailure;
            }

            public Convert(Convert<TResult> source) : base(source)
            {
                NullOnFailure = source.NullOnFailure;
            }

            [DefaultValue(true)]
            public bool NullOnFailure { get; set; }

            /// <summary>
            /// Prints a C-style cast using the CLR type name: Convert&lt;int&gt; over x prints
            /// (Int32)x. Convert&lt;DateTime?&gt; prints (Nullable`1)x, because Type.Name omits
            /// generic arguments.
            /// </summary>
            public override string ToString()
            {
                return "(" + typeof(TResult).Name + ")" + Operand?.ToString();
            }

            public override IExpression<TResult> Clone()
            {
                return new Convert<TResult>(this);
            }
        }

        #endregion

        #region CastImplicit

        /// <summary>
        /// Type adapter that presents an object-typed node as TResult. The operator helpers insert
        /// it, and so does CollectionBase&lt;T, TResult&gt;. It prints only its operand, so
        /// adapters do not show in text. They are still real nodes: an adapted tree is not equal to
        /// the same tree without the adapter.
        /// </summary>
        public class CastImplicit<TResult> : UnaryBase<object, TResult>, ICastImplicit
        {
            public CastImplicit()
            {
            }

            public CastImplicit(IExpression<object> operand) : base(operand)
            {
            }

            public CastImplicit(CastImplicit<TResult> source) : base(source)
            {
            }

            public override string ToString()
            {
                return Operand != null ? Operand.ToString() : "";
            }

            public override IExpression<TResult> Clone()
            {
                return new CastImplicit<TResult>(this);
            }
        }

        #endregion

        #region GetType

        /// <summary>
        /// Yields the operand's runtime Type, printed as x.GetType().
        /// </summary>
        public class GetType : UnaryBase<object, Type>
        {
            public const string TypeProperty = "_Type";

            public GetType()
            {
            }

            public GetType(IExpression<object> operand) : base(operand)
            {
            }

            public GetType(GetType source) : base(source)
            {
            }

            /// <summary>
            /// Calls ToString on Operand without a null check, so the operand must be set before
            /// printing.
            /// </summary>
            public override string ToString()
            {
                return Operand.ToString() + ".GetType()";
            }

            public override IExpression<Type> Clone()
            {
                return new GetType(this);
            }
        }

        #endregion

        #region ToString

        /// <summary>
        /// C# forbids a member named like its enclosing type, so the class named ToString cannot
        /// declare a ToString method. This abstract base holds that override and the Format child,
        /// and the ToString class adds only constructors and Clone.
        /// </summary>
        public abstract class ToStringShimForToStringOverride : UnaryBase<object, string>
        {
            public ToStringShimForToStringOverride()
            {
            }

            public ToStringShimForToStringOverride(IExpression<object> operand, IExpression<string> format) : base(operand)
            {
                Format = format;
            }

            public ToStringShimForToStringOverride(ToStringShimForToStringOverride source) : base(source)
            {
                CloneHelper<ToStringShimForToStringOverride>.MemberwiseCopy(source, this, false, null, false);
            }

            /// <summary>
            /// Format node. When it is null, the printed text shows empty parentheses.
            /// </summary>
            public IExpression<string> Format { get; set; }

            public override string ToString()
            {
                // Text form is x.ToString(format), with the operand rendered through
                // ToStringGroupParenthesized.
                return $"{Operand.ToStringGroupParenthesized()}.ToString({Format})";
            }

            /// <summary>
            /// Children are the operand followed by Format, so two such nodes must match in both,
            /// in that order, to be equal.
            /// </summary>
            protected override IEnumerable<IExpression> Dependencies => base.Dependencies.Concat(new IExpression<string>[] { Format });
        }

        /// <summary>
        /// Concrete formatting node; its text form and its Format child come from the base class.
        /// </summary>
        public class ToString : ToStringShimForToStringOverride
        {
            public ToString()
            {
            }

            public ToString(IExpression<object> operand, IExpression<string> format) : base(operand, format)
            {
            }

            public ToString(ToString source) : base(source)
            {
            }

            public override IExpression<string> Clone() => new ToString(this);
        }

        #endregion

        #region LambdaVariable

        /// <summary>
        /// Named leaf printed as its bare name. It has no children, and equality compares Name.
        /// </summary>
        public class LambdaVariable : Expr.Base<object>
        {
            public LambdaVariable()
            {
            }

            public LambdaVariable(string name)
            {
                Name = name;
            }

            public LambdaVariable(LambdaVariable source)
            {
                Name = source.Name;
            }

            public string Name { get; set; }

            public override string ToString()
            {
                return Name;
            }

            public override IExpression<object> Clone()
            {
                return new LambdaVariable(this);
            }

            protected override IEnumerable<IExpression> Dependencies => NoDependencies;

            protected override bool Equals_Other(Base<object> obj)
            {
                return Name == ((LambdaVariable)obj).Name;
            }

            /// <summary>
            /// Calls GetHashCode on Name directly, so Name must be non-null before the node is
            /// hashed.
            /// </summary>
            protected override int GetHashCode_Other()
            {
                return Name.GetHashCode();
            }
        }

        #endregion

        #region NamedParameter

        /// <summary>
        /// Named leaf, distinct in type from LambdaVariable, so nodes of the two kinds with the
        /// same name are never equal. Hashing calls Name.GetHashCode directly and needs a non-null
        /// Name.
        /// </summary>
        public class NamedParameter : Expr.Base<object>
        {
            public NamedParameter()
            {
            }

            public NamedParameter(string name)
            {
                Name = name;
            }

            public NamedParameter(NamedParameter source)
            {
                Name = source.Name;
            }

            public string Name { get; set; }

            public override string ToString()
            {
                return Name;
            }

            public override IExpression<object> Clone()
            {
                return new NamedParameter(this);
            }

            protected override IEnumerable<IExpression> Dependencies => NoDependencies;

            protected override int GetHashCode_Other() => Name.GetHashCode();

            protected override bool Equals_Other(Base<object> obj)
            {
                return Name == ((NamedParameter)obj).Name;
            }
        }

        #endregion

        #region Property

        /// <summary>
        /// Member access: Object is the node the path starts from, and Path lists member names from
        /// the outermost to the innermost.
        /// </summary>
        public interface IProperty : IExpression
        {
            IExpression Object { get; }
            IList<String> Path { get; }
        }

        /// <summary>
        /// Untyped member access printed as obj.A.B. The object node is the only child; Path is
        /// plain data compared in Equals_Other.
        /// </summary>
        public class Property : Base<object>, IProperty
        {
            public Property()
            {
                Path = new List<String>();
            }

            /// <summary>
            /// Appends the given names in order. Passing none leaves an empty path.
            /// </summary>
            public Property(IExpression<object> obj, params string[] path)
                : this()
            {
                Object = obj;
                foreach (var pathString in path)
                    Path.Add(pathString);
            }

            /// <summary>
            /// Builds the path from reflected properties in the given order, skipping any property
            /// declared on Nullable&lt;T&gt;, such as Value or HasValue. Example: passing Date,
            /// then Value of Nullable&lt;DateTime&gt;, then Year records [Date, Year].
            /// </summary>
            public Property(IExpression<object> obj, params PropertyInfo[] path)
                : this()
            {
                Object = obj;
                foreach (var property in path)
                {
                    if (property.DeclaringType.IsGenericType && property.DeclaringType.GetGenericTypeDefinition() == typeof(Nullable<>))
                    {
                        continue;
                    }

                    Path.Add(property.Name);
                }
            }

            /// <summary>
            /// Takes Object through IfNotNullClone and makes a fresh copy of the path list, so
            /// editing the copy's path leaves the source alone.
            /// </summary>
            public Property(Property source)
            {
                Object = source.Object.IfNotNullClone();
                Path = source.Path.ToList();
            }

            public IExpression<object> Object { get; set; }
            public IList<string> Path { get; set; }

            public override string ToString()
            {
                // Joins the path with dots after the rendered object. An empty path leaves a
                // trailing dot.
                return string.Format("{0}.{1}", Object.ToStringGroupParenthesized(), string.Join(".", Path.ToArray()));
            }

            public override IExpression<object> Clone()
            {
                return new Property(this);
            }

            protected override IEnumerable<IExpression> Dependencies => new IExpression[] { Object };

            IExpression IProperty.Object => Object;

            /// <summary>
            /// Hash and equality use the path in order. The object node is already covered by
            /// Dependencies in Base.
            /// </summary>
            protected override int GetHashCode_Other()
            {
                return Path.GetCollectionHashCode();
            }

            protected override bool Equals_Other(Base<object> obj)
            {
                var prop = obj as Property;
                if (prop is null) return false;
                return Path.SequenceEqual(prop.Path);
            }
        }

        /// <summary>
        /// Typed member access whose path is read from a lambda such as o =&gt; o.Customer.Name.
        /// The compiler checks the member names when the lambda is written.
        /// </summary>
        public class Property<TObject, TResult> : Base<TResult>, IProperty<TResult>
        {
            public Property()
            {
                Path = new List<String>();
            }

            /// <summary>
            /// Walks the lambda body from the last member back to the parameter, inserting each
            /// name at the front so Path ends up root-first. Example: o =&gt;
            /// o.Customer.Address.City gives City, then Address, then Customer, leaving [Customer,
            /// Address, City]. The walk stops at o, which is not a member access.
            /// </summary>
            public Property(IExpression<TObject> obj, Expression<Func<TObject, TResult>> propertyPath)
                : this()
            {
                Object = obj;
                System.Linq.Expressions.Expression body = propertyPath.Body;
                while (true)
                {
                    // A conversion such as the boxing in o => (object)o.Age arrives as a
                    // UnaryExpression and is stepped over.
                    var asUnary = body as UnaryExpression;
                    if (asUnary != null)
                    {
                        body = asUnary.Operand;
                    }

                    var asMethodCall = body as MethodCallExpression;
                    // An indexer call adds its argument's text as a path segment: o =>
                    // o.Values["Color"] gives [Values, Color]. The argument must be a constant in
                    // the lambda. A captured variable arrives as a member access, and the
                    // ConstantExpression cast then throws InvalidCastException.
                    if (asMethodCall != null && asMethodCall.Method.Name == "get_Item")
                    {
                        var pathString = ((ConstantExpression)asMethodCall.Arguments[0]).Value.ToString();
                        Path.Insert(0, pathString);
                        body = asMethodCall.Object;
                        continue;
                    }

                    var asMember = body as MemberExpression;
                    if (asMember == null) break;

                    // The member must be a property; a field access makes this cast throw
                    // InvalidCastException. Members declared on Nullable<T>, such as Value, are
                    // stepped over without adding a segment, so o => o.Date.Value gives [Date].
                    var property = (PropertyInfo)asMember.Member;
                    if (!property.DeclaringType.IsGenericType || property.DeclaringType.GetGenericTypeDefinition() != typeof(Nullable<>))
                        Path.Insert(0, property.Name);
                    body = asMember.Expression;
                    continue;
                }
            }

            /// <summary>
            /// Takes Object through IfNotNullClone and copies the path into a new list.
            /// </summary>
            public Property(Property<TObject, TResult> source)
            {
                Object = source.Object.IfNotNullClone();
                Path = source.Path.ToList();
            }

            public IExpression<TObject> Object { get; set; }
            public IList<string> Path { get; set; }

            public override string ToString()
            {
                return string.Format("{0}.{1}", Object.ToStringGroupParenthesized(), string.Join(".", Path.ToArray()));
            }

            public override IExpression<TResult> Clone()
            {
                return new Property<TObject, TResult>(this);
            }

            protected override IEnumerable<IExpression> Dependencies => new IExpression[] { Object };

            IExpression IProperty.Object => Object;

            protected override int GetHashCode_Other()
            {
                return Path.GetCollectionHashCode();
            }

            /// <summary>
            /// Compares paths in order. The object node was already compared as the only child by
            /// Base.Equals.
            /// </summary>
            protected override bool Equals_Other(Base<TResult> obj)
            {
                var prop = obj as Property<TObject, TResult>;
                if (prop is null) return false;
                return Path.SequenceEqual(prop.Path);
            }
        }

        #endregion

        #region ElementAt

        /// <summary>
        /// Indexing into a collection, printed as source[index]. Its children are the source and
        /// then the index.
        /// </summary>
        public class ElementAt : CollectionBase<object>
        {
            public ElementAt()
            {
            }

            public ElementAt(IExpression<IEnumerable> source, IExpression<int> index) : base(source)
            {
                Index = index;
            }

            public ElementAt(ElementAt source) : base(source)
            {
                CloneHelper<ElementAt>.MemberwiseCopy(source, this, false, null, false);
            }

            public IExpression<int> Index { get; set; }

            public override string ToString()
            {
                return $"{Source.ToStringGroupParenthesized()}[{Index}]";
            }

            public override IExpression<object> Clone()
            {
                return new ElementAt(this);
            }

            protected override void AddDependencies(ICollection<IExpression> dependencies) => dependencies.Add(Index);

            protected override int GetHashCode_Other() => 0;

            protected override bool Equals_Other(Base<object> obj) => true;
        }

        #endregion

        #region ICollection

        /// <summary>
        /// Node working on a source sequence, exposed untyped so that collection nodes of either
        /// generic shape can be handled alike.
        /// </summary>
        public interface ICollection : IExpression
        {
            IExpression<IEnumerable> Source { get; set; }
        }

        /// <summary>
        /// Base for nodes over an untyped sequence. Dependencies is sealed: it always starts with
        /// Source, followed by whatever the subclass appends in AddDependencies, so children keep a
        /// fixed layout for equality.
        /// </summary>
        public abstract class CollectionBase<TResult> : Base<TResult>, ICollection
        {
            public CollectionBase()
            {
            }

            public CollectionBase(IExpression<IEnumerable> source)
            {
                Source = source;
            }

            public CollectionBase(CollectionBase<TResult> source)
            {
                Source = source.Source.IfNotNullClone();
            }

            public IExpression<IEnumerable> Source { get; set; }

            protected override sealed IEnumerable<IExpression> Dependencies
            {
                get
                {
                    var res = new List<IExpression> { Source };
                    AddDependencies(res);
                    return res;
                }
            }

            protected abstract void AddDependencies(ICollection<IExpression> dependencies);
        }

        /// <summary>
        /// Same child layout for a typed IEnumerable&lt;T&gt; source.
        /// </summary>
        public abstract class CollectionBase<T, TResult> : Base<TResult>, ICollection
        {
            public CollectionBase()
            {
            }

            public CollectionBase(IExpression<IEnumerable<T>> source)
            {
                Source = source;
            }

            public CollectionBase(CollectionBase<T, TResult> source)
            {
                Source = source.Source.IfNotNullClone();
            }

            public IExpression<IEnumerable<T>> Source { get; set; }

            IExpression<IEnumerable> ICollection.Source
            {
                get => Source;
                // Anything assigned through the untyped interface is wrapped in
                // CastImplicit<IEnumerable<T>>, even when it already has the right type. Reading
                // Source back returns the adapter, not the assigned instance.
                set => Source = new CastImplicit<IEnumerable<T>>(value);
            }

            protected override sealed IEnumerable<IExpression> Dependencies
            {
                get
                {
                    var res = new List<IExpression> { Source };
                    AddDependencies(res);
                    return res;
                }
            }

            protected abstract void AddDependencies(ICollection<IExpression> dependencies);
        }

        #endregion

        #region ICollectionConcat

        public interface ICollectionConcat : ICollection
        {
            IExpression<IEnumerable> Collection { get; }
        }

        /// <summary>
        /// Appends a second sequence, printed as source.Concat(other). Collection is both a child
        /// and compared in Equals_Other.
        /// </summary>
        public class CollectionConcat : CollectionBase<IEnumerable>, ICollectionConcat
        {
            public CollectionConcat()
            {
            }

            public CollectionConcat(IExpression<IEnumerable> source, IExpression<IEnumerable> collection) : base(source)
            {
                Collection = collection;
            }

            public CollectionConcat(CollectionConcat source) : base(source)
            {
                CloneHelper<CollectionConcat>.MemberwiseCopy(source, this, false, null, false);
            }

            public IExpression<IEnumerable> Collection { get; set; }

            public override IExpression<IEnumerable> Clone() => new CollectionConcat(this);

            public override string ToString() => Source?.ToString() + ".Concat(" + Collection?.ToString() + ")";

            protected override void AddDependencies(ICollection<IExpression> dependencies) => dependencies.Add(Collection);

            protected override bool Equals_Other(Base<IEnumerable> obj) => Equals(Collection, (obj as CollectionConcat)?.Collection);

            /// <summary>
            /// Calls Collection.GetHashCode directly, so Collection must be set before the node is
            /// hashed.
            /// </summary>
            protected override int GetHashCode_Other() => Collection.GetHashCode();
        }

        /// <summary>
        /// Typed concatenation of two IEnumerable&lt;T&gt; nodes. Hashing needs a non-null
        /// Collection, as in the untyped version.
        /// </summary>
        public class CollectionConcat<T> : CollectionBase<T, IEnumerable<T>>, ICollectionConcat
        {
            public CollectionConcat()
            {
            }

            public CollectionConcat(IExpression<IEnumerable<T>> source, IExpression<IEnumerable<T>> collection) : base(source)
            {
                Collection = collection;
            }

            public CollectionConcat(CollectionConcat<T> source) : base(source)
            {
                CloneHelper<CollectionConcat<T>>.MemberwiseCopy(source, this, false, null, false);
            }

            public IExpression<IEnumerable<T>> Collection { get; set; }

            public override IExpression<IEnumerable<T>> Clone() => new CollectionConcat<T>(this);

            public override string ToString() => Source?.ToString() + ".Concat(" + Collection?.ToString() + ")";

            IExpression<IEnumerable> ICollectionConcat.Collection => Collection;

            protected override void AddDependencies(ICollection<IExpression> dependencies) => dependencies.Add(Collection);

            protected override bool Equals_Other(Base<IEnumerable<T>> obj) => Equals(Collection, (obj as CollectionConcat<T>)?.Collection);

            protected override int GetHashCode_Other() => Collection.GetHashCode();
        }

        #endregion

        #region CollectionContains

        /// <summary>
        /// Membership test, printed as source.Contains(item). It has no data beyond its two
        /// children, so those children decide equality.
        /// </summary>
        public class CollectionContains : CollectionBase<bool>
        {
            public CollectionContains()
            {
            }

            public CollectionContains(IExpression<IEnumerable> source, IExpression<object> item) : base(source)
            {
                Item = item;
            }

            public CollectionContains(CollectionContains source) : base(source)
            {
                Item = source.Item.IfNotNullClone();
            }

            public IExpression<object> Item { get; set; }

            public override string ToString()
            {
                return string.Format("{0}.Contains({1})", Source.ToStringGroupParenthesized(), Item);
            }

            public override IExpression<bool> Clone()
            {
                return new CollectionContains(this);
            }

            protected override void AddDependencies(ICollection<IExpression> dependencies)
            {
                dependencies.Add(Item);
            }

            protected override int GetHashCode_Other()
            {
                return 0;
            }

            protected override bool Equals_Other(Base<bool> obj)
            {
                return true;
            }
        }

        #endregion

        #region Distinct

        /// <summary>
        /// Duplicate removal over an untyped source, printed as source.Distinct(). Only the source
        /// is a child.
        /// </summary>
        public class Distinct : CollectionBase<IEnumerable>, IDistinct
        {
            public Distinct()
            {
            }

            public Distinct(IExpression<IEnumerable> source) : base(source)
            {
            }

            public Distinct(Distinct source) : base(source)
            {
            }

            public override string ToString() => String.Format("{0}.Distinct()", Source.ToStringGroupParenthesized());

            public override IExpression<IEnumerable> Clone() => new Distinct(this);

            protected override void AddDependencies(ICollection<IExpression> dependencies) { }

            protected override int GetHashCode_Other() => 0;

            protected override bool Equals_Other(Base<IEnumerable> obj) => true;
        }

        /// <summary>
        /// Typed result. The source stays an untyped sequence because this class derives from the
        /// single-parameter CollectionBase.
        /// </summary>
        public class Distinct<T> : CollectionBase<IEnumerable<T>>, IDistinct
        {
            public Distinct()
            {
            }

            public Distinct(IExpression<IEnumerable> source) : base(source)
            {
            }

            public Distinct(Distinct<T> source) : base(source)
            {
            }

            public override string ToString() => String.Format("{0}.Distinct()", Source.ToStringGroupParenthesized());

            public override IExpression<IEnumerable<T>> Clone() => new Distinct<T>(this);

            protected override void AddDependencies(ICollection<IExpression> dependencies) { }

            protected override int GetHashCode_Other() => 0;

            protected override bool Equals_Other(Base<IEnumerable<T>> obj) => true;
        }

        #endregion

        #region IteratedCollectionBase

        /// <summary>
        /// Collection node with a lambda. VariableName is the parameter name shown in the printed
        /// form, for example the x in Where(x =&gt; ...).
        /// </summary>
        public interface IIteratedCollection : ICollection
        {
            String VariableName { get; set; }
        }

        /// <summary>
        /// Adds VariableName to equality, so the same predicate written with x and with y gives
        /// unequal nodes. Subclasses put their lambda body in AddDependencies and any further data
        /// in the two abstract hooks.
        /// </summary>
        public abstract class IteratedCollectionBase<TResult> : CollectionBase<TResult>, IIteratedCollection
        {
            public IteratedCollectionBase()
            {
            }

            public IteratedCollectionBase(IExpression<IEnumerable> source, string variableName) : base(source)
            {
                VariableName = variableName;
            }

            public IteratedCollectionBase(IteratedCollectionBase<TResult> source) : base(source)
            {
                VariableName = source.VariableName;
            }

            public string VariableName { get; set; }

            protected override bool Equals_Other(Base<TResult> obj)
            {
                // The cast is safe because Base.Equals has already required identical runtime
                // types.
                var x = (IteratedCollectionBase<TResult>)obj;
                return x.VariableName == VariableName && Equals_IteratedCollection(x);
            }

            protected abstract bool Equals_IteratedCollection(IteratedCollectionBase<TResult> iteratedCollection);

            /// <summary>
            /// A null VariableName hashes as the empty string instead of throwing.
            /// </summary>
            protected override int GetHashCode_Other() => (VariableName ?? "").GetHashCode() ^ GetHashCode_IteratedCollection();

            protected abstract int GetHashCode_IteratedCollection();
        }

        #endregion

        #region GlobalVariable

        /// <summary>
        /// Named leaf printed as its bare name and compared by Name.
        /// </summary>
        public class GlobalVariable : Base<object>
        {
            public GlobalVariable()
            {
            }

            public GlobalVariable(String name)
            {
                Name = name;
            }

            public GlobalVariable(GlobalVariable source) : base(source)
            {
                Name = source.Name;
            }

            public String Name { get; set; }

            public override string ToString() => Name;

            public override IExpression<object> Clone() => new GlobalVariable(this);

            protected override IEnumerable<IExpression> Dependencies => NoDependencies;

            /// <summary>
            /// Calls GetHashCode on Name directly, so a null Name throws here.
            /// </summary>
            protected override int GetHashCode_Other() => Name.GetHashCode();

            protected override bool Equals_Other(Base<object> obj) => Name == ((GlobalVariable)obj).Name;
        }

        #endregion

        #region ICollectionSelect

        /// <summary>
        /// Projection over a sequence. Selector is exposed untyped so that both Select shapes can
        /// be read alike.
        /// </summary>
        public interface ISelect : IIteratedCollection
        {
            IExpression Selector { get; }
        }

        /// <summary>
        /// Projection printed as source.Select(x =&gt; selector). The selector is the child after
        /// the source, and VariableName supplies the parameter text.
        /// </summary>
        public class Select : IteratedCollectionBase<IEnumerable>, ISelect
        {
            public Select()
            {
            }

            public Select(IExpression<IEnumerable> source, string variableName, IExpression<object> selector) : base(source, variableName)
            {
                Selector = selector;
            }

            public Select(Select source) : base(source)
            {
                Selector = source.Selector.IfNotNullClone();
            }

            public IExpression<object> Selector { get; set; }

            public override string ToString()
            {
                return string.Format("{0}.Select({1} => {2})", Source.ToStringGroupParenthesized(), VariableName, Selector);
            }

            public override IExpression<IEnumerable> Clone() => new Select(this);

            IExpression ISelect.Selector => Selector;

            protected override void AddDependencies(ICollection<IExpression> dependencies)
            {
                dependencies.Add(Selector);
            }

            protected override int GetHashCode_IteratedCollection() => 0;

            protected override bool Equals_IteratedCollection(IteratedCollectionBase<IEnumerable> iteratedCollection) => true;
        }

        /// <summary>
        /// Typed projection whose selector produces TResult and whose result is
        /// IEnumerable&lt;TResult&gt;.
        /// </summary>
        public class Select<TResult> : IteratedCollectionBase<IEnumerable<TResult>>, ISelect
        {
            public Select()
            {
            }

            public Select(IExpression<IEnumerable> source, string variableName, IExpression<TResult> selector) : base(source, variableName)
            {
                Selector = selector;
            }

            public Select(Select<TResult> source) : base(source)
            {
                Selector = source.Selector.IfNotNullClone();
            }

            public IExpression<TResult> Selector { get; set; }

            public override string ToString()
            {
                return string.Format("{0}.Select({1} => {2})", Source.ToStringGroupParenthesized(), VariableName, Selector);
            }

            public override IExpression<IEnumerable<TResult>> Clone() => new Select<TResult>(this);

            IExpression ISelect.Selector => Selector;

            protected override void AddDependencies(ICollection<IExpression> dependencies)
            {
                dependencies.Add(Selector);
            }

            protected override int GetHashCode_IteratedCollection() => 0;

            protected override bool Equals_IteratedCollection(IteratedCollectionBase<IEnumerable<TResult>> iteratedCollection) => true;
        }

        #endregion

        #region ICollectionWhere

        /// <summary>
        /// Filter over a sequence with a bool predicate.
        /// </summary>
        public interface IWhere : IIteratedCollection
        {
            IExpression<bool> Predicate { get; set; }
        }

        /// <summary>
        /// Filter printed as source.Where(x =&gt; predicate). DisplayName shows Predicate as Filter
        /// in property grids.
        /// </summary>
        public class Where : IteratedCollectionBase<IEnumerable>, IWhere
        {
            public Where()
            {
            }

            public Where(IExpression<IEnumerable> source, string variableName, IExpression<bool> predicate) : base(source, variableName)
            {
                Predicate = predicate;
            }

            public Where(Where source) : base(source)
            {
                Predicate = source.Predicate.IfNotNullClone();
            }

            [DisplayName("Filter")]
            public IExpression<bool> Predicate { get; set; }

            public override string ToString()
            {
                return string.Format("{0}.Where({1} => {2})", Source.ToStringGroupParenthesized(), VariableName, Predicate);
            }

            public override IExpression<IEnumerable> Clone() => new Where(this);

            protected override void AddDependencies(ICollection<IExpression> dependencies)
            {
                dependencies.Add(Predicate);
            }

            protected override bool Equals_IteratedCollection(IteratedCollectionBase<IEnumerable> iteratedCollection) => true;

            protected override int GetHashCode_IteratedCollection() => 0;
        }

        /// <summary>
        /// Typed filter that keeps the element type T in its result.
        /// </summary>
        public class Where<T> : IteratedCollectionBase<IEnumerable<T>>, IWhere
        {
            public Where()
            {
            }

            public Where(IExpression<IEnumerable> source, string variableName, IExpression<bool> predicate) : base(source, variableName)
            {
                Predicate = predicate;
            }

            public Where(Where<T> source) : base(source)
            {
                Predicate = source.Predicate.IfNotNullClone();
            }

            [DisplayName("Filter")]
            public IExpression<bool> Predicate { get; set; }

            public override string ToString()
            {
                return string.Format("{0}.Where({1} => {2})", Source.ToStringGroupParenthesized(), VariableName, Predicate);
            }

            public override IExpression<IEnumerable<T>> Clone() => new Where<T>(this);

            protected override void AddDependencies(ICollection<IExpression> dependencies)
            {
                dependencies.Add(Predicate);
            }

            protected override bool Equals_IteratedCollection(IteratedCollectionBase<IEnumerable<T>> iteratedCollection) => true;

            protected override int GetHashCode_IteratedCollection() => 0;
        }

        #endregion

        #region ISelectMany

        /// <summary>
        /// Flattening projection; Selector is exposed untyped.
        /// </summary>
        public interface ISelectMany : IIteratedCollection
        {
            IExpression Selector { get; }
        }

        /// <summary>
        /// Flattening projection whose selector yields a sequence per element, printed as
        /// source.SelectMany(x =&gt; selector).
        /// </summary>
        public class SelectMany : IteratedCollectionBase<IEnumerable>, ISelectMany
        {
            public SelectMany()
            {
            }

            public SelectMany(IExpression<IEnumerable> source, string variableName, IExpression<IEnumerable> selector) : base(source, variableName)
            {
                Selector = selector;
            }

            public SelectMany(SelectMany source) : base(source)
            {
                Selector = source.Selector.IfNotNullClone();
            }

            public IExpression<IEnumerable> Selector { get; set; }

            public override string ToString() => String.Format("{0}.SelectMany({1} => {2})", Source.ToStringGroupParenthesized(), VariableName, Selector);

            public override IExpression<IEnumerable> Clone() => new SelectMany(this);

            IExpression ISelectMany.Selector => Selector;

            protected override void AddDependencies(ICollection<IExpression> dependencies)
            {
                dependencies.Add(Selector);
            }

            protected override int GetHashCode_IteratedCollection() => 0;

            protected override bool Equals_IteratedCollection(IteratedCollectionBase<IEnumerable> iteratedCollection) => true;
        }

        /// <summary>
        /// Typed flattening projection whose selector yields IEnumerable&lt;TResult&gt;.
        /// </summary>
        public class SelectMany<TResult> : IteratedCollectionBase<IEnumerable<TResult>>, ISelectMany
        {
            public SelectMany()
            {
            }

            public SelectMany(IExpression<IEnumerable> source, string variableName, IExpression<IEnumerable<TResult>> selector) : base(source, variableName)
            {
                Selector = selector;
            }

            public SelectMany(SelectMany<TResult> source) : base(source)
            {
                Selector = source.Selector.IfNotNullClone();
            }

            public IExpression<IEnumerable<TResult>> Selector { get; set; }

            public override string ToString() => String.Format("{0}.SelectMany({1} => {2})", Source.ToStringGroupParenthesized(), VariableName, Selector);

            public override IExpression<IEnumerable<TResult>> Clone() => new SelectMany<TResult>(this);

            IExpression ISelectMany.Selector => Selector;

            protected override void AddDependencies(ICollection<IExpression> dependencies)
            {
                dependencies.Add(Selector);
            }

            protected override int GetHashCode_IteratedCollection() => 0;

            protected override bool Equals_IteratedCollection(IteratedCollectionBase<IEnumerable<TResult>> iteratedCollection) => true;
        }

        #endregion

        #region IOrderBy

        /// <summary>
        /// Sort over a sequence by a key, with a direction.
        /// </summary>
        public interface IOrderBy : IIteratedCollection
        {
            IExpression OrderKey { get; }
            Direction Direction { get; set; }
        }

        /// <summary>
        /// Sort printed as source.OrderBy(x =&gt; key), with , DESC appended only for
        /// Direction.Backward. Direction takes part in equality and hashing through the
        /// iterated-collection hooks.
        /// </summary>
        public class OrderBy : IteratedCollectionBase<IEnumerable>, IOrderBy
        {
            public OrderBy()
            {
            }

            /// <summary>
            /// Direction defaults to Forward when omitted.
            /// </summary>
            public OrderBy(IExpression<IEnumerable> source, string variableName, IExpression<IComparable> orderKey, Direction direction = MisaZo.Enums.Direction.Forward) : base(source, variableName)
            {
                OrderKey = orderKey;
                Direction = direction;
            }

            public OrderBy(OrderBy source) : base(source) => CloneHelper<OrderBy>.MemberwiseCopy(source, this, false, null, false);

            public IExpression<IComparable> OrderKey { get; set; }
            public Direction Direction { get; set; }

            public override string ToString()
            {
                return String.Format("{0}.OrderBy({1} => {2}{3})", Source.ToStringGroupParenthesized(), VariableName, OrderKey, Direction == Direction.Backward ? ", DESC" : "");
            }

            public override IExpression<IEnumerable> Clone() => new OrderBy(this);

            IExpression IOrderBy.OrderKey => OrderKey;

            protected override void AddDependencies(ICollection<IExpression> dependencies) => dependencies.Add(OrderKey);

            /// <summary>
            /// The cast is safe because the runtime types were matched by Base.Equals.
            /// </summary>
            protected override bool Equals_IteratedCollection(IteratedCollectionBase<IEnumerable> iteratedCollection) => Direction == ((OrderBy)iteratedCollection).Direction;

            protected override int GetHashCode_IteratedCollection() => Direction.GetHashCode();
        }

        /// <summary>
        /// Typed sort that keeps the element type T in its result; text, equality and hashing match
        /// the untyped version.
        /// </summary>
        public class OrderBy<T> : IteratedCollectionBase<IEnumerable<T>>, IOrderBy
        {
            public OrderBy()
            {
            }

            public OrderBy(IExpression<IEnumerable> source, string variableName, IExpression<IComparable> orderKey, Direction direction = Direction.Forward) : base(source, variableName)
            {
                OrderKey = orderKey;
                Direction = direction;
            }

            public OrderBy(OrderBy<T> source) : base(source) => CloneHelper<OrderBy<T>>.MemberwiseCopy(source, this, false, null, false);

            public IExpression<IComparable> OrderKey { get; set; }
            public Direction Direction { get; set; }

            public override string ToString()
            {
                return String.Format("{0}.OrderBy({1} => {2}{3})", Source.ToStringGroupParenthesized(), VariableName, OrderKey, Direction == Direction.Backward ? ", DESC" : "");
            }

            public override IExpression<IEnumerable<T>> Clone() => new OrderBy<T>(this);

            IExpression IOrderBy.OrderKey => OrderKey;

            protected override void AddDependencies(ICollection<IExpression> dependencies) => dependencies.Add(OrderKey);

            protected override bool Equals_IteratedCollection(IteratedCollectionBase<IEnumerable<T>> iteratedCollection) => Direction == ((OrderBy<T>)iteratedCollection).Direction;

            protected override int GetHashCode_IteratedCollection() => Direction.GetHashCode();
        }

        #endregion

        #region ISwitch

        /// <summary>
        /// Multi-way choice: an object operand, a list of cases with constant labels, a default,
        /// and case sensitivity.
        /// </summary>
        public interface ISwitch : IStringCaseSensitivity, IExpression
        {
            IExpression<object> Operand { get; set; }
            IEnumerable<ISwitchCase> Cases { get; }
            void AddCase(ISwitchCase cas);
            IExpression Default { get; set; }
        }

        /// <summary>
        /// One case: a constant label and the result node chosen for it.
        /// </summary>
        public interface ISwitchCase
        {
            object Constant { get; set; }
            IExpression Statement { get; set; }
        }

        /// <summary>
        /// Typed multi-way choice. The result nodes are children; the constants are plain data.
        /// Example text for operand x, one case "a" giving 1, and default 0: SWITCH x {CASE "a": 1;
        /// DEFAULT: 0;}.
        /// </summary>
        public class Switch<TResult> : Base<TResult>, ISwitch
        {
            #region Inner types

            /// <summary>
            /// The constant is not a child node, so Equals compares it here through object.Equals.
            /// </summary>
            public class Case : ISwitchCase
            {
                public Case()
                {
                }

                public Case(object constant, IExpression<TResult> statement)
                {
                    Constant = constant;
                    Statement = statement;
                }

                public Case(Case source)
                {
                    Constant = source.Constant;
                    Statement = source.Statement.IfNotNullClone();
                }

                public object Constant { get; set; }
                public IExpression<TResult> Statement { get; set; }

                /// <summary>
                /// String constants are wrapped in double quotes; other constants print through
                /// their own ToString, and a null constant prints as nothing. Each case ends with a
                /// semicolon and a space.
                /// </summary>
                public override string ToString()
                {
                    var res = "CASE ";
                    if (Constant is string)
                        res += '\"' + Constant?.ToString() + '\"';
                    else res += Constant?.ToString();
                    res += ": " + Statement?.ToString() + "; ";
                    return res;
                }

                /// <summary>
                /// Pattern-matches to Case and then uses the typed overload, so anything else
                /// compares unequal.
                /// </summary>
                public override bool Equals(object obj) => (obj as Case) is Case x && this.Equals(x);
                public virtual bool Equals(Case obj) => obj != null && Equals(Constant, obj.Constant) && Equals(Statement, obj.Statement);
                public override int GetHashCode() => (Constant?.GetHashCode() ?? 0) ^ (Statement?.GetHashCode() ?? 0);

                IExpression ISwitchCase.Statement
                {
                    get => Statement;
                    set => Statement = (IExpression<TResult>)value;
                }
            }

            #endregion

            /// <summary>
            /// Starts with an empty case list and case sensitivity on. Operand and Default stay
            /// null until they are set.
            /// </summary>
            public Switch()
            {
                Cases = new List<Case>();
                CaseSensitive = true;
            }

            /// <summary>
            /// Keeps the caller's list object as Cases, so later changes to that list show up in
            /// this node.
            /// </summary>
            public Switch(IExpression<object> operand, IList<Case> cases, IExpression<TResult> defaultCase, bool caseSensitive = true)
            {
                Operand = operand;
                Cases = cases;
                Default = defaultCase;
                CaseSensitive = caseSensitive;
            }

            /// <summary>
            /// Each case is copied into a new Case whose statement goes through IfNotNullClone. The
            /// constant object itself is shared with the source.
            /// </summary>
            public Switch(Switch<TResult> source)
            {
                Operand = source.Operand.IfNotNullClone();
                Cases = source.Cases.Select(c => new Case(c)).ToList();
                Default = source.Default.IfNotNullClone();
                CaseSensitive = source.CaseSensitive;
            }

            [DefaultValue(true)]
            public bool CaseSensitive { get; set; }

            public IExpression<object> Operand { get; set; }
            public IList<Case> Cases { get; set; }
            public IExpression<TResult> Default { get; set; }

            /// <summary>
            /// Builds SWITCH, the operand and a space, then the cases inside braces, skipping null
            /// entries, and finally DEFAULT with its node. A null Cases list prints no cases
            /// instead of throwing.
            /// </summary>
            public override string ToString()
            {
                var to = "SWITCH {0} ";
                string t = String.Format(to, Operand?.ToString() ?? string.Empty);

                t += "{";
                if (Cases != null)
                {
                    foreach (var c in Cases)
                        if (c != null)
                            t += c;
                }
                t += String.Format("DEFAULT: {0};", (object)Default ?? String.Empty);
                t += "}";
                return t;
            }

            public override IExpression<TResult> Clone()
            {
                return new Switch<TResult>(this);
            }

            /// <summary>
            /// Children are Operand, Default, then each case's statement in list order; the
            /// constants are compared in Equals_Other instead. Unlike ToString, this iterates Cases
            /// without a null check.
            /// </summary>
            protected override IEnumerable<IExpression> Dependencies
            {
                get
                {
                    var res = new List<IExpression> { Operand, Default };
                    foreach (var c in Cases)
                        res.Add(c.Statement);
                    return res.ToArray();
                }
            }

            IEnumerable<ISwitchCase> ISwitch.Cases => Cases;

            IExpression ISwitch.Default
            {
                get => Default;
                set => Default = (IExpression<TResult>)value;
            }

            /// <summary>
            /// Accepts only Case instances of this same Switch&lt;TResult&gt;. Any other
            /// ISwitchCase makes the cast throw InvalidCastException.
            /// </summary>
            void ISwitch.AddCase(ISwitchCase cas)
            {
                Cases.Add((Case)cas);
            }

            /// <summary>
            /// Adds case sensitivity and the full case list, constants included, to the child
            /// comparison already done by Base.
            /// </summary>
            protected override bool Equals_Other(Base<TResult> obj)
            {
                var s = obj as Switch<TResult>;
                if (s is null) return false;
                return CaseSensitive == s.CaseSensitive && Cases.SequenceEqual(s.Cases);
            }

            protected override int GetHashCode_Other() => Cases.GetCollectionHashCode() ^ CaseSensitive.GetHashCode();
        }

        #endregion

        #region IIf

        /// <summary>
        /// Conditional choice with a bool condition and two untyped branches.
        /// </summary>
        public interface IIif : IExpression
        {
            IExpression<bool> Condition { get; set; }
            IExpression Then { get; set; }
            IExpression Else { get; set; }
        }

        /// <summary>
        /// Conditional choice printed as (condition ? then : else), always in its own parentheses.
        /// It is not IGrouped, so parent nodes never add parentheses of their own.
        /// </summary>
        public class Iif<TResult> : Base<TResult>, IIif
        {
            public Iif()
            {
            }

            public Iif(IExpression<bool> condition, IExpression<TResult> then, IExpression<TResult> elsee)
            {
                Condition = condition;
                Then = then;
                Else = elsee;
            }

            public Iif(Iif<TResult> source)
            {
                Condition = source.Condition.IfNotNullClone();
                Then = source.Then.IfNotNullClone();
                Else = source.Else.IfNotNullClone();
            }

            public IExpression<bool> Condition { get; set; }
            public IExpression<TResult> Then { get; set; }
            public IExpression<TResult> Else { get; set; }

            public override string ToString()
            {
                return $"({Condition} ? {Then} : {Else})";
            }

            public override IExpression<TResult> Clone()
            {
                return new Iif<TResult>(this);
            }

            /// <summary>
            /// Condition, Then, Else in that order, so swapping the branches yields an unequal
            /// node.
            /// </summary>
            protected override IEnumerable<IExpression> Dependencies => new IExpression[] { Condition, Then, Else };

            /// <summary>
            /// Implements the interface member again, with the same behaviour as Base: it returns
            /// Clone().
            /// </summary>
            IExpression IExpression.CloneExpression()
            {
                return Clone();
            }

            IExpression IIif.Then
            {
                get => Then;
                set => Then = (IExpression<TResult>)value;
            }

            IExpression IIif.Else
            {
                get => Else;
                set => Else = (IExpression<TResult>)value;
            }

            protected override int GetHashCode_Other() => 0;

            protected override bool Equals_Other(Base<TResult> obj) => true;
        }

        #endregion

        #region Wrapper

        /// <summary>
        /// Gives an untyped IExpression an object result so it fits where IExpression&lt;object&gt;
        /// is required. The operator helpers use it for operands with other result types. Printing
        /// shows only the inner node.
        /// </summary>
        public class Wrapper : Base<object>
        {
            public Wrapper()
            {
            }

            public Wrapper(IExpression value)
            {
                Value = value;
            }

            public Wrapper(Wrapper source)
            {
                // Copies the inner node through CloneExpression, the untyped clone, because its
                // static type is only IExpression.
                Value = source.Value?.CloneExpression();
            }

            public IExpression Value { get; set; }

            public override IExpression<object> Clone()
            {
                return new Wrapper(this);
            }

            public override string ToString()
            {
                return Value != null ? Value.ToString() : "";
            }

            /// <summary>
            /// The wrapped node is the only child, so two wrappers are equal when their inner nodes
            /// are.
            /// </summary>
            protected override IEnumerable<IExpression> Dependencies => new IExpression[] { Value };

            protected override int GetHashCode_Other() => 0;

            protected override bool Equals_Other(Base<object> obj) => true;
        }

        #endregion

        #region IString

        /// <summary>
        /// Node with a string subject.
        /// </summary>
        public interface IString
        {
            IExpression<string> String { get; set; }
        }

        #endregion

        #region IStringCaseSensitivity

        /// <summary>
        /// Node carrying a CaseSensitive flag, which defaults to true for property grids.
        /// </summary>
        public interface IStringCaseSensitivity : IExpression
        {
            [DefaultValue(true)]
            bool CaseSensitive { get; set; }
        }

        #endregion

        #region StringBase

        /// <summary>
        /// Base for string functions. String, the subject, is always the first child, followed by
        /// what the subclass adds in AddDependencies.
        /// </summary>
        public abstract class StringBase<TResult> : Base<TResult>, IString
        {
            public StringBase()
            {
            }

            public StringBase(IExpression<string> str)
            {
                String = str;
            }

            public StringBase(StringBase<TResult> source)
            {
                String = source.String.IfNotNullClone();
            }

            public IExpression<string> String { get; set; }

            protected override IEnumerable<IExpression> Dependencies
            {
                get
                {
                    var res = new List<IExpression>();
                    res.Add(String);
                    AddDependencies(res);
                    return res;
                }
            }

            protected abstract void AddDependencies(List<IExpression> res);
        }

        #endregion

        #region StringContains

        /// <summary>
        /// Substring test printed as s.Contains(fragment). The subject and then the fragment are
        /// the children.
        /// </summary>
        public class StringContains : StringBase<bool>
        {
            public StringContains()
            {
            }

            public StringContains(IExpression<string> str, IExpression<string> fragment) : base(str)
            {
                Fragment = fragment;
            }

            public StringContains(StringContains source) : base(source)
            {
                Fragment = source.Fragment.IfNotNullClone();
            }

            public IExpression<string> Fragment { get; set; }

            public override string ToString()
            {
                return string.Format("{0}.Contains({1})", String.ToStringGroupParenthesized(), Fragment);
            }

            public override IExpression<bool> Clone()
            {
                return new StringContains(this);
            }

            protected override void AddDependencies(List<IExpression> res)
            {
                res.Add(Fragment);
            }

            protected override int GetHashCode_Other()
            {
                return 0;
            }

            protected override bool Equals_Other(Base<bool> obj)
            {
                return true;
            }
        }

        #endregion

        #region StringIndexOf

        /// <summary>
        /// Position search that returns long, printed as s.StringIndexOf(fragment). Its children
        /// are the subject and the fragment.
        /// </summary>
        public class StringIndexOf : StringBase<long>
        {
            #region Properties

            public StringIndexOf()
            {
            }

            public StringIndexOf(IExpression<string> str, IExpression<string> fragment) : base(str)
            {
                Fragment = fragment;
            }

            public StringIndexOf(StringIndexOf source) : base(source)
            {
                Fragment = source.Fragment.IfNotNullClone();
            }

            public IExpression<string> Fragment { get; set; }

            public override string ToString()
            {
                return string.Format("{0}.StringIndexOf({1})", String.ToStringGroupParenthesized(), Fragment);
            }

            public override IExpression<long> Clone()
            {
                return new StringIndexOf(this);
            }

            protected override void AddDependencies(List<IExpression> res)
            {
                res.Add(Fragment);
            }

            protected override int GetHashCode_Other()
            {
                return 0;
            }

            protected override bool Equals_Other(Base<long> obj)
            {
                return true;
            }
            #endregion
        }

        #endregion

        #region StringLastIndexOf

        /// <summary>
        /// Search from the end that returns long, printed as s.StringLastIndexOf(fragment).
        /// </summary>
        public class StringLastIndexOf : StringBase<long>
        {
            #region Properties

            public StringLastIndexOf()
            {
            }

            public StringLastIndexOf(IExpression<string> str, IExpression<string> fragment) : base(str)
            {
                Fragment = fragment;
            }

            public StringLastIndexOf(StringLastIndexOf source) : base(source)
            {
                Fragment = source.Fragment.IfNotNullClone();
            }

            public IExpression<string> Fragment { get; set; }

            public override string ToString()
            {
                return string.Format("{0}.StringLastIndexOf({1})", String.ToStringGroupParenthesized(), Fragment);
            }

            public override IExpression<long> Clone()
            {
                return new StringLastIndexOf(this);
            }

            protected override void AddDependencies(List<IExpression> res)
            {
                res.Add(Fragment);
            }

            protected override int GetHashCode_Other()
            {
                return 0;
            }

            protected override bool Equals_Other(Base<long> obj)
            {
                return true;
            }
            #endregion
        }

        #endregion

        #region StringEndsWith

        /// <summary>
        /// Suffix test printed as s.EndsWith(fragment).
        /// </summary>
        public class StringEndsWith : StringBase<bool>
        {
            #region Properties

            public StringEndsWith()
            {
            }

            public StringEndsWith(IExpression<string> str, IExpression<string> fragment) : base(str)
            {
                Fragment = fragment;
            }

            public StringEndsWith(StringEndsWith source) : base(source)
            {
                Fragment = source.Fragment.IfNotNullClone();
            }

            public IExpression<string> Fragment { get; set; }

            public override string ToString()
            {
                return string.Format("{0}.EndsWith({1})", String.ToStringGroupParenthesized(), Fragment);
            }

            public override IExpression<bool> Clone()
            {
                return new StringEndsWith(this);
            }

            protected override void AddDependencies(List<IExpression> res)
            {
                res.Add(Fragment);
            }

            protected override int GetHashCode_Other()
            {
                return 0;
            }

            protected override bool Equals_Other(Base<bool> obj)
            {
                return true;
            }
            #endregion
        }

        #endregion

        #region StringReplace

        /// <summary>
        /// Replacement printed as s.Replace(search, replacement). Its children are the subject, the
        /// search text and the replacement, in that order.
        /// </summary>
        public class StringReplace : StringBase<string>
        {
            public StringReplace()
            {
            }

            public StringReplace(IExpression<string> str, IExpression<string> search, IExpression<string> replace) : base(str)
            {
                Search = search;
                Replace = replace;
            }

            public StringReplace(StringReplace source) : base(source)
            {
                Search = source.Search.IfNotNullClone();
                Replace = source.Replace.IfNotNullClone();
            }

            public IExpression<string> Search { get; set; }
            public IExpression<string> Replace { get; set; }

            public override string ToString()
            {
                return string.Format("{0}.Replace({1}, {2})", String.ToStringGroupParenthesized(), Search, Replace);
            }

            public override IExpression<string> Clone()
            {
                return new StringReplace(this);
            }

            protected override void AddDependencies(List<IExpression> res)
            {
                res.Add(Search);
                res.Add(Replace);
            }

            protected override int GetHashCode_Other()
            {
                return 0;
            }

            protected override bool Equals_Other(Base<string> obj)
            {
                return true;
            }
        }

        #endregion

        #region StringStartsWith

        /// <summary>
        /// Prefix test printed as s.StartsWith(fragment).
        /// </summary>
        public class StringStartsWith : StringBase<bool>
        {
            public StringStartsWith()
            {
            }

            public StringStartsWith(IExpression<string> str, IExpression<string> fragment) : base(str)
            {
                Fragment = fragment;
            }

            public StringStartsWith(StringStartsWith source) : base(source)
            {
                Fragment = source.Fragment.IfNotNullClone();
            }

            public IExpression<string> Fragment { get; set; }

            public override string ToString()
            {
                return string.Format("{0}.StartsWith({1})", String.ToStringGroupParenthesized(), Fragment);
            }

            public override IExpression<bool> Clone()
            {
                return new StringStartsWith(this);
            }

            protected override void AddDependencies(List<IExpression> res)
            {
                res.Add(Fragment);
            }

            protected override int GetHashCode_Other()
            {
                return 0;
            }

            protected override bool Equals_Other(Base<bool> obj)
            {
                return true;
            }
        }

        #endregion

        #region StringSub

        /// <summary>
        /// Substring with a start and an optional length.
        /// </summary>
        public class StringSub : StringBase<string>
        {
            #region Properties

            public StringSub()
            {
            }

            public StringSub(IExpression<string> str, IExpression<long> start, IExpression<long> length) : base(str)
            {
                Start = start;
                Length = length;
            }

            public StringSub(StringSub source) : base(source)
            {
                Start = source.Start.IfNotNullClone();
                Length = source.Length.IfNotNullClone();
            }

            public IExpression<long> Start { get; set; }
            public IExpression<long> Length { get; set; }

            /// <summary>
            /// With Length set this prints s.Substring(start, length); without it,
            /// s.Substring(start). Example: Start 2 and no Length gives s.Substring(2).
            /// </summary>
            public override string ToString()
            {
                if (Length != null)
                    return $"{String.ToStringGroupParenthesized()}.Substring({Start}, {Length})";
                else
                    return $"{String.ToStringGroupParenthesized()}.Substring({Start})";
            }

            public override IExpression<string> Clone()
            {
                return new StringSub(this);
            }

            /// <summary>
            /// Length is listed even when null, so the child list always has three entries and a
            /// missing length still takes part in equality.
            /// </summary>
            protected override void AddDependencies(List<IExpression> res)
            {
                res.Add(Start);
                res.Add(Length);
            }

            protected override int GetHashCode_Other()
            {
                return 0;
            }

            protected override bool Equals_Other(Base<string> obj)
            {
                return true;
            }
            #endregion
        }

        #endregion

        #region StringToLower

        /// <summary>
        /// Lowercase conversion printed as s.ToLower(); the subject is the only child.
        /// </summary>
        public class StringToLower : StringBase<string>
        {
            public StringToLower()
            {
            }

            public StringToLower(IExpression<string> str) : base(str)
            {
            }

            public StringToLower(StringToLower source) : base(source)
            {
            }

            public override string ToString()
            {
                return $"{String.ToStringGroupParenthesized()}.ToLower()";
            }

            public override IExpression<string> Clone()
            {
                return new StringToLower(this);
            }

            protected override void AddDependencies(List<IExpression> res)
            {
            }

            protected override int GetHashCode_Other()
            {
                return 0;
            }

            protected override bool Equals_Other(Base<string> obj)
            {
                return true;
            }
        }

        #endregion

        #region StringToUpper

        /// <summary>
        /// Uppercase conversion printed as s.ToUpper(); the subject is the only child.
        /// </summary>
        public class StringToUpper : StringBase<string>
        {
            public StringToUpper()
            {
            }

            public StringToUpper(IExpression<string> str) : base(str)
            {
            }

            public StringToUpper(StringToUpper source) : base(source)
            {
            }

            public override string ToString()
            {
                return $"{String.ToStringGroupParenthesized()}.ToUpper()";
            }

            public override IExpression<string> Clone()
            {
                return new StringToUpper(this);
            }

            protected override void AddDependencies(List<IExpression> res)
            {
            }

            protected override int GetHashCode_Other()
            {
                return 0;
            }

            protected override bool Equals_Other(Base<string> obj)
            {
                return true;
            }
        }

        #endregion

        #region DateTimePart

        /// <summary>
        /// Extracts one component of a DateTime as an int, printed as DateTimePart(x, Part). Part
        /// is included in equality and hashing, so the same operand with different parts gives
        /// unequal nodes.
        /// </summary>
        public class DateTimePart : UnaryBase<DateTime, int>
        {
            #region Properties

            public DateTimePart()
            {
            }

            public DateTimePart(IExpression<DateTime> operand, DateTimePartType type) : base(operand)
            {
                Part = type;
            }

            public DateTimePart(DateTimePart source) : base(source)
            {
                CloneHelper<DateTimePart>.MemberwiseCopy(source, this, false, null, false);
            }

            public DateTimePartType Part { get; set; }

            public override string ToString()
            {
                return "DateTimePart(" + Operand?.ToString() + ", " + Part.ToString() + ")";
            }

            #endregion

            public override IExpression<int> Clone()
            {
                return new DateTimePart(this);
            }

            protected override int GetHashCode_Other() => Part.GetHashCode();

            protected override bool Equals_Other(Base<int> obj)
            {
                // The cast is safe because Base.Equals has already required the same runtime type.
                var o = (DateTimePart)obj;
                return Part == o.Part;
            }
        }

        #endregion

        #region Now

        /// <summary>
        /// Current date and time, printed as Now(). It has no children or settings, and Equals is
        /// overridden so that any two Now instances are equal without the structural comparison.
        /// </summary>
        public class Now : Base<DateTime>
        {
            public Now()
            {
            }

            public Now(Now source)
            {
            }

            public override string ToString() => "Now()";

            public override IExpression<DateTime> Clone() => new Now(this);

            /// <summary>
            /// The as cast turns any other kind of node into null, and the typed overload then
            /// returns false.
            /// </summary>
            public override bool Equals(Base<DateTime> obj) => Equals((obj as Now));

            public virtual bool Equals(Now obj) => obj is not null;

            protected override IEnumerable<IExpression> Dependencies => NoDependencies;

            protected override bool Equals_Other(Base<DateTime> obj) => true;

            protected override int GetHashCode_Other() => 0;
        }

        #endregion

        #region DateTimeDiff

        /// <summary>
        /// Difference between two DateTime nodes in the unit given by Part. Start and End are
        /// children, and Equals_Other compares them again together with Part. Each of them may be
        /// null; the hash uses 0 for a null side.
        /// </summary>
        public class DateTimeDiff : Base<int>
        {
            #region Properties

            public DateTimeDiff()
            {
            }

            public DateTimeDiff(IExpression<DateTime> start, IExpression<DateTime> end, DateTimePartType type)
            {
                Start = start;
                End = end;
                Part = type;
            }

            public DateTimeDiff(DateTimeDiff source) : base(source)
            {
                CloneHelper<DateTimeDiff>.MemberwiseCopy(source, this, false, null, false);
            }

            public IExpression<DateTime> Start { get; set; }
            public IExpression<DateTime> End { get; set; }
            public DateTimePartType Part { get; set; }

            public override string ToString()
            {
                return "DateTimeDiff(" + Start?.ToString() + ", " + End?.ToString() + ", " + Part.ToString() + ")";
            }

            #endregion

            #region Override methods

            public override IExpression<int> Clone()
            {
                return new DateTimeDiff(this);
            }

            protected override IEnumerable<IExpression> Dependencies => new IExpression[] { Start, End };

            protected override int GetHashCode_Other() => (Start?.GetHashCode() ?? 0) ^ Part.GetHashCode() ^ (End?.GetHashCode() ?? 0);

            protected override bool Equals_Other(Base<int> obj)
            {
                var o = (DateTimeDiff)obj;
                return Equals(Start, o.Start) && Part == o.Part && Equals(End, o.End);
            }
            #endregion
        }

        #endregion

        #region DateAdd

        /// <summary>
        /// Adds Number units of Part to a Date node, printed as DateAdd(date, Part, number). Date
        /// and Number are the children, and Part is plain data compared in Equals_Other.
        /// </summary>
        public class DateAdd : Base<Date>
        {
            #region Properties

            public DateAdd()
            {
            }

            public DateAdd(IExpression<Date> date, DatePartType type, IExpression<int> number)
            {
                Date = date;
                Part = type;
                Number = number;
            }

            public DateAdd(DateAdd source) : base(source)
            {
                CloneHelper<DateAdd>.MemberwiseCopy(source, this, false, null, false);
            }

            public IExpression<Date> Date { get; set; }
            public DatePartType Part { get; set; }
            public IExpression<int> Number { get; set; }

            public override string ToString()
            {
                return "DateAdd(" + Date?.ToString() + ", " + Part.ToString() + ", " + Number?.ToString() + ")";
            }
            #endregion

            public override IExpression<Date> Clone()
            {
                return new DateAdd(this);
            }

            protected override IEnumerable<IExpression> Dependencies => new IExpression[] { Date, Number };

            protected override int GetHashCode_Other() => (Date?.GetHashCode() ?? 0) ^ Part.GetHashCode() ^ (Number?.GetHashCode() ?? 0);

            protected override bool Equals_Other(Base<Date> obj)
            {
                var o = (DateAdd)obj;
                return Equals(Date, o.Date) && Part == o.Part && Equals(Number, o.Number);
            }
        }

        #endregion

        #region DateDiff

        /// <summary>
        /// Difference between two Date nodes in the unit given by Part, printed as DateDiff(start,
        /// end, Part).
        /// </summary>
        public class DateDiff : Base<int>
        {
            #region Properties

            public DateDiff()
            {
            }

            public DateDiff(IExpression<Date> start, IExpression<Date> end, DatePartType type)
            {
                Start = start;
                End = end;
                Part = type;
            }

            public DateDiff(DateDiff source) : base(source)
            {
                CloneHelper<DateDiff>.MemberwiseCopy(source, this, false, null, false);
            }

            public IExpression<Date> Start { get; set; }
            public IExpression<Date> End { get; set; }
            public DatePartType Part { get; set; }

            public override string ToString()
            {
                return "DateDiff(" + Start?.ToString() + ", " + End?.ToString() + ", " + Part.ToString() + ")";
            }
            #endregion

            #region Override methods

            public override IExpression<int> Clone()
            {
                return new DateDiff(this);
            }

            protected override IEnumerable<IExpression> Dependencies => new IExpression[] { Start, End };

            protected override int GetHashCode_Other() => (Start?.GetHashCode() ?? 0) ^ Part.GetHashCode() ^ (End?.GetHashCode() ?? 0);

            protected override bool Equals_Other(Base<int> obj)
            {
                var o = (DateDiff)obj;
                return Equals(Start, o.Start) && Part == o.Part && Equals(End, o.End);
            }
            #endregion
        }

        #endregion

        #region DatePart

        /// <summary>
        /// Extracts one component of a Date as an int. Part takes part in equality and hashing, as
        /// in DateTimePart.
        /// </summary>
        public class DatePart : UnaryBase<Date, int>
        {
            #region Properties

            public DatePart()
            {
            }

            public DatePart(IExpression<Date> operand, DatePartType type) : base(operand)
            {
                Part = type;
            }

            public DatePart(DatePart source) : base(source)
            {
                CloneHelper<DatePart>.MemberwiseCopy(source, this, false, null, false);
            }

            public DatePartType Part { get; set; }

            public override string ToString()
            {
                return "DatePart(" + Operand?.ToString() + ", " + Part.ToString() + ")";
            }

            #endregion

            public override IExpression<int> Clone()
            {
                return new DatePart(this);
            }

            protected override int GetHashCode_Other() => Part.GetHashCode();

            protected override bool Equals_Other(Base<int> obj)
            {
                var o = (DatePart)obj;
                return Part == o.Part;
            }
        }

        #endregion

        #region Today

        /// <summary>
        /// Current date, printed as Today(). Like Now, it has no data, and any two instances are
        /// equal.
        /// </summary>
        public class Today : Base<Date>
        {
            public Today()
            {
            }

            public Today(Today source)
            {
            }

            public override string ToString() => "Today()";

            public override IExpression<Date> Clone() => new Today(this);

            public override bool Equals(Base<Date> obj) => Equals((obj as Today));

            public virtual bool Equals(Today obj) => obj is not null;

            protected override IEnumerable<IExpression> Dependencies => NoDependencies;

            protected override bool Equals_Other(Base<Date> obj) => true;

            protected override int GetHashCode_Other() => 0;
        }

        #endregion

        #region TimeSpanTo

        /// <summary>
        /// Converts a TimeSpan to a long in the unit named by Type, printed as the operand followed
        /// by .To and the enum member name. It has no operand constructor, and Type is not part of
        /// equality, which comes from UnaryBase.
        /// </summary>
        public class TimeSpanTo : UnaryBase<TimeSpan, long>
        {
            #region Properties

            public TimeSpanTo()
            {
            }

            public TimeSpanTo(TimeSpanTo source) : base(source)
            {
                Type = source.Type;
            }

            public TimeSpanConversionType Type { get; set; }

            public override string ToString()
            {
                return Operand?.ToString() + ".To" + Type.ToString();
            }
            #endregion

            public override IExpression<long> Clone()
            {
                return new TimeSpanTo(this);
            }
        }

        #endregion

        #region TimeSpanFrom

        /// <summary>
        /// Builds a TimeSpan from a long in the unit named by Type, printed as TimeSpan.From, the
        /// enum member name and the operand in parentheses. Type is not part of equality.
        /// </summary>
        public class TimeSpanFrom : UnaryBase<long, TimeSpan>
        {
            #region Properties

            public TimeSpanFrom()
            {
            }

            public TimeSpanFrom(IExpression<long> operand, TimeSpanConversionType type) : base(operand)
            {
                Type = type;
            }

            public TimeSpanFrom(TimeSpanFrom source) : base(source)
            {
                Type = source.Type;
            }

            public TimeSpanConversionType Type { get; set; }

            public override string ToString()
            {
                return "TimeSpan.From" + Type.ToString() + "(" + Operand?.ToString() + ")";
            }
            #endregion

            public override IExpression<TimeSpan> Clone()
            {
                return new TimeSpanFrom(this);
            }
        }

        #endregion

        #region DateTimeConvertTimeZone

        /// <summary>
        /// Converts a nullable DateTime between two time zones whose ids are string nodes. All
        /// three are children, and the text is x.ConvertTimeZone(from, to).
        /// </summary>
        public class DateTimeConvertTimeZone : Base<DateTime?>
        {
            #region Properties

            public DateTimeConvertTimeZone()
            {
            }

            public DateTimeConvertTimeZone(IExpression<DateTime?> dateTime, IExpression<string> fromTimeZoneId, IExpression<string> toTimeZoneId)
            {
                DateTime = dateTime;
                FromTimeZoneId = fromTimeZoneId;
                ToTimeZoneId = toTimeZoneId;
            }

            public DateTimeConvertTimeZone(DateTimeConvertTimeZone source) : base(source)
            {
                CloneHelper<DateTimeConvertTimeZone>.MemberwiseCopy(source, this, false, null, false);
            }

            public IExpression<DateTime?> DateTime { get; set; }
            public IExpression<string> FromTimeZoneId { get; set; }
            public IExpression<string> ToTimeZoneId { get; set; }

            public override string ToString() => DateTime?.ToString() + ".ConvertTimeZone(" + FromTimeZoneId?.ToString() + ", " + ToTimeZoneId?.ToString() + ")";

            #endregion

            public override IExpression<DateTime?> Clone() => new DateTimeConvertTimeZone(this);

            protected override IEnumerable<IExpression> Dependencies => new IExpression[] { DateTime, FromTimeZoneId, ToTimeZoneId };

            protected override int GetHashCode_Other() => (DateTime?.GetHashCode() ?? 0) ^ (FromTimeZoneId?.GetHashCode() ?? 0) ^ (ToTimeZoneId?.GetHashCode() ?? 0);

            protected override bool Equals_Other(Base<DateTime?> obj)
            {
                var o = (DateTimeConvertTimeZone)obj;
                return Equals(DateTime, o.DateTime) && Equals(FromTimeZoneId, o.FromTimeZoneId) && Equals(ToTimeZoneId, o.ToTimeZoneId);
            }
        }

        #endregion

        #region DateTimeAdd

        /// <summary>
        /// Adds Number units of Part to a DateTime node, printed as DateTimeAdd(x, Part, n).
        /// DateTime and Number are the children.
        /// </summary>
        public class DateTimeAdd : Base<DateTime>
        {
            #region Properties

            public DateTimeAdd()
            {
            }

            public DateTimeAdd(IExpression<DateTime> dateTime, DateTimePartType type, IExpression<int> number)
            {
                DateTime = dateTime;
                Part = type;
                Number = number;
            }

            public DateTimeAdd(DateTimeAdd source) : base(source)
            {
                CloneHelper<DateTimeAdd>.MemberwiseCopy(source, this, false, null, false);
            }

            public IExpression<DateTime> DateTime { get; set; }
            public DateTimePartType Part { get; set; }
            public IExpression<int> Number { get; set; }

            public override string ToString()
            {
                return "DateTimeAdd(" + DateTime?.ToString() + ", " + Part.ToString() + ", " + Number?.ToString() + ")";
            }
            #endregion

            public override IExpression<DateTime> Clone()
            {
                return new DateTimeAdd(this);
            }

            protected override IEnumerable<IExpression> Dependencies => new IExpression[] { DateTime, Number };

            protected override int GetHashCode_Other() => (DateTime?.GetHashCode() ?? 0) ^ Part.GetHashCode() ^ (Number?.GetHashCode() ?? 0);

            protected override bool Equals_Other(Base<DateTime> obj)
            {
                var o = (DateTimeAdd)obj;
                return Equals(DateTime, o.DateTime) && Part == o.Part && Equals(Number, o.Number);
            }
        }

        #endregion

        #region ToDelimitedString

        /// <summary>
        /// Joins a sequence into one string. The delimiter is plain data, not a child, so only the
        /// source appears in Dependencies.
        /// </summary>
        public class ToDelimitedString : CollectionBase<string>
        {
            public ToDelimitedString()
            {
            }

            public ToDelimitedString(IExpression<IEnumerable> source, string delimiter) : base(source)
            {
                Delimiter = delimiter;
            }

            public ToDelimitedString(ToDelimitedString source) : base(source)
            {
                Delimiter = source.Delimiter;
            }

            public string Delimiter { get; set; }

            public override string ToString()
            {
                // Escapes double quotes in the delimiter with a backslash, where Literal doubles
                // them. A delimiter made of a comma and a quote prints as
                // ToDelimitedString(",\""), and a null delimiter prints as empty quotes.
                return $"{Source.ToStringGroupParenthesized()}.ToDelimitedString(\"{(Delimiter ?? "").Replace("\"", "\\\"")}\")";
            }

            public override IExpression<string> Clone()
            {
                return new ToDelimitedString(this);
            }

            protected override void AddDependencies(ICollection<IExpression> dependencies)
            {
            }

            /// <summary>
            /// Calls Delimiter.GetHashCode directly, so hashing needs a non-null delimiter even
            /// though ToString accepts null.
            /// </summary>
            protected override int GetHashCode_Other() => Delimiter.GetHashCode();

            protected override bool Equals_Other(Base<string> obj)
            {
                var o = obj as ToDelimitedString;
                if (o is null) return false;
                return Delimiter == o.Delimiter;
            }
        }

        #endregion

        #region Encrypt

        /// <summary>
        /// String operation on a string operand, printed as x.Encrypt().
        /// </summary>
        public class Encrypt : UnaryBase<string, string>
        {
            public Encrypt()
            {
            }

            public Encrypt(IExpression<string> operand) : base(operand)
            {
            }

            public Encrypt(Encrypt source) : base(source)
            {
            }

            public override string ToString() => Operand?.ToString() + ".Encrypt()";
            public override IExpression<string> Clone() => new Encrypt(this);
        }

        #endregion

        #region UrlEncode

        /// <summary>
        /// String operation on a string operand, printed as x.UrlEncode().
        /// </summary>
        public class UrlEncode : UnaryBase<string, string>
        {
            public UrlEncode()
            {
            }

            public UrlEncode(IExpression<string> operand) : base(operand)
            {
            }

            public UrlEncode(UrlEncode source) : base(source)
            {
            }

            public override string ToString() => Operand?.ToString() + ".UrlEncode()";
            public override IExpression<string> Clone() => new UrlEncode(this);
        }

        #endregion

        #region CallExpression

        /// <summary>
        /// Call of a named expression with named arguments, printed as Name(arg1, arg2). The
        /// NamedExpression's inner expression and each set argument value are the children.
        /// </summary>
        public class CallExpression : Base<object>
        {
            #region Inner types

            /// <summary>
            /// Named argument whose value is an object-typed node; the name comes from
            /// NamedObjectBase.
            /// </summary>
            public class Parameter : NamedObjectBase
            {
                public Parameter()
                {
                }

                public Parameter(Parameter source) : base(source)
                {
                    Expression = source.Expression.IfNotNullClone();
                }

                public IExpression<object> Expression { get; set; }
            }

            #endregion

            public CallExpression()
            {
                Parameters = new List<Parameter>();
            }

            /// <summary>
            /// Parameters are copied one by one, their values through IfNotNullClone, while the
            /// NamedExpression reference is shared with the source.
            /// </summary>
            public CallExpression(CallExpression source)
            {
                Expression = source.Expression;
                Parameters = source.Parameters.Select(p => new Parameter(p)).ToList();
            }

            public NamedExpression Expression { get; set; }
            public IList<Parameter> Parameters { get; set; }

            public override string ToString()
            {
                // A missing NamedExpression prints as an empty name, a null argument value as
                // empty text, and a null Parameters list as empty parentheses.
                return (Expression != null ? Expression.Name : "") + "(" + (Parameters != null ? String.Join(", ", Parameters.Select(p => { object pExp = p.Expression; if (pExp == null) { pExp = ""; } return pExp.ToString(); }).ToArray()) : "") + ")";
            }

            #region Override methods

            public override IExpression<object> Clone()
            {
                return new CallExpression(this);
            }

            /// <summary>
            /// Unset argument values are left out rather than listed as null, so the child count
            /// can differ between two calls with the same parameter list.
            /// </summary>
            protected override IEnumerable<IExpression> Dependencies
            {
                get
                {
                    var res = new List<IExpression>();
                    if (Expression != null && Expression.Expression != null)
                    {
                        res.Add(Expression.Expression);
                    }
                    foreach (var param in Parameters)
                    {
                        if (param.Expression != null)
                        {
                            res.Add(param.Expression);
                        }
                    }

                    return res;
                }
            }

            protected override int GetHashCode_Other() => 0;

            /// <summary>
            /// Compares the called NamedExpression with object.Equals and the arguments in order.
            /// The cast is safe because Base.Equals checks the runtime type first.
            /// </summary>
            protected override bool Equals_Other(Base<object> obj)
            {
                var o = (CallExpression)obj;
                return Equals(Expression, o.Expression) && Parameters.SequenceEqual(o.Parameters);
            }
            #endregion
        }

        #endregion

        #region DataEntry

        /// <summary>
        /// Leaf printed as DataEntry() with no children or settings, so all instances are equal.
        /// </summary>
        public class DataEntry : Base<object>, IDataEntry
        {
            public DataEntry()
            {
            }

            public DataEntry(DataEntry source) : base(source)
            {
            }

            public override string ToString()
            {
                return "DataEntry()";
            }

            public override IExpression<object> Clone()
            {
                return new DataEntry(this);
            }

            protected override IEnumerable<IExpression> Dependencies => NoDependencies;

            protected override bool Equals_Other(Base<object> obj) => true;

            protected override int GetHashCode_Other() => 0;

            /// <summary>
            /// Public static PropertyInfo for the Value property of the private IdValueDummy class,
            /// looked up once by reflection when the type initializes.
            /// </summary>
            public static PropertyInfo ValueProperty = typeof(IdValueDummy).GetProperty("Value");

            private class IdValueDummy
            {
                public object Value { get; set; }
            }
        }

        #endregion

        #region DataEntry<TResult>

        /// <summary>
        /// Typed leaf printed with the CLR short type name, for example DataEntry&lt;Int32&gt;()
        /// for int. All instances with the same TResult are equal.
        /// </summary>
        public class DataEntry<TResult> : Base<TResult>, IDataEntry
        {
            public DataEntry()
            {
            }

            public DataEntry(DataEntry<TResult> source) : base(source)
            {
            }

            public override string ToString()
            {
                return "DataEntry<" + typeof(TResult).Name + ">()";
            }

            public override IExpression<TResult> Clone()
            {
                return new DataEntry<TResult>(this);
            }

            protected override IEnumerable<IExpression> Dependencies => NoDependencies;

            protected override bool Equals_Other(Base<TResult> obj) => true;

            protected override int GetHashCode_Other() => 0;

            private class IdValueDummy
            {
                public object Value { get; set; }
            }
        }

        #endregion

        #region Empty<TResult>

        /// <summary>
        /// Typed leaf with no children or data, so all instances with the same TResult are equal.
        /// ToString falls through to object.ToString, which returns the full type name.
        /// </summary>
        public class Empty<TResult> : Base<TResult>
        {
            public Empty()
            {
            }

            public Empty(Empty<TResult> source) : base(source)
            {
            }

            public override string ToString()
            {
                return base.ToString();
            }

            public override IExpression<TResult> Clone()
            {
                return new Empty<TResult>(this);
            }

            protected override IEnumerable<IExpression> Dependencies => NoDependencies;

            protected override int GetHashCode_Other() => 0;

            protected override bool Equals_Other(Base<TResult> obj) => true;
        }

        #endregion

        #region ICollectionSkip

        /// <summary>
        /// Collection node that skips a number of elements given by an int node.
        /// </summary>
        public interface ISkip : ICollection
        {
            IExpression<int> Count { get; set; }
        }

        /// <summary>
        /// Skips the first Count elements, printed as source.Skip(n). Count is both a child and
        /// compared in Equals_Other, and hashing calls Count.GetHashCode directly, so Count must be
        /// set before hashing.
        /// </summary>
        public class Skip : CollectionBase<IEnumerable>, ISkip
        {
            public Skip()
            {
            }

            public Skip(IExpression<IEnumerable> source, IExpression<int> count) : base(source)
            {
                Count = count;
            }

            public Skip(Skip source) : base(source) => CloneHelper<Skip>.MemberwiseCopy(source, this, false, null, false);

            public IExpression<int> Count { get; set; }

            public override IExpression<IEnumerable> Clone() => new Skip(this);
            public override string ToString() => Source?.ToString() + ".Skip(" + Count?.ToString() + ")";
            protected override void AddDependencies(ICollection<IExpression> dependencies) => dependencies.Add(Count);
            protected override bool Equals_Other(Base<IEnumerable> obj) => Equals(Count, (obj as Skip)?.Count);
            protected override int GetHashCode_Other() => Count.GetHashCode();
        }

        /// <summary>
        /// Typed skip over IEnumerable&lt;T&gt;, with the same equality and hashing rules as the
        /// untyped version.
        /// </summary>
        public class Skip<T> : CollectionBase<T, IEnumerable<T>>, ISkip
        {
            public Skip()
            {
            }

            public Skip(IExpression<IEnumerable<T>> source, IExpression<int> count) : base(source)
            {
                Count = count;
            }

            public Skip(Skip<T> source) : base(source)
            {
                CloneHelper<Skip<T>>.MemberwiseCopy(source, this, false, null, false);
            }

            public IExpression<int> Count { get; set; }

            public override IExpression<IEnumerable<T>> Clone() => new Skip<T>(this);
            public override string ToString() => Source?.ToString() + ".Skip(" + Count?.ToString() + ")";
            protected override void AddDependencies(ICollection<IExpression> dependencies) => dependencies.Add(Count);
            protected override bool Equals_Other(Base<IEnumerable<T>> obj) => Equals(Count, (obj as Skip<T>)?.Count);
            protected override int GetHashCode_Other() => Count.GetHashCode();
        }

        #endregion

        #region ICollectionTake

        /// <summary>
        /// Collection node that keeps a leading number of elements given by an int node.
        /// </summary>
        public interface ITake : ICollection
        {
            IExpression<int> Count { get; set; }
        }

        /// <summary>
        /// Keeps the first Count elements, printed as source.Take(n). Hashing calls
        /// Count.GetHashCode directly and needs Count to be set.
        /// </summary>
        public class Take : CollectionBase<IEnumerable>, ITake
        {
            public Take()
            {
            }

            public Take(IExpression<IEnumerable> source, IExpression<int> count) : base(source)
            {
                Count = count;
            }

            public Take(Take source) : base(source) => CloneHelper<Take>.MemberwiseCopy(source, this, false, null, false);

            public IExpression<int> Count { get; set; }

            public override IExpression<IEnumerable> Clone() => new Take(this);
            public override string ToString() => Source?.ToString() + ".Take(" + Count?.ToString() + ")";
            protected override void AddDependencies(ICollection<IExpression> dependencies) => dependencies.Add(Count);
            protected override bool Equals_Other(Base<IEnumerable> obj) => Equals(Count, (obj as Take)?.Count);
            protected override int GetHashCode_Other() => Count.GetHashCode();
        }

        /// <summary>
        /// Typed take over IEnumerable&lt;T&gt;, with the same rules as the untyped version.
        /// </summary>
        public class Take<T> : CollectionBase<T, IEnumerable<T>>, ITake
        {
            public Take()
            {
            }

            public Take(IExpression<IEnumerable<T>> source, IExpression<int> count) : base(source)
            {
                Count = count;
            }

            public Take(Take<T> source) : base(source) => CloneHelper<Take<T>>.MemberwiseCopy(source, this, false, null, false);

            public IExpression<int> Count { get; set; }

            public override IExpression<IEnumerable<T>> Clone() => new Take<T>(this);
            public override string ToString() => Source?.ToString() + ".Take(" + Count?.ToString() + ")";
            protected override void AddDependencies(ICollection<IExpression> dependencies) => dependencies.Add(Count);
            protected override bool Equals_Other(Base<IEnumerable<T>> obj) => Equals(Count, (obj as Take<T>)?.Count);
            protected override int GetHashCode_Other() => Count.GetHashCode();
        }

        #endregion

        #region FirstOrDefault

        /// <summary>
        /// First element or default of an untyped sequence, with an object result. Only the source
        /// is a child.
        /// </summary>
        public class FirstOrDefault : CollectionBase<object>, IFirstOrDefault
        {
            public FirstOrDefault()
            {
            }

            public FirstOrDefault(IExpression<IEnumerable> source) : base(source)
            {
            }

            public FirstOrDefault(FirstOrDefault source) : base(source)
            {
            }

            public override string ToString() => String.Format("{0}.FirstOrDefault()", Source.ToStringGroupParenthesized());

            public override IExpression<object> Clone() => new FirstOrDefault(this);

            protected override void AddDependencies(ICollection<IExpression> dependencies) { }

            protected override int GetHashCode_Other() => 0;

            protected override bool Equals_Other(Base<object> obj) => true;
        }

        /// <summary>
        /// Typed variant whose result is the element type T.
        /// </summary>
        public class FirstOrDefault<T> : CollectionBase<T>, IFirstOrDefault
        {
            public FirstOrDefault()
            {
            }

            public FirstOrDefault(IExpression<IEnumerable<T>> source) : base(source)
            {
            }

            public FirstOrDefault(FirstOrDefault<T> source) : base(source)
            {
            }

            public override string ToString() => String.Format("{0}.FirstOrDefault()", Source.ToStringGroupParenthesized());

            public override IExpression<T> Clone() => new FirstOrDefault<T>(this);

            protected override void AddDependencies(ICollection<IExpression> dependencies) { }

            protected override int GetHashCode_Other() => 0;

            protected override bool Equals_Other(Base<T> obj) => true;
        }

        #endregion

        #region LastOrDefault

        /// <summary>
        /// Last element or default of an untyped sequence, printed as source.LastOrDefault().
        /// </summary>
        public class LastOrDefault : CollectionBase<object>, ILastOrDefault
        {
            public LastOrDefault()
            {
            }

            public LastOrDefault(IExpression<IEnumerable> source) : base(source)
            {
            }

            public LastOrDefault(LastOrDefault source) : base(source)
            {
            }

            public override string ToString() => String.Format("{0}.LastOrDefault()", Source.ToStringGroupParenthesized());

            public override IExpression<object> Clone() => new LastOrDefault(this);

            protected override void AddDependencies(ICollection<IExpression> dependencies) { }

            protected override int GetHashCode_Other() => 0;

            protected override bool Equals_Other(Base<object> obj) => true;

        }

        /// <summary>
        /// Typed variant whose result is the element type T.
        /// </summary>
        public class LastOrDefault<T> : CollectionBase<T>, ILastOrDefault
        {
            public LastOrDefault()
            {
            }

            public LastOrDefault(IExpression<IEnumerable<T>> source) : base(source)
            {
            }

            public LastOrDefault(LastOrDefault<T> source) : base(source)
            {
            }

            public override string ToString() => String.Format("{0}.LastOrDefault()", Source.ToStringGroupParenthesized());

            public override IExpression<T> Clone() => new LastOrDefault<T>(this);

            protected override void AddDependencies(ICollection<IExpression> dependencies) { }

            protected override int GetHashCode_Other() => 0;

            protected override bool Equals_Other(Base<T> obj) => true;
        }

        #endregion

        #region Any

        /// <summary>
        /// Non-emptiness test printed as source.Any(). Only the source is a child, so it alone
        /// decides equality.
        /// </summary>
        public class Any : CollectionBase<bool>
        {
            public Any()
            {
            }

            public Any(IExpression<IEnumerable> source) : base(source)
            {
            }

            public Any(Any source) : base(source)
            {
            }

            public override string ToString()
            {
                return $"{Source.ToStringGroupParenthesized()}.Any()";
            }

            public override IExpression<bool> Clone()
            {
                return new Any(this);
            }

            protected override void AddDependencies(ICollection<IExpression> dependencies)
            {
            }

            protected override int GetHashCode_Other()
            {
                return 0;
            }

            protected override bool Equals_Other(Base<bool> obj)
            {
                return true;
            }
        }

        #endregion

        #region Count

        /// <summary>
        /// Element count printed as source.Count(), with an object result. Only the source is a
        /// child.
        /// </summary>
        public class Count : CollectionBase<object>
        {
            public Count()
            {
            }

            public Count(IExpression<IEnumerable> source) : base(source)
            {
            }

            public Count(Count source) : base(source)
            {
            }

            public override string ToString()
            {
                return $"{Source.ToStringGroupParenthesized()}.Count()";
            }

            public override IExpression<object> Clone()
            {
                return new Count(this);
            }

            protected override void AddDependencies(ICollection<IExpression> dependencies)
            {
            }

            protected override int GetHashCode_Other()
            {
                return 0;
            }

            protected override bool Equals_Other(Base<object> obj)
            {
                return true;
            }
        }

        #endregion

        #region Sum

        /// <summary>
        /// Sum over a sequence printed as source.Sum(), with an object result.
        /// </summary>
        public class Sum : CollectionBase<object>
        {
            public Sum()
            {
            }

            public Sum(IExpression<IEnumerable> source) : base(source)
            {
            }

            public Sum(Sum source) : base(source)
            {
            }

            public override string ToString()
            {
                return $"{Source.ToStringGroupParenthesized()}.Sum()";
            }

            public override IExpression<object> Clone()
            {
                return new Sum(this);
            }

            protected override void AddDependencies(ICollection<IExpression> dependencies)
            {
            }

            protected override bool Equals_Other(Base<object> obj)
            {
                return true;
            }

            protected override int GetHashCode_Other()
            {
                return 0;
            }
        }

        #endregion

        #region CollectionRange

        /// <summary>
        /// Sequence node defined by Start and Count children, printed as RANGE(start, count). It
        /// has no source sequence, so it derives from Base directly instead of CollectionBase.
        /// </summary>
        public class CollectionRange : Base<IEnumerable>
        {
            public CollectionRange()
            {
            }

            public CollectionRange(IExpression<int> start, IExpression<int> count)
            {
                Start = start;
                Count = count;
            }

            public CollectionRange(CollectionRange source) : base(source)
            {
                Start = source.Start.IfNotNullClone();
                Count = source.Count.IfNotNullClone();
            }

            public override IExpression<IEnumerable> Clone() => new CollectionRange(this);
            public IExpression<int> Start { get; set; }
            public IExpression<int> Count { get; set; }
            public override string ToString() => "RANGE(" + Start?.ToString() + ", " + Count?.ToString() + ")";
            protected override IEnumerable<IExpression> Dependencies => new IExpression[] { Start, Count };

            protected override int GetHashCode_Other() => 0;

            protected override bool Equals_Other(Base<IEnumerable> obj) => true;
        }

        #endregion
        #endregion
    }
}
