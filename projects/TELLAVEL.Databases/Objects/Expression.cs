/*
 * Models SQL expressions and SELECT-style queries as a tree of node objects that can render
 * themselves back to SQL text. Most nodes derive from Base<T> or its unary, binary or
 * multi-operand variants. Each one lists its child nodes through Dependencies, builds its text in
 * ToString, and adds its own non-child state to hashing and equality through GetHashCode_Other and
 * Equals_Other. Clone works through a copy constructor on each node, but some copies share
 * referenced objects instead of copying them. Query builds a full statement from aliased items,
 * joins, conditions, orderings, unions, CTEs and an optional pivot. It implements
 * IExpression<IEnumerable> directly rather than through Base.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using TELLAVEL.Databases.Objects;
using TELLAVEL.Entities;
using MisaZo;
using MisaZo.Enums;
using MisaZo.Helpers;
using MisaZo.Interfaces;
using MisaZo.Types;
using MisaZo.Types.Expression;

namespace TELLAVEL.Databases.Objects
{
	namespace Expression
	{
		/// <summary>
		/// Pairs any expression with an optional alias. It is used for select-list entries and for
		/// the FROM source of a query.
		/// </summary>
		public class AliasedItem : MisaZo.Types.Expression.Base<Object>
		{
			public AliasedItem()
			{
				this.Item = null;
			}
			public AliasedItem(IExpression<Object> item, string alias = null)
			{
				this.Item = item;
				this.Alias = alias;
			}
			public AliasedItem(AliasedItem source)
			{
				// The copy goes through IfNotNullClone on Item, so the new AliasedItem does not
				// keep the source's Item reference directly.
				Item = source.Item.IfNotNullClone();
				Alias = source.Alias;
			}

			public IExpression<Object> Item { get; set; }
			public string Alias { get; set; }

			public override IExpression<Object> Clone() => new AliasedItem(this);
			/// <summary>
			/// Renders the item, followed by " AS alias" when an alias is set. For example, an item
			/// that prints as t.Id with alias Key becomes "t.Id AS Key", while a null or empty
			/// alias leaves just "t.Id".
			/// </summary>
			public override string ToString()
			{
				var res = new StringBuilder();
				res.Append(Item);
				if (!string.IsNullOrEmpty(Alias))
				{
					res.Append(" AS ");
					res.Append(Alias);
				}
				return res.ToString();
			}

			/// <summary>
			/// Item is the only child, so the alias takes part in comparison only through
			/// GetHashCode_Other and Equals_Other below.
			/// </summary>
			protected override IEnumerable<IExpression> Dependencies => new[] { Item };
			protected override int GetHashCode_Other() => (Alias ?? "").GetHashCode();
			protected override bool Equals_Other(Base<Object> obj) => Alias == ((AliasedItem)obj).Alias;
		}
		/// <summary>
		/// Holds the three operands of a BETWEEN test. Its precedence of 20 is the same as the
		/// other comparison-style nodes in this file.
		/// </summary>
		public class Between : Base<bool>, IGrouped
		{
			public int Precedence => 20;

			public Between() { }
			public Between(IExpression<Object> operand, IExpression<Object> lowerBound, IExpression<Object> upperBound)
			{
				Operand = operand;
				LowerBound = lowerBound;
				UpperBound = upperBound;
			}
			public Between(Between source) : base(source)
			{
				CloneHelper<Between>.MemberwiseCopy(source, this);
			}

			public IExpression<Object> Operand { get; set; }
			public IExpression<Object> LowerBound { get; set; }
			public IExpression<Object> UpperBound { get; set; }

			/// <summary>
			/// Null operands print as empty text, so a node with no operands prints as " BETWEEN
			/// AND ".
			/// </summary>
			public override string ToString() => ((object)Operand ?? "") + " BETWEEN " + ((object)LowerBound ?? "") + " AND " + ((object)UpperBound ?? "");
			public override IExpression<bool> Clone() => new Between(this);

			protected override IEnumerable<IExpression> Dependencies => new[] { Operand, LowerBound, UpperBound };

			/// <summary>
			/// Between has no state apart from its three operands, which are exposed only through
			/// Dependencies. It therefore adds nothing of its own to the hash or the equality
			/// check.
			/// </summary>
			protected override int GetHashCode_Other() => 0;
			protected override bool Equals_Other(Base<bool> obj) => true;
		}
		public abstract class CaseWhenBase
		{
			// An alternative structure would not have a class for this at all; the .When classes
			// would directly implement IWhenCondition<Type>.
			// However, this class helps to tie together the CaseBase classes (without resorting to 
			// static functions or anything), and its just plain easier to work with this class than 
			// a purely interface-based structure.
			public CaseWhenBase() { }
			public CaseWhenBase(IExpression<Object> value)
			{
				Value = value;
			}
			public CaseWhenBase(CaseWhenBase source)
			{
				Value = source.Value.IfNotNullClone();
			}
			
			/// <summary>
			/// Holds the result expression of one WHEN branch; each subclass adds its own match
			/// part.
			/// </summary>
			public IExpression<Object> Value { get; set; }
		}
		/// <summary>
		/// Holds the ELSE result shared by both CASE forms.
		/// </summary>
		public abstract class CaseBase : Base<Object>
		{
			public CaseBase() { }
			public CaseBase(IExpression<Object> elseValue)
			{
				ElseValue = elseValue;
			}
			public CaseBase(CaseBase source)
			{
				ElseValue = source.ElseValue.IfNotNullClone();
			}

			public IExpression<Object> ElseValue { get; set; }
		}
		/// <summary>
		/// Holds the list of WHEN branches. T must be clonable so that the copy constructor can
		/// clone each branch one by one.
		/// </summary>
		public abstract class CaseBase<T> : CaseBase where T : CaseWhenBase, MisaZo.Interfaces.ICloneable<T>
		{
			public CaseBase() 
			{
				Whens = new List<T>();
			}
			public CaseBase(IEnumerable<T> whens, IExpression<Object> elseValue) : base(elseValue) 
			{
				// Copies the given branches into a new list, so later changes to the caller's
				// sequence do not reach this node.
				Whens = new List<T>(whens);
			}
			public CaseBase(CaseBase<T> source) : base(source)
			{
				Whens = source.Whens.Select(w => w.Clone()).ToList();
			}
			
			public IList<T> Whens { get; set; }
			/// <summary>
			/// Sealed so the dependency order is fixed here: ElseValue first, then the subclass's
			/// own extras, then each branch's Value followed by that branch's condition or key.
			/// Subclasses extend it only through the two abstract hooks below.
			/// </summary>
			protected sealed override IEnumerable<IExpression> Dependencies
			{
				get
				{
					var res = new List<IExpression>() { ElseValue };
					AddDependencies(res);
					foreach(var when in Whens)
					{
						res.Add(when.Value);
						AddWhenDependencies(res, when);
					}
					return res;
				}
			}

			protected abstract void AddDependencies(List<IExpression> res);
			protected abstract void AddWhenDependencies(List<IExpression> res, T when);
			

		}
		/// <summary>
		/// Searched CASE: each branch has its own boolean condition.
		/// </summary>
		public class CaseIf : CaseBase<CaseIf.When>
		{
			public CaseIf() { }
			public CaseIf(IEnumerable<When> whens, IExpression<Object> elseValue) : base(whens, elseValue) { }
			public CaseIf(CaseIf source) : base(source) { }

			public override IExpression<object> Clone() => new CaseIf(this);
			/// <summary>
			/// Builds "CASE " followed by each branch and a space, then "ELSE e END". With one
			/// branch "WHEN x THEN 1" and else "0" this gives "CASE WHEN x THEN 1 ELSE 0 END". The
			/// ELSE part is written even when ElseValue is null.
			/// </summary>
			public override string ToString()
			{
				var res = new StringBuilder();
				res.Append("CASE ");
				foreach (var when in Whens)
				{
					res.Append(when);
					res.Append(" ");
				}
				res.Append("ELSE ");
				res.Append(ElseValue);
				res.Append(" END");
				return res.ToString();
			}

			/// <summary>
			/// A searched CASE has no expression at the CASE level, so nothing is added here.
			/// </summary>
			protected override void AddDependencies(List<IExpression> res)
			{
				
			}

			protected override void AddWhenDependencies(List<IExpression> res, When when)
			{
				res.Add(when.Condition);
			}

			/// <summary>
			/// Branches and ELSE are all children, so there is no extra state to hash or compare.
			/// </summary>
			protected override int GetHashCode_Other() => 0;
			protected override bool Equals_Other(Base<object> obj) => true;

			public class When : CaseWhenBase, MisaZo.Interfaces.ICloneable<When>
			{
				public When() { }
				public When(IExpression<bool> condition, IExpression<Object> value) : base(value)
				{
					Condition = condition;
				}
				public When(When source) : base(source)
				{
					Condition = source.Condition.IfNotNullClone();
				}

				public IExpression<bool> Condition { get; set; }

				public override string ToString()
				{
					var res = new StringBuilder();
					res.Append("WHEN ");
					res.Append(Condition);
					res.Append(" THEN ");
					res.Append(Value);
					return res.ToString();
				}

				/// <summary>
				/// Gives the typed clone that the CaseBase&lt;T&gt; copy constructor needs.
				/// </summary>
				public Expression.CaseIf.When Clone() => new CaseIf.When(this);
			}
		}
		/// <summary>
		/// Simple CASE: Key is compared against each branch's key.
		/// </summary>
		public class CaseSwitch : CaseBase<CaseSwitch.When>
		{
			public CaseSwitch() { }
			public CaseSwitch(IExpression<Object> key, IEnumerable<When> whens, IExpression<Object> elseValue) : base(whens, elseValue)
			{
				Key = key;
			}
			public CaseSwitch(CaseSwitch source) : base(source)
			{
				Key = source.Key.IfNotNullClone();
			}
			public IExpression<object> Key { get; set; }

			public override IExpression<object> Clone() => new CaseSwitch(this);

			/// <summary>
			/// Writes the switch key right after CASE. For example, key k with one branch "WHEN 1
			/// THEN a" and else b gives "CASE k WHEN 1 THEN a ELSE b END".
			/// </summary>
			public override string ToString()
			{
				var res = new StringBuilder();
				res.Append("CASE ");
				res.Append(Key);
				res.Append(" ");
				foreach(var when in Whens)
				{
					res.Append(when);
					res.Append(" ");
				}
				res.Append("ELSE ");
				res.Append(ElseValue);
				res.Append(" END");
				return res.ToString();
			}

			/// <summary>
			/// This places Key right after ElseValue in the dependency order fixed by
			/// CaseBase&lt;T&gt;.
			/// </summary>
			protected override void AddDependencies(List<IExpression> res) => res.Add(Key);
			protected override void AddWhenDependencies(List<IExpression> res, When when) => res.Add(when.Key);

			protected override int GetHashCode_Other() => 0;
			protected override bool Equals_Other(Base<object> obj) => true;

			public class When : CaseWhenBase, MisaZo.Interfaces.ICloneable<When>
			{
				public When() { }
				public When(IExpression<Object> key, IExpression<Object> value) : base(value)
				{
					Key = key;
				}
				public When(When source) : base(source)
				{
					Key = source.Key.IfNotNullClone();
				}
				public IExpression<Object> Key { get; set; }

				public override string ToString()
				{
					var res = new StringBuilder();
					res.Append("WHEN ");
					res.Append(Key);
					res.Append(" THEN ");
					res.Append(Value);
					return res.ToString();
				}

				public CaseSwitch.When Clone() => new When(this);
			}
		}
		/// <summary>
		/// Represents CAST(item AS type). The target type is kept as a TypeDefinition, not as a
		/// child expression.
		/// </summary>
		public class Cast : Base<Object>
		{
			public Cast() { }
			public Cast(IExpression<Object> item, TypeDefinition typeWithLength)
			{
				Item = item;
				TypeWithLength = typeWithLength;
			}
			public Cast(Cast source)
			{
				Item = source.Item.IfNotNullClone();
				// TypeWithLength is assigned by reference, so the copy and the source share the
				// same TypeDefinition object.
				TypeWithLength = source.TypeWithLength;
			}

			public IExpression<Object> Item { get; set; }
			public TypeDefinition TypeWithLength { get; set; }

			public override IExpression<object> Clone() => new Cast(this);
			public override string ToString() => String.Format("CAST({0} AS {1})", Item, TypeWithLength);

			protected override IEnumerable<IExpression> Dependencies => new[] { Item };
			/// <summary>
			/// Combines the hashes of the item and the type with XOR, using 0 for a null part.
			/// These are the same two values Equals_Other compares.
			/// </summary>
			protected override int GetHashCode_Other() => (Item != null ? Item.GetHashCode() : 0) ^ (TypeWithLength != null ? TypeWithLength.GetHashCode() : 0);
			protected override bool Equals_Other(Base<object> obj)
			{
				Cast c = obj as Cast;
				return Object.Equals(this.Item, c.Item) && Object.Equals(this.TypeWithLength, c.TypeWithLength);
			}
		}
		/// <summary>
		/// A column reference with an optional prefix such as a table alias. It has no child
		/// expressions.
		/// </summary>
		public class Column : Base<Object>
		{
			public Column() { }
			public Column(string name)
			{
				Name = name;
			}
			public Column(string prefix, string name) : this(name)
			{
				Prefix = prefix;
			}
			/// <summary>
			/// Takes only the column's Name from the schema object, so the result has no prefix.
			/// </summary>
			public Column(TELLAVEL.Databases.Objects.Column column)
			{
				Name = column.Name;
			}
			public Column(Column source)
			{
				CloneHelper<Column>.MemberwiseCopy(source, this);
			}

			public string Prefix { get; set; }
			public string Name { get; set; }

			public override IExpression<Object> Clone() => new Column(this);

			/// <summary>
			/// A non-empty Prefix is joined with a dot; for example, Prefix "t" and Name "Id" give
			/// "t.Id", and a null Prefix gives just "Id".
			/// </summary>
			public override string ToString()
			{
				var res = new StringBuilder();
				if (!string.IsNullOrEmpty(Prefix))
				{
					res.Append(Prefix);
					res.Append(".");
				}
				res.Append(Name);
				return res.ToString();
			}

			protected override IEnumerable<IExpression> Dependencies => NoDependencies;
			/// <summary>
			/// Null parts hash as an empty string, and equality below compares the same two
			/// strings.
			/// </summary>
			protected override int GetHashCode_Other() => (Prefix ?? "").GetHashCode() ^ (Name ?? "").GetHashCode();
			protected override bool Equals_Other(Base<object> obj)
			{
				Column c = obj as Column;
				return this.Prefix == c.Prefix && this.Name == c.Name;
			}
		}
		/// <summary>
		/// CONVERT-style node with a target type and an optional numeric style. Style is null when
		/// no style is given.
		/// </summary>
		public class Convert : Base<Object>
		{
			public Convert() { }
			public Convert(IExpression<Object> item, TypeDefinition typeWithLength, int? style)
			{
				Item = item;
				TypeWithLength = typeWithLength;
				Style = style;
			}
			public Convert(Convert source)
			{
				Item = source.Item.IfNotNullClone();
				TypeWithLength = source.TypeWithLength;
				Style = source.Style;
			}

			public IExpression<Object> Item { get; set; }
			public TypeDefinition TypeWithLength { get; set; }
			public int? Style { get; set; }

			public override IExpression<object> Clone() => new Convert(this);

			protected override IEnumerable<IExpression> Dependencies => new[] { Item };
			/// <summary>
			/// A null Style hashes to 0 under Nullable&lt;int&gt;, so it folds into the XOR like a
			/// missing part.
			/// </summary>
			protected override int GetHashCode_Other() => (Item != null ? Item.GetHashCode() : 0) ^ (TypeWithLength != null ? TypeWithLength.GetHashCode() : 0) ^ Style.GetHashCode();
			protected override bool Equals_Other(Base<object> obj)
			{
				Convert c = obj as Convert;
				// The lifted == on int? treats two null styles as equal, and a null style as not
				// equal to any number.
				return Object.Equals(this.Item, c.Item) && Object.Equals(this.TypeWithLength, c.TypeWithLength) && this.Style == c.Style;
			}
		}
		/// <summary>
		/// EXISTS over a subquery; the subquery is its only child.
		/// </summary>
		public class Exists : Base<bool>
		{
			public Exists() { }
			public Exists(Query query)
			{
				Query = query;
			}
			public Exists(Exists source) 
			{
				// Query is a class, so the copy refers to the same Query object as the source.
				Query = source.Query;
			}

			public Query Query { get; set; }

			public override IExpression<bool> Clone() => new Exists(this);
			/// <summary>
			/// A null Query renders as "EXISTS ()".
			/// </summary>
			public override string ToString() => "EXISTS (" + Query?.ToString() + ")";

			protected override IEnumerable<IExpression> Dependencies => new[] { Query };
			protected override int GetHashCode_Other() => 0;
			protected override bool Equals_Other(Base<bool> obj) => true;
		}
		/// <summary>
		/// A built-in function call; the arguments are the operands held by MultipleBase.
		/// </summary>
		public class FunctionCall : MultipleBase<Object, Object>
		{
			public FunctionCall() { }
			public FunctionCall(Function function)
			{
				Name = function;
			}
			public FunctionCall(string name)
			{
				// Builds a Function that has only its Name set from the given string.
				Name = new Function() { Name = name };
			}
			public FunctionCall(FunctionCall source) : base(source)
			{
				CloneHelper<FunctionCall>.MemberwiseCopy(source, this);
			}

			public Function Name { get; set; }

			/// <summary>
			/// Precedence 0, the same as UDFunctionCall.
			/// </summary>
			public override int Precedence => 0;
			public override IExpression<object> Clone() => new FunctionCall(this);

			/// <summary>
			/// Wraps the base rendering in the function name and parentheses. The base gets ", "
			/// from OperatorString below. Name must be set, because Name.Name is read without a
			/// null check.
			/// </summary>
			public override string ToString() => Name.Name + "(" + base.ToString() + ")";
			

			protected override string OperatorString => ", ";
		}
		/// <summary>
		/// IN test. It carries the IGrouped marker, like Between and NotIn.
		/// </summary>
		public class In : BinaryBase<Object, bool>, IGrouped
		{
			public In() { }
			public In(IExpression<Object> left, IExpression<Object> right) : base(left, right) { }
			public In(In source) : base(source) { }

			public override int Precedence => 20;

			protected override string OperatorString
			{
				get { return "IN"; }
			}

			public override IExpression<bool> Clone() => new In(this);
		}
		/// <summary>
		/// IS NOT NULL test on a single operand.
		/// </summary>
		public class IsNotNull : UnaryBase<object, bool>
		{
			public IsNotNull() { }
			public IsNotNull(IExpression<Object> operand) : base(operand) { }
			public IsNotNull(IsNotNull source) : base(source) { }

			public override IExpression<bool> Clone() => new IsNotNull(this);
			/// <summary>
			/// Appends the suffix straight after the operand's text, without adding parentheses.
			/// </summary>
			public override string ToString() => Operand + " IS NOT NULL";
		}
		public class IsNull : UnaryBase<Object, bool>
		{
			public IsNull() { }
			public IsNull(IExpression<Object> operand) : base(operand) { }
			public IsNull(IsNull source) : base(source) { }

			public override IExpression<bool> Clone() => new IsNull(this);
			public override string ToString() => Operand + " IS NULL";
		}
		/// <summary>
		/// LIKE test, typed to string operands.
		/// </summary>
		public class Like : BinaryBase<string, bool>
		{
			public Like() { }
			public Like(IExpression<string> left, IExpression<string> right) : base(left, right) { }
			public Like(Like source) : base(source) { }

			public override int Precedence => 20;
			protected override string OperatorString
			{
				get { return "LIKE"; }
			}

			public override IExpression<bool> Clone() => new Like(this);
		}
		/// <summary>
		/// Not-equal comparison, rendered with the "!=" operator.
		/// </summary>
		public class NotEquals : BinaryBase<Object, bool>
		{
			public NotEquals() { }
			public NotEquals(IExpression<Object> left, IExpression<Object> right) : base(left, right) { }
			public NotEquals(NotEquals source) : base(source) { }

			protected override string OperatorString
			{
				get { return "!="; }
			}
			public override int Precedence => 20;

			public override IExpression<bool> Clone() => new NotEquals(this);
		}
		/// <summary>
		/// NOT IN test, with the same precedence and IGrouped marker as In.
		/// </summary>
		public class NotIn : BinaryBase<Object, bool>, IGrouped
		{
			public NotIn() { }
			public NotIn(IExpression<Object> left, IExpression<Object> right) : base(left, right) { }
			public NotIn(NotIn source) : base(source) { }

			public override int Precedence
			{
				get { return 20; }
			}

			protected override string OperatorString
			{
				get { return "NOT IN"; }
			}

			public override IExpression<bool> Clone() => new NotIn(this);
		}
		/// <summary>
		/// NOT LIKE test, the string-typed counterpart of NotLike's sibling Like.
		/// </summary>
		public class NotLike : BinaryBase<string, bool>
		{
			public NotLike() { }
			public NotLike(IExpression<string> left, IExpression<string> right) : base(left, right) { }
			public NotLike(NotLike source) : base(source) { }

			public override int Precedence
			{
				get { return 20; }
			}

			protected override string OperatorString
			{
				get { return "NOT LIKE"; }
			}

			public override IExpression<bool> Clone() => new NotLike(this);
		}
		/// <summary>
		/// Holds the clauses shared by Query and AssignQuery: DISTINCT flag, TOP, FROM, joins and
		/// WHERE.
		/// </summary>
		public abstract class QueryBase
		{
			public QueryBase() { }
			public QueryBase(QueryBase source)
			{
				Distinct = source.Distinct;
				Top = source.Top.IfNotNullClone();
				// FROM gets a fresh AliasedItem through its copy constructor, and a null From
				// stays null.
				From = source.From is not null ? new AliasedItem(source.From) : null;
				JoinedTables = source.JoinedTables.Clone();
				Where = source.Where.IfNotNullClone();
			}

			public bool Distinct { get; set; }
			public IExpression<Object> Top { get; set; }
			public AliasedItem From { get; set; }
			/// <summary>
			/// Initialized here so that a new query starts with an empty join list, never null.
			/// </summary>
			public IList<JoinedTable> JoinedTables { get; set; } = new List<JoinedTable>();
			public IExpression<bool> Where { get; set; }
			/// <summary>
			/// The base copy constructor does not copy CTEs; Query copies them in its own
			/// constructor.
			/// </summary>
			public IList<CTE> CTEs { get; set; } = new List<CTE>();

			/// <summary>
			/// A named subquery for a WITH clause. Both members are get-only, so they can be set
			/// only through a constructor.
			/// </summary>
			public class CTE : MisaZo.Interfaces.ICloneable<CTE>
			{
				public CTE() { }
				public CTE(CTE source)
				{
					Name = source.Name;
					// The copy shares the source's Query object.
					Query = source.Query;
				}
				public CTE(string name, Query query)
				{
					Name = name;
					Query = query;
				}

				public string Name { get; }
				public Query Query { get; }

				public CTE Clone() => new CTE(this);
			}
		}
		/// <summary>
		/// A full SELECT statement. It implements IExpression&lt;IEnumerable&gt; itself instead of
		/// deriving from Base, so it supplies its own dependencies, equality, hashing and cloning.
		/// </summary>
		public class Query : QueryBase, IExpression<IEnumerable>
		{
			public Query()
			{
				SelectList = new List<AliasedItem>();
				Order = new List<Ordering>();
				Unions = new List<Union>();
			}
			public Query(Query source) : base(source)
			{
				// Select items and orderings are copied one by one through their copy
				// constructors.
				SelectList = source.SelectList.Select(c => new AliasedItem(c)).ToList();
				Order = source.Order.Select(c => new Ordering(c)).ToList();
				// Into and Pivot_ are assigned directly, and each Union copy still points at the
				// source union's Query object.
				Into = source.Into;
				Unions = source.Unions.Select(c => new Union(c)).ToList();
				Having = source.Having.IfNotNullClone();
				// Group becomes a new list holding the same Grouping objects, and a null Group
				// stays null.
				Group = source.Group?.ToList();
				Pivot_ = source.Pivot_;
				CTEs = source.CTEs?.Select(c => c.Clone()).ToList();
			}

			public IList<AliasedItem> SelectList { get; set; }
			public IList<Grouping> Group { get; set; }
			public IList<Ordering> Order { get; set; }
			public string Into { get; set; }
			public IExpression<bool> Having { get; set; }
			public IList<Union> Unions { get; set; }
			public Pivot Pivot_ { get; set; }

			/// <summary>
			/// Lists the top-level clauses Top, Where, From and Having, then each join's Condition
			/// and Source. After those come the ordering keys, the select items, the union queries,
			/// and the pivot's Differentiator and Value. Null clauses are added as null entries and
			/// are not filtered out.
			/// </summary>
			IEnumerable<IExpression> IExpression.Dependencies
			{
				get
				{
					var res = new List<IExpression>() { Top, Where, From, Having };
					res.AddRange(JoinedTables.SelectMany(t => new IExpression[] { t.Condition, t.Source }));
					res.AddRange(
						(Order?.Select(o => (IExpression)o.By) ?? new IExpression[0])
							.Concat(SelectList)
							.Concat(Unions.Select(u => u.Query))
							.Concat(Pivot_ == null ? new IExpression[0] : new[] { Pivot_.Differentiator, Pivot_.Value }));
					return res;
				}
			}
			public IExpression<IEnumerable> Clone() => new Query(this);
			/// <summary>
			/// Writes the parts in this order: SELECT, optional TOP, the select items, FROM, joins,
			/// WHERE, ORDER BY, and then each union.
			/// </summary>
			public override string ToString()
			{
				var res = new StringBuilder();
				res.Append("SELECT ");
				if (Top != null)
				{
					res.Append("TOP ");
					res.Append(Top);
					res.Append(" ");
				}
				foreach (var c in SelectList)
				{
					res.Append(c);
					res.Append(", ");
				}
				// Removes the ", " left after the last select item.
				res.Remove(res.Length - 2, 2);
				if (From is not null)
				{
					res.Append(" FROM ");
					// When the FROM item is itself a Query, parentheses are written around the
					// whole aliased FROM text.
					if (From.Item is Query)
						res.Append("(");
					res.Append(From);
					if (From.Item is Query)
						res.Append(")");
				}
				foreach (var t in JoinedTables)
				{
					res.Append(" ");
					res.Append(t);
				}
				if (Where != null)
				{
					res.Append(" WHERE ");
					res.Append(Where);
				}
				if (Order != null && Order.Count > 0)
				{
					res.Append(" ORDER BY ");
					foreach (var o in Order)
					{
						res.Append(o.By);
						res.Append(" ");
						// Any direction other than Ascending is written as DESC; for example, an
						// ordering on a ascending then b descending gives "ORDER BY a ASC, b
						// DESC".
						res.Append(o.Direction == Direction.Ascending ? "ASC" : "DESC");
						res.Append(", ");
					}
					res.Remove(res.Length - 2, 2);
				}
				if(Unions != null)
				{
					foreach(var u in Unions)
					{
						switch(u.Type)
						{
							case Union.Types.Distinct:
								// Each union keyword is followed by a line break and then the
								// union's own SELECT text. A type other than the two listed adds
								// no keyword.
								res.Append(" UNION\r\n");
								break;
							case Union.Types.All:
								res.Append(" UNION ALL\r\n");
								break;
						}
						res.Append(u.Query);
					}
				}

				return res.ToString();
			}

			public override bool Equals(object obj)
			{
				return Equals(obj as Query);
			}
			/// <summary>
			/// The list clauses are compared element by element in order, so the same items in a
			/// different order make two queries unequal.
			/// </summary>
			public virtual bool Equals(Query obj)
			{
				return obj != null && 
					this.Distinct == obj.Distinct && 
					Object.Equals(this.Top, obj.Top) &&
					this.SelectList.SequenceEqual(obj.SelectList) &&
					Object.Equals(this.From, obj.From) &&
					this.JoinedTables.SequenceEqual(obj.JoinedTables) && 
					Object.Equals(this.Where, obj.Where) &&
					Object.Equals(this.Having, obj.Having) &&
					this.Order.SequenceEqual(obj.Order) && 
					this.Into == obj.Into &&
					Object.Equals(this.Pivot_, obj.Pivot_) &&
					this.Unions.SequenceEqual(obj.Unions);
			}
			/// <summary>
			/// Hashes only fields that Equals also compares, so two equal queries get equal hashes.
			/// Top, SelectList, From, Where and Having affect equality but not the hash.
			/// </summary>
			public override int GetHashCode()
			{
				return GetType().GetHashCode() 
					^ Distinct.GetHashCode() 
					^ JoinedTables.GetCollectionHashCode() 
					^ Order.GetCollectionHashCode() 
					^ (Into ?? "").GetHashCode()
					^ (Pivot_ != null ? Pivot_.GetHashCode() : 0)
					^ Unions.GetCollectionHashCode();
			}

			/// <summary>
			/// Gives the untyped clone required by IExpression.
			/// </summary>
			IExpression IExpression.CloneExpression() => new Query(this);

			/// <summary>
			/// One UNION branch. Type chooses between plain UNION and UNION ALL when rendering.
			/// </summary>
			public class Union
			{
				public Union() { }
				public Union(Union source)
				{
					// Both the copy and the source refer to the same Query object.
					Query = source.Query;
					Type = source.Type;
				}

				public Query Query { get; set; }
				public Types Type { get; set; }

				public enum Types
				{
					Distinct,
					All
				}
			}
			/// <summary>
			/// Pivot settings kept with a query. Value and Differentiator appear among the query's
			/// dependencies, and Options starts out as an empty list.
			/// </summary>
			public class Pivot
			{
				public Pivot()
				{
					Options = new List<string>();
				}

				public IExpression Value { get; set; }
				public IExpression Differentiator { get; set; }
				public IList<string> Options { get; set; }
			}
		}
		/// <summary>
		/// A query that assigns values to variables instead of returning a select list.
		/// </summary>
		public class AssignQuery : QueryBase, MisaZo.Interfaces.ICloneable<AssignQuery>
		{
			public AssignQuery()
			{
				AssignList = new List<Column>();
			}
			public AssignQuery(AssignQuery source) : base(source)
			{
				AssignList = source.AssignList.Select(c => new Column(c)).ToList();
			}

			public IList<Column> AssignList { get; set; }

			public AssignQuery Clone() => new AssignQuery(this);

			/// <summary>
			/// One assignment, pairing a target Variable with the expression whose value it
			/// receives.
			/// </summary>
			public class Column
			{
				public Column() { }
				public Column(Variable variable, IExpression<Object> item)
				{
					Variable = variable;
					Item = item;
				}
				public Column(Column source)
				{
					Variable = (Variable)source.Variable?.Clone();
					// A null Item passes through the cast and the ?. as null, so it stays null.
					Item = ((MisaZo.Interfaces.ICloneable<IExpression<Object>>)source.Item)?.Clone();
				}

				public Variable Variable { get; set; }
				public IExpression<Object> Item { get; set; }
			}
		}
		/// <summary>
		/// Has no fields or children, so all RowCount nodes differ only in what Base itself
		/// compares.
		/// </summary>
		public class RowCount : Base<Object> 
		{
			public RowCount() {}
			public RowCount(RowCount source) {}

			public override IExpression<object> Clone() => new RowCount(this);
			protected override IEnumerable<IExpression> Dependencies => NoDependencies;
			protected override int GetHashCode_Other() => 0;
			protected override bool Equals_Other(Base<object> obj) => true;
		}
		/// <summary>
		/// A table reference. Dirty is a flag that takes part in equality and hashing.
		/// </summary>
		public class Table : Base<IEnumerable>
		{
			public Table() { }
			public Table(TELLAVEL.Databases.Objects.Table name)
			{
				Name = name;
			}
			public Table(string name)
			{
				Name = new TELLAVEL.Databases.Objects.Table() { Name = name };
			}
			public Table(Table source)
			{
				// Builds a new schema Table object from the source's Name, so the copy does not
				// share that object.
				Name = source.Name != null ? new TELLAVEL.Databases.Objects.Table(source.Name) : null;
				this.Dirty = source.Dirty;
			}

			public TELLAVEL.Databases.Objects.Table Name { get; set; }
			public bool Dirty { get; set; }

			public override IExpression<IEnumerable> Clone() => new Table(this);
			/// <summary>
			/// A Schema prefix is added with a dot; for example, schema dbo and name Orders give
			/// "dbo.Orders". A null Name renders as an empty string.
			/// </summary>
			public override string ToString()
			{
				var res = new StringBuilder();
				if(Name != null)
				{
					if(Name.Schema != null)
					{
						res.Append(Name.Schema.Name);
						res.Append(".");
					}
					res.Append(Name.Name);
				}
				return res.ToString();
			}
			protected override IEnumerable<IExpression> Dependencies => NoDependencies;
			protected override int GetHashCode_Other() => ((object)this.Name).GetHashCode() ^ this.Dirty.GetHashCode();
			protected override bool Equals_Other(Base<IEnumerable> obj)
			{
				Table c = obj as Table;
				return Object.Equals(this.Name, c.Name) && this.Dirty == c.Dirty;
			}
		}
		/// <summary>
		/// A user-defined function call. It renders the same way as FunctionCall, with the
		/// arguments coming from MultipleBase.
		/// </summary>
		public class UDFunctionCall : MultipleBase<Object, Object>
		{
			public UDFunctionCall() { }
			public UDFunctionCall(UDFunctionCall source) : base(source)
			{
				// The copy shares the source's Function object.
				Name = source.Name;
			}
			public UDFunctionCall(Function function)
			{
				Name = function;
			}
			public Function Name { get; set; }
			public override int Precedence => 0;
			public override IExpression<object> Clone() => new UDFunctionCall(this);
			public override string ToString() => Name.Name + "(" + base.ToString() + ")";
			protected override string OperatorString => ", ";
			
		}
		/// <summary>
		/// A named variable; its text is just its Name, and equality compares Name alone.
		/// </summary>
		public class Variable : Base<Object>
		{
			public Variable() { }
			public Variable(string name)
			{
				Name = name;
			}
			public Variable(Variable source)
			{
				Name = source.Name;
			}
			public string Name { get; set; }

			public override IExpression<object> Clone() => new Variable(this);
			public override string ToString() => Name;
			protected override IEnumerable<IExpression> Dependencies => NoDependencies;
			protected override int GetHashCode_Other() => (Name ?? "").GetHashCode();
			protected override bool Equals_Other(Base<object> obj) => Name == ((Variable)obj).Name;
		}
		/// <summary>
		/// A function call with an OVER clause, made from optional PARTITION BY expressions and
		/// orderings.
		/// </summary>
		public class WindowFunctionCall : FunctionCall
		{
			public WindowFunctionCall() 
			{
				// Every constructor starts Orderings as an empty list, but none of them sets
				// PartitionBy, so PartitionBy can be null.
				Orderings = new List<Ordering>();
			}
			public WindowFunctionCall(Function function) : base(function) { Orderings = new List<Ordering>(); }
			public WindowFunctionCall(string name) : base(name) { Orderings = new List<Ordering>(); }
			public WindowFunctionCall(WindowFunctionCall source) : base(source)
			{
				PartitionBy = source.PartitionBy.Clone();
				Orderings = source.Orderings.Clone_();
			}

			public IList<IExpression<Object>> PartitionBy { get; set; }
			public IList<Ordering> Orderings { get; set; }
			/// <summary>
			/// Adds the partition expressions and the ordering keys after the call's own arguments.
			/// A null PartitionBy is replaced with an empty array.
			/// </summary>
			protected override IEnumerable<IExpression> Dependencies => base.Dependencies.Concat(
				PartitionBy ?? new IExpression<Object>[0]).Concat(
				Orderings.Select(o => o.By));

			public override IExpression<Object> Clone() => new WindowFunctionCall(this);
			/// <summary>
			/// Appends " OVER (...)" to the function text. A space is placed between PARTITION BY
			/// and ORDER BY only when both are present; for example, "f(x) OVER (PARTITION BY a
			/// ORDER BY b)". With neither part present, it ends in " OVER ()".
			/// </summary>
			public override string ToString()
			{
				var res = base.ToString();
				res += " OVER (";
				if (PartitionBy != null && PartitionBy.Count > 0)
				{
					res += "PARTITION BY " + string.Join(", ", PartitionBy);
				}
				if(Orderings != null && Orderings.Count > 0)
				{
					if (PartitionBy != null && PartitionBy.Count > 0)
						res += " ";
					res += "ORDER BY " + string.Join(", ", Orderings);
				}
				res += ")";
				return res;
			}
		}
	}
}
