/*
 * Turns expression text into a tree of IExpression nodes by recursive descent. Parse reads one
 * token and hands it to the literal, identifier, keyword or symbol handler; each handler builds
 * its node and passes it to Parse_CheckFollowing, which wraps it in postfix forms (member access,
 * method calls, indexing, the "? :" conditional) from left to right. Function calls are tried as
 * built-ins, then as named expressions from NamedExpressionProvider, then through
 * ResolveFunctionNeeded. Bare identifiers go to ResolveVariableNeeded, then to lambda variables,
 * then become globals. The shared Context carries the tokenizer, the Grouped stack that keeps "?"
 * from binding inside unary operands, and the lambda names in scope. Generic nodes such as Iif,
 * NewArray and Switch are made by reflection over a common result type.
 */
namespace TELLAVEL.Expressions.Business.Types
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
    using TELLAVEL.Entities;
	using TELLAVEL.Expressions.Objects;
	using MisaZo.Enums;
	using MisaZo.Events;
	using MisaZo.Expressions;
	using MisaZo.Helpers;
	using MisaZo.Objects;
	using MisaZo.Types;
	using MisaZo.Types.Expression;
	using NamedExpression = TELLAVEL.Expressions.Objects.NamedExpression;

	/// <summary>
	/// Specialises the base parser for ExpressionTokenType tokens and its own Context subclass,
	/// which adds lambda-variable tracking.
	/// </summary>
	public class ExpressionParser
        : ExpressionParserBase<ExpressionTokenType, ExpressionParser.Context>
	{
        /// <summary>
        /// Cleared before every named-expression lookup without a null check, so it has to be set
        /// whenever NamedExpressionProvider is set.
        /// </summary>
        public ISessionDataCache SessionDataCache { protected get; set; }

        /// <summary>
        /// When null, named-expression lookup is skipped and unknown function names go straight to
        /// ResolveFunctionNeeded.
        /// </summary>
        public IEntityProvider<int, NamedExpression> NamedExpressionProvider { protected get; set; }

        /// <summary>
        /// Last resort for function calls after built-ins and named expressions; if no handler sets
        /// Handled, parsing fails with a parser exception that lists the call and its arguments.
        /// </summary>
        public event EventHandler<TELLAVEL.Expressions.Business.Events.FunctionResolveEventArgs> ResolveFunctionNeeded;

        /// <summary>
        /// Raised first for every identifier not followed by "(", so a handler can take over any
        /// name before lambda and global variable handling.
        /// </summary>
        public event EventHandler<ParameterNeedValueEventArgs<string, IExpression>> ResolveVariableNeeded;

        /// <summary>
        /// Gives the base parser "==" as the equality operator text.
        /// </summary>
        protected override string EqualsSymbolText => "==";

        /// <summary>
        /// Factory the base parser uses to get a tokenizer over the reader for this syntax.
        /// </summary>
        protected override TokenizerBase<ExpressionTokenType> CreateTokenizer(TwoWayStringReader reader) => new ExpressionTokenizer(reader);

		/// <summary>
		/// Postfix dispatcher, called after every node is built. It only peeks, so each handler
		/// consumes its own token. Each handler ends by calling back here, so a chain like
		/// a.b[0].ToUpper() wraps left to right until no handler claims the next token. At end of
		/// input Peek has no value, Text is null and the default branch runs.
		/// </summary>
		protected override IExpression Parse_CheckFollowing(Context context, IExpression left)
		{
			switch (context.Tokenizer.Peek(Direction.Forward)?.Text)
			{
				case ".":
					return this.Parse_CheckFollowing_Dot(context, left);
				case "?":
					return this.Parse_CheckFollowing_Question(context, left);
				case "[":
					return this.Parse_CheckFollowing_OpenSquareBracket(context, left);
				default:
					return base.Parse_CheckFollowing(context, left);
			}
		}

		/// <summary>
		/// Consumes the dot and the identifier after it. A following "(" makes it a method-style
		/// call; anything else makes it a property path step.
		/// </summary>
		protected virtual IExpression Parse_CheckFollowing_Dot(Context context, IExpression value)
		{
			context.Tokenizer.Read(Direction.Forward);
			var identifierToken = context.Tokenizer.Read(Direction.Forward).Value;
			switch (context.Tokenizer.Peek(Direction.Forward)?.Text)
			{
				case "(":
					return this.Parse_CheckFollowing_Dot_IdentifierAndOpenBracket(context, value, identifierToken);
				default:
					return this.Parse_CheckFollowing_Dot_Identifier(context, value, identifierToken);
			}
		}

		/// <summary>
		/// The first Read consumes the "(". Collection operators are tried first when the receiver
		/// is, or can be treated as, an enumerable; after that the name is matched against the
		/// fixed string, date and object methods.
		/// </summary>
		protected virtual IExpression Parse_CheckFollowing_Dot_IdentifierAndOpenBracket(Context context, IExpression value, ParseToken<ExpressionTokenType> identifierToken)
		{
			context.Tokenizer.Read(Direction.Forward);
			{
				// CallExpression, NamedParameter and Property nodes carry no static enumerable
				// type, so they are wrapped in CastImplicit to IEnumerable and can reach the
				// collection lookup; other non-enumerable nodes skip it.
				var enumerable = value as IExpression<System.Collections.IEnumerable>;
				if (enumerable == null)
				{
					if (value is CallExpression callExpression)
					{
						enumerable = new CastImplicit<System.Collections.IEnumerable>(callExpression);
					}
					else
					{
						if (value is NamedParameter namedParameter)
						{
							enumerable = new CastImplicit<System.Collections.IEnumerable>(namedParameter);
						}
						else
						{
							if (value is Property property)
							{
								enumerable = new CastImplicit<System.Collections.IEnumerable>(property);
							}
						}
					}
				}
				if (enumerable != null)
				{
					var result = this.Parse_CheckFollowing_Dot_IdentifierAndOpenBracket_Enumerable(context, enumerable, identifierToken);
					// A null result means no collection type has this name; the "(" is already
					// consumed, so the method branches below continue with the argument list.
					if (result != null)
					{
						return result;
					}
				}
			}
			// Upper-casing makes these names case-insensitive: "x.toupper()" and "x.ToUpper()"
			// both build StringToUpper.
			switch (identifierToken.Text.ToUpper())
			{
				case "GETTYPE":
					context.Tokenizer.Expect(Direction.Forward, new ParseToken<ExpressionTokenType>(ExpressionTokenType.Symbol, ")"));
					return this.Parse_CheckFollowing(context, new GetType(value.EnsureCast<object>()));
				case "TOSTRING":
					// The format is optional. "d.ToString()" gets a null string literal as its
					// format, while "d.ToString('N2')" parses the argument as a string expression.
					IExpression<string> format = null;
					var next = context.Tokenizer.Peek(Direction.Forward);
					if (next.Value.Type != ExpressionTokenType.Symbol || next.Value.Text != ")")
					{
						format = this.Parse(context).EnsureCast<string>();
					}
					context.Tokenizer.Expect(Direction.Forward, new ParseToken<ExpressionTokenType>(ExpressionTokenType.Symbol, ")"));
					return this.Parse_CheckFollowing(context, new ToString(value.EnsureCast<object>(), format ?? new Literal<string>((string)null)));
				case "REPLACE":
					var find = this.Parse(context).EnsureCast<string>();
					context.Tokenizer.Expect(Direction.Forward, new ParseToken<ExpressionTokenType>(ExpressionTokenType.Symbol, ","));
					var replace = this.Parse(context).EnsureCast<string>();
					context.Tokenizer.Expect(Direction.Forward, new ParseToken<ExpressionTokenType>(ExpressionTokenType.Symbol, ")"));
					return this.Parse_CheckFollowing(context, new StringReplace(value.EnsureCast<string>(), find, replace));
				case "CONVERTTIMEZONE":
					// Both zone arguments are full string expressions separated by a comma; the
					// receiver is cast to DateTime? so null dates can pass through.
					var iFromTimeZone = this.Parse(context).EnsureCast<string>();
					context.Tokenizer.Expect(Direction.Forward, new ParseToken<ExpressionTokenType>(ExpressionTokenType.Symbol, ","));
					var iToTimeZone = this.Parse(context).EnsureCast<string>();
					context.Tokenizer.Expect(Direction.Forward, new ParseToken<ExpressionTokenType>(ExpressionTokenType.Symbol, ")"));
					return this.Parse_CheckFollowing(context, new DateTimeConvertTimeZone(value.EnsureCast<DateTime?>(), iFromTimeZone, iToTimeZone));
				case "TOUPPER":
					context.Tokenizer.Expect(Direction.Forward, new ParseToken<ExpressionTokenType>(ExpressionTokenType.Symbol, ")"));
					return this.Parse_CheckFollowing(context, new StringToUpper(value.EnsureCast<string>()));
				case "TOLOWER":
					context.Tokenizer.Expect(Direction.Forward, new ParseToken<ExpressionTokenType>(ExpressionTokenType.Symbol, ")"));
					return this.Parse_CheckFollowing(context, new StringToLower(value.EnsureCast<string>()));
				case "ENCRYPT":
					context.Tokenizer.Expect(Direction.Forward, new ParseToken<ExpressionTokenType>(ExpressionTokenType.Symbol, ")"));
					return this.Parse_CheckFollowing(context, new Encrypt(value.EnsureCast<string>()));
				case "URLENCODE":
					context.Tokenizer.Expect(Direction.Forward, new ParseToken<ExpressionTokenType>(ExpressionTokenType.Symbol, ")"));
					return this.Parse_CheckFollowing(context, new UrlEncode(value.EnsureCast<string>()));
			}
			// Reached only when no collection type and no fixed method matches the name after the
			// dot.
			throw new NotImplementedException("Function after dot '" + identifierToken.Text + "' not implemented.");
		}

		/// <summary>
		/// Looks for a class implementing ICollection whose name is exactly the identifier, then
		/// for one named "Collection" plus the identifier. So "Contains" can resolve to
		/// CollectionContains when no type is named just "Contains". Every loaded assembly is
		/// passed to the search on each call. Returns null when neither name exists.
		/// </summary>
		protected virtual IExpression Parse_CheckFollowing_Dot_IdentifierAndOpenBracket_Enumerable(Context context, IExpression<System.Collections.IEnumerable> enumerable, ParseToken<ExpressionTokenType> identifierToken)
		{
			var typeName = typeof(ICollection).GetImplementingClasses(AppDomain.CurrentDomain.GetAssemblies()).FirstOrDefault(t => t.Name == identifierToken.Text);
			if (typeName == null)
			{
				typeName = typeof(ICollection).GetImplementingClasses(AppDomain.CurrentDomain.GetAssemblies()).FirstOrDefault(t => t.Name == ("Collection" + identifierToken.Text));
			}
			if (typeName == null) return null;
			// Activator.CreateInstance(Type) needs a public parameterless constructor on the found
			// type; the source is assigned afterwards.
			var collectionT = (ICollection)Activator.CreateInstance(typeName);
			collectionT.Source = enumerable;
			// Iterated collections take a lambda of the form "name => body". The name is a single
			// token, and the arrow is required.
			if (collectionT is IIteratedCollection iteratedCollection)
			{
				var variableName = context.Tokenizer.Read(Direction.Forward).Value;
				context.Tokenizer.Expect(Direction.Forward, new ParseToken<ExpressionTokenType>(ExpressionTokenType.Symbol, "=>"));
				iteratedCollection.VariableName = variableName.Text;

				// The name stays on LambdaVariables while the body parses, so identifiers with
				// that name become LambdaVariable nodes instead of globals. The stack is searched
				// as a whole, so in "a.SelectMany(x => x.Items.Select(y => x))" both x and y are
				// in scope inside the inner selector.
				context.LambdaVariables.Push(iteratedCollection.VariableName);
				if (iteratedCollection is Where where)
				{
					where.Predicate = this.Parse(context).EnsureCast<bool>();
				}
				else
				{
					if (iteratedCollection is Select select)
					{
						select.Selector = this.Parse(context).EnsureCast<object>();
					}
					else
					{
						if (iteratedCollection is SelectMany selectMany)
						{
							selectMany.Selector = this.Parse(context).EnsureCast<System.Collections.IEnumerable>();
						}
						else
						{
							if (iteratedCollection is OrderBy orderBy)
							{
								// OrderBy takes an optional direction after a comma. "OrderBy(x =>
								// x.Name, DESC)" sets Backward because the word is lower-cased
								// first; with no comma the direction is Forward.
								orderBy.OrderKey = this.Parse(context).EnsureCast<IComparable>();
								if (context.Tokenizer.Peek(Direction.Forward).Value.Text == ",")
								{
									context.Tokenizer.Read(Direction.Forward);
									var orderDirection = context.Tokenizer.Read(Direction.Forward).Value;
									switch (orderDirection.Text.ToLower())
									{
										case "a":
										case "asc":
										case "ascending":
											orderBy.Direction = Direction.Forward;
											break;
										case "d":
										case "desc":
										case "descending":
											orderBy.Direction = Direction.Backward;
											break;
										default:
											// Any other word, for example "up", is reported as an
											// invalid token where ASC or DESC was expected.
											throw context.Tokenizer.CreateInvalidTokenException(new ParseToken<ExpressionTokenType>(ExpressionTokenType.Keyword, "ASC or DESC"), orderDirection);
									}
								}
								else
								{
									orderBy.Direction = Direction.Forward;
								}
							}
							else
							{
								// An iterated collection other than Where, Select, SelectMany or
								// OrderBy is rejected here, even though the name lookup found it.
								throw new NotImplementedException("Iterated collection '" + iteratedCollection.GetType().Name + "' not implemented.");
							}
						}
					}
				}
				context.LambdaVariables.Pop();
			}
			else
			{
				// Non-iterated collections take at most one argument, read according to the type.
				// ToDelimitedString takes the raw text of the next single token as its delimiter,
				// not a parsed expression.
				if (collectionT is ToDelimitedString toDelimitedString)
				{
					toDelimitedString.Delimiter = context.Tokenizer.Read(Direction.Forward).Value.Text;
				}
				else
				{
					if (collectionT is CollectionContains collectionContains)
					{
						collectionContains.Item = this.Parse(context).EnsureCast<object>();
					}
					else
					{
						if (collectionT is CollectionConcat collectionConcat)
						{
							collectionConcat.Collection = this.Parse(context).EnsureCast<System.Collections.IEnumerable>();
						}
						else
						{
							// Skip and Take counts are parsed as int expressions. A type matching
							// none of these branches parses no argument before ")" is expected.
							if (collectionT is ISkip collectionSkip)
							{
								collectionSkip.Count = this.Parse(context).EnsureCast<int>();
							}
							else
							{
								if (collectionT is ITake collectionTake)
								{
									collectionTake.Count = this.Parse(context).EnsureCast<int>();
								}
							}
						}
					}
				}
			}
			// Every collection call must close with ")"; the result goes back through the postfix
			// dispatcher, so ".Where(...).Select(...)" chains.
			context.Tokenizer.Expect(Direction.Forward, new ParseToken<ExpressionTokenType>(ExpressionTokenType.Symbol, ")"));
			return this.Parse_CheckFollowing(context, collectionT);
		}

		/// <summary>
		/// A dot after a Property extends that node's path in place instead of nesting. "a.b.c"
		/// makes Property(a, "b") at ".b", and ".c" then adds "c", giving one node with the path b,
		/// c.
		/// </summary>
		protected virtual IExpression Parse_CheckFollowing_Dot_Identifier(Context context, IExpression value, ParseToken<ExpressionTokenType> identifierToken)
		{
			if (value is Property p)
			{
				p.Path.Add(identifierToken.Text);
			}
			else
			{
				p = new Property(value.EnsureCast<object>(), identifierToken.Text);
			}
			return this.Parse_CheckFollowing(context, p);
		}

		/// <summary>
		/// A non-empty Grouped stack means the parser is inside the operand of "not" or unary
		/// minus, so "?" is left for the outer level. "not a ? b : c" therefore becomes Iif(not a,
		/// b, c).
		/// </summary>
		protected virtual IExpression Parse_CheckFollowing_Question(Context context, IExpression left)
		{
			if (context.Grouped.Count > 0) return left;
			context.Tokenizer.Read(Direction.Forward);
			var truePart = this.Parse(context);
			context.Tokenizer.Expect(Direction.Forward, new ParseToken<ExpressionTokenType>(ExpressionTokenType.Symbol, ":"));
			var falsePart = this.Parse(context);
			// Each branch's type comes from its generic IExpression<T> interface. Two int branches
			// give Iif<int>; int and string give Iif<object>. Unlike DetermineCommonType, there is
			// no widening to a shared base type.
			var tType = truePart.GetType().GetInterfaces().First(t => typeof(IExpression<>).IsGenericDefinitionOf(t)).GetGenericArguments()[0];
			var fType = falsePart.GetType().GetInterfaces().First(t => typeof(IExpression<>).IsGenericDefinitionOf(t)).GetGenericArguments()[0];
			if (tType != fType)
			{
				tType = typeof(object);
			}
			var iifType = typeof(Iif<>).MakeGenericType(tType);
			var iif = (IIif)Activator.CreateInstance(iifType);
			iif.Condition = left.EnsureCast<bool>();
			iif.Then = truePart;
			iif.Else = falsePart;
			return iif;
		}

		/// <summary>
		/// "list[0]" becomes ElementAt(list, 0), with the receiver cast to IEnumerable and the
		/// index to int, and then continues through the postfix dispatcher.
		/// </summary>
		protected virtual IExpression Parse_CheckFollowing_OpenSquareBracket(Context context, IExpression left)
		{
			context.Tokenizer.Read(Direction.Forward);
			var index = this.Parse(context);
			context.Tokenizer.Expect(Direction.Forward, new ParseToken<ExpressionTokenType>(ExpressionTokenType.Symbol, "]"));
			return this.Parse_CheckFollowing(context, new ElementAt(left.EnsureCast<System.Collections.IEnumerable>(), index.EnsureCast<int>()));
		}

		/// <summary>
		/// Resolution order is built-in, then named expression, then event. A named expression or
		/// handler using a built-in name such as "Round" is never reached.
		/// </summary>
		protected virtual IExpression Parse_Identifier_OpenBracket_Function(Context context, ParseToken<ExpressionTokenType> identifierToken, List<IExpression> arguments)
		{
			IExpression result;
			if (!this.Parse_Identifier_OpenBracket_Function_Builtin(context, identifierToken, arguments, out result))
			{
				if (!this.Parse_Identifier_OpenBracket_Function_NamedExpression(context, identifierToken, arguments, out result))
				{
					if (!this.Parse_Identifier_OpenBracket_Function_Resolve(context, identifierToken, arguments, out result))
						throw context.Tokenizer.CreateParserException("Couldn't process function call '" + identifierToken.Text + "(" + arguments.ToDelimitedString(", ", (sb, a) => sb.Append(a)) + ")'.");
				}
			}
            return this.Parse_CheckFollowing(context, result);
		}

		/// <summary>
		/// Names match case-insensitively, and arguments are taken by position with no count check,
		/// so a missing argument fails on the list indexer. ROUND and FLOOR need an int literal as
		/// their second argument: "Round(x, 2)" works, while "Round(x, n)" fails the
		/// Literal&lt;int&gt; cast.
		/// </summary>
		protected virtual bool Parse_Identifier_OpenBracket_Function_Builtin(Context context, ParseToken<ExpressionTokenType> identifierToken, List<IExpression> arguments, out IExpression res)
		{
			switch (identifierToken.Text.ToUpper())
			{
				case "ROUND":
					res = new Round { Operand = arguments[0].EnsureCast<object>(), Decimals = ((Literal<int>)arguments[1]).Value };
					return true;
				case "FLOOR":
					res = new Floor { Operand = arguments[0].EnsureCast<object>(), Decimals = ((Literal<int>)arguments[1]).Value };
					return true;
				case "RANGE":
					res = new CollectionRange(arguments[0].EnsureCast<int>(), arguments[1].EnsureCast<int>());
					return true;
				case "TODAY":
					res = new Today();
					return true;
				case "TOSTRING":
					res = new ToString(arguments[0].EnsureCast<object>(), arguments.GetOrDefault(1)?.EnsureCast<string>() ?? new Literal<string>((string)null));
					return true;
				case "DATAENTRY":
					res = new DataEntry();
					return true;
				case "COALESCE":
					// COALESCE takes any number of operands, each cast to object, and keeps their
					// order.
					res = new Coalesce { Operands = arguments.Select(x => x.EnsureCast<object>()).ToList() };
					return true;
				case "REPLACE":
					res = new StringReplace(arguments[0].EnsureCast<string>(), arguments[1].EnsureCast<string>(), arguments[2].EnsureCast<string>());
					return true;
			}
			res = null;
			return false;
		}

		/// <summary>
		/// Matches the name exactly and case-sensitively, unlike the built-ins, by searching the
		/// whole unfiltered list. The match is then loaded again with its Parameters included.
		/// Arguments bind by position: parameter i gets argument i. Extra arguments are ignored,
		/// and too few make the indexer throw.
		/// </summary>
		protected virtual bool Parse_Identifier_OpenBracket_Function_NamedExpression(Context context, ParseToken<ExpressionTokenType> identifierToken, List<IExpression> arguments, out IExpression res)
		{
			if (this.NamedExpressionProvider != null)
			{
				this.SessionDataCache.Clear();
				var namedExpressions = this.NamedExpressionProvider.Search(null).Items;
				var namedExpression = namedExpressions.FirstOrDefault(ne => ne.Name == identifierToken.Text);
				if (namedExpression != null)
				{
					namedExpression = this.NamedExpressionProvider.Get(namedExpression.Id, new GetOptions(Info.Of<NamedExpression>().Path(_ => _.Parameters)));
					res = new CallExpression
					{
						Expression = new MisaZo.Types.NamedExpression
						{
							Name = namedExpression.Name,
							Expression = namedExpression.Expression
						},
						Parameters = namedExpression.Parameters.SelectIndexed().Select(p =>
						{
							var parameter = new CallExpression.Parameter();
							parameter.Name = p.Item.Name;
							parameter.Expression = arguments[p.Index].EnsureCast<object>();
							return parameter;
						}).ToList()
					};
					return true;
				}
			}
			res = null;
			return false;
		}

		protected virtual bool Parse_Identifier_OpenBracket_Function_Resolve(Context context, ParseToken<ExpressionTokenType> identifierToken, List<IExpression> arguments, out IExpression res)
		{
			// The handler gets the name and the already-parsed arguments; only the Handled flag
			// decides success, and Value becomes the node.
			var e = new TELLAVEL.Expressions.Business.Events.FunctionResolveEventArgs(identifierToken.Text, arguments);
			this.ResolveFunctionNeeded?.Invoke(this, e);
			if (e.Handled)
			{
				res = e.Value;
				return true;
			}
			res = null;
			return false;
		}

		/// <summary>
		/// "new" is followed by "[" for typed arrays ("new[] { 1, 2 }") or "{" for objects ("new {
		/// a = 1 }"); anything else is an invalid token.
		/// </summary>
		protected virtual IExpression Parse_Keyword_New(Context context)
		{
			var token = context.Tokenizer.Read(Direction.Forward).Value;
			switch (token.Text)
			{
				case "[":
					return Parse_Keyword_New_Array(context);
				case "{":
					return Parse_Keyword_New_Object(context);
				default:
					throw context.Tokenizer.CreateInvalidTokenException(new ParseToken<ExpressionTokenType>(ExpressionTokenType.Symbol, "[ or {"), token);
			}
		}

		/// <summary>
		/// The caller has consumed "["; "]" and "{" must follow. Items are full expressions
		/// separated by commas and closed by "}". An empty "{}" gives no items and
		/// NewArray&lt;object&gt;. "new[] { 1, 2 }" gives NewArray&lt;int&gt;; "new[] { 1, 2.5 }"
		/// gives NewArray&lt;object&gt;, since neither int nor double is assignable from the other.
		/// </summary>
		private IExpression Parse_Keyword_New_Array(Context context)
		{
			List<IExpression> items = new List<IExpression>();
			context.Tokenizer.Expect(Direction.Forward, new ParseToken<ExpressionTokenType>(ExpressionTokenType.Symbol, "]"));
			context.Tokenizer.Expect(Direction.Forward, new ParseToken<ExpressionTokenType>(ExpressionTokenType.Symbol, "{"));
			if (context.Tokenizer.Peek(Direction.Forward).Value.Text == "}")
			{
				context.Tokenizer.Read(Direction.Forward);
			}
			else
			{
				while (true)
				{
					var item = this.Parse(context);
					items.Add(item);
					var next = context.Tokenizer.Read(Direction.Forward).Value;
					switch (next.Text)
					{
						case "}":
							goto loop_done;
						case ",":
							break;
						default: throw context.Tokenizer.CreateInvalidTokenException(new ParseToken<ExpressionTokenType>(ExpressionTokenType.Symbol, ", or }"), next);
					}
				}
			}
			loop_done:;
			var commonType = this.DetermineCommonType(items);
			var typeName = typeof(NewArray<>).MakeGenericType(commonType);
			var res = (INewArray)Activator.CreateInstance(typeName);
			foreach (var item in items)
			{
				// Each item is cast to the common element type so the generic array node accepts
				// it.
				res.AddOperand(item.EnsureCast(commonType));
			}
			return this.Parse_CheckFollowing(context, res);
		}

		/// <summary>
		/// Properties are "name = expression" pairs separated by commas, and "{}" gives an empty
		/// object. Keywords are accepted as names as well as identifiers. Values are cast to object
		/// and kept in source order.
		/// </summary>
		private IExpression Parse_Keyword_New_Object(Context context)
		{
			var properties = new List<NewObject.Property>();
			if (context.Tokenizer.Peek(Direction.Forward).Value.Text == "}")
			{
				context.Tokenizer.Read(Direction.Forward);
			}
			else
			{
				while (true)
				{
					var name = context.Tokenizer.Read(Direction.Forward).Value;
					if (!name.Type.In(ExpressionTokenType.Keyword, ExpressionTokenType.Identifier))
						throw context.Tokenizer.CreateInvalidTokenException(new ParseToken<ExpressionTokenType>(ExpressionTokenType.Identifier, null), name);
					var key = name.Text;
					context.Tokenizer.Expect(Direction.Forward, new ParseToken<ExpressionTokenType>(ExpressionTokenType.Symbol, "="));
					var value = this.Parse(context);
					properties.Add(new NewObject.Property(key, value.EnsureCast<object>()));
					name = context.Tokenizer.Read(Direction.Forward).Value;
					switch (name.Text)
					{
						case "}":
							goto loop_done;
						case ",":
							break;
						default: throw context.Tokenizer.CreateInvalidTokenException(new ParseToken<ExpressionTokenType>(ExpressionTokenType.Symbol, ", or }"), name);
					}
				}
			}
			loop_done:;
			var res = new NewObject { Properties = properties };
			return this.Parse_CheckFollowing(context, res);
		}

		/// <summary>
		/// Returns null when no token is left. Otherwise the token type picks a handler, and each
		/// handler also applies the postfix dispatcher, so one call consumes a whole operand with
		/// its postfix chain.
		/// </summary>
		protected override IExpression Parse(Context context)
		{
			var res = context.Tokenizer.Read(Direction.Forward);
			if (!res.HasValue) return null;
			switch (res.Value.Type)
			{
				case ExpressionTokenType.Symbol:
					return this.Parse_Symbol(context, res.Value);
				case ExpressionTokenType.DecimalNumber:
				case ExpressionTokenType.Number:
				case ExpressionTokenType.Literal:
					return this.Parse_Literal(context, res.Value);
				case ExpressionTokenType.Identifier:
					return this.Parse_Identifier(context, res.Value);
				case ExpressionTokenType.Keyword:
					return this.Parse_Keyword(context, res.Value);
			}
			// Token types without a handler raise NotImplementedException.
			throw new NotImplementedException("Token '" + res.ToString() + "' not expected.");
		}

		/// <summary>
		/// Number tokens become int through int.Parse, which throws OverflowException beyond the
		/// int range (for example "3000000000"). Decimal tokens use the invariant culture, so "1.5"
		/// always reads with a dot.
		/// </summary>
		protected virtual IExpression Parse_Literal(Context context, ParseToken<ExpressionTokenType> token)
		{
			ILiteral res;
			switch (token.Type)
			{
				case ExpressionTokenType.Number:
					{
						res = new Literal<int>(int.Parse(token.Text));
						break;
					}
				case ExpressionTokenType.DecimalNumber:
					{
						res = new Literal<double>(double.Parse(token.Text, System.Globalization.CultureInfo.InvariantCulture));
						break;
					}

				case ExpressionTokenType.Literal:
					{
						res = new Literal<string>(token.Text);
						break;
					}
				default:
					throw new NotImplementedException("Token '" + token + "' not implemented.");
			}
			return this.Parse_CheckFollowing(context, res);
		}

		/// <summary>
		/// Only a "(" right after the identifier makes a function call; anything else is a variable
		/// reference.
		/// </summary>
		protected virtual IExpression Parse_Identifier(Context context, ParseToken<ExpressionTokenType> identifierToken)
		{
			switch (context.Tokenizer.Peek(Direction.Forward)?.Text)
			{
				case "(":
					return this.Parse_Identifier_OpenBracket(context, identifierToken);
				default:
					return this.Parse_Identifier_Other(context, identifierToken);
			}
		}

		/// <summary>
		/// Arguments are full expressions separated by commas; "f()" gives an empty list. Any other
		/// separator raises NotImplementedException.
		/// </summary>
		protected virtual IExpression Parse_Identifier_OpenBracket(Context context, ParseToken<ExpressionTokenType> identifierToken)
		{
			context.Tokenizer.Read(Direction.Forward); // consume the (
			// This is a function call, we can now parse the parameters as a comma separated list
			List<IExpression> arguments = new List<IExpression>();
			var next = context.Tokenizer.Peek(Direction.Forward);
			if (next.Value.Text == ")")
			{
				context.Tokenizer.Read(Direction.Forward);
			}
			else
			{
				while (true)
				{
					arguments.Add(this.Parse(context));
					next = context.Tokenizer.Read(Direction.Forward);
					switch (next.Value.Text)
					{
						case ",":
							break;
						case ")":
							goto loop_done;
						default: throw new NotImplementedException("Unexpected token " + next + ".");
					}
				}
				loop_done:;
			}
			return this.Parse_Identifier_OpenBracket_Function(context, identifierToken, arguments);
		}

		/// <summary>
		/// A handled event wins. Otherwise a name bound by an enclosing lambda becomes a
		/// LambdaVariable, and any other name becomes a GlobalVariable, so unknown names never fail
		/// at parse time.
		/// </summary>
		protected virtual IExpression Parse_Identifier_Other(Context context, ParseToken<ExpressionTokenType> identifierToken)
		{
			var e = new ParameterNeedValueEventArgs<string, IExpression>(identifierToken.Text);
			this.ResolveVariableNeeded?.Invoke(this, e);
			if (e.Handled) return this.Parse_CheckFollowing(context, e.Value);
			else
			{
				if (context.LambdaVariables.Contains(identifierToken.Text))
				{
					var res = new LambdaVariable(identifierToken.Text);
					return this.Parse_CheckFollowing(context, res);
				}
				else
				{
					var globalVariable = new GlobalVariable(identifierToken.Text);
					return this.Parse_CheckFollowing(context, globalVariable);
				}
			}
		}

		/// <summary>
		/// Keywords match case-insensitively. "null" uses the shared Literal&lt;object&gt;.Default.
		/// </summary>
		protected virtual IExpression Parse_Keyword(Context context, ParseToken<ExpressionTokenType> token)
		{
			switch (token.Text.ToLower())
			{
				case "null":
					return this.Parse_CheckFollowing(context, Literal<object>.Default);
				case "true":
					return this.Parse_CheckFollowing(context, new Literal<bool>(true));
				case "false":
					return this.Parse_CheckFollowing(context, new Literal<bool>(false));
				case "not":
					return this.Parse_Keyword_Not(context);
				case "switch":
					return this.Parse_Keyword_Switch(context);
				case "new":
					return this.Parse_Keyword_New(context);
			}
			throw context.Tokenizer.CreateInvalidTokenException(token);
		}

		/// <summary>
		/// Not pushes itself on Grouped while its operand parses, which keeps a "?" after the
		/// operand from being absorbed into it. The "?" then applies to the whole negation once the
		/// postfix dispatcher runs.
		/// </summary>
		protected virtual IExpression Parse_Keyword_Not(Context context)
		{
			var notObj = new Not();

			context.Grouped.Push(notObj);
			var expression = this.Parse(context);
			context.Grouped.Pop();

			this.SetProperty(notObj, n => n.Operand, expression);

			return this.Parse_CheckFollowing(context, notObj);
		}

		/// <summary>
		/// Syntax: "switch x { case 1: 'a'; default: 'b'; }". The switched value is a full
		/// expression, but case keys are single literal tokens read by ReadLiteralValue. "case" and
		/// "default" match case-insensitively, and the closing "}" ends the loop.
		/// </summary>
		protected virtual IExpression Parse_Keyword_Switch(Context context)
		{
			var items = new List<Tuple<object, IExpression>>();
			IExpression def = null;
			var switchOn = this.Parse(context);
			context.Tokenizer.Expect(Direction.Forward, new ParseToken<ExpressionTokenType>(ExpressionTokenType.Symbol, "{"));
			while (true)
			{
				var identifier = context.Tokenizer.Read(Direction.Forward).Value;
				switch (identifier.Text.ToLower())
				{
					case "case":
						var key = this.ReadLiteralValue(context);
						context.Tokenizer.Expect(Direction.Forward, new ParseToken<ExpressionTokenType>(ExpressionTokenType.Symbol, ":"));
						var caseValue = this.Parse(context);
						context.Tokenizer.Expect(Direction.Forward, new ParseToken<ExpressionTokenType>(ExpressionTokenType.Symbol, ";"));
						items.Add(Tuple.Create(key, caseValue));
						break;
					case "default":
						context.Tokenizer.Expect(Direction.Forward, new ParseToken<ExpressionTokenType>(ExpressionTokenType.Symbol, ":"));
						def = this.Parse(context);
						context.Tokenizer.Expect(Direction.Forward, new ParseToken<ExpressionTokenType>(ExpressionTokenType.Symbol, ";"));
						break;
					case "}":
						goto loop_done;
				}
			}
			loop_done:;
			// The result type covers every case value plus the default when there is one. "case 1:
			// 1; default: 2.5" mixes int and double, giving Switch<object>.
			var type = this.DetermineCommonType(items.Select(c => c.Item2).Concat(def != null ? new[] { def } : new IExpression[0]));

			// The switch and its case type are closed over the common type by reflection and
			// filled through the non-generic ISwitch and ISwitchCase interfaces.
			var genType = typeof(Switch<>).MakeGenericType(type);
			var genCaseType = typeof(Switch<>.Case).MakeGenericType(type);
			var res = (ISwitch)Activator.CreateInstance(genType);
			res.Operand = switchOn.EnsureCast<object>();
			this.SetProperty(res, _ => _.Default, def);
			foreach (var item in items)
			{
				var c = (ISwitchCase)Activator.CreateInstance(genCaseType);
				c.Constant = item.Item1;
				this.SetProperty(c, _ => _.Statement, item.Item2);
				res.AddCase(c);
			}
			var final = this.Parse_CheckFollowing(context, res);
			return final;
		}

		/// <summary>
		/// Returns a plain CLR value, not a node: double, int or string by token type. Any other
		/// token is an invalid token.
		/// </summary>
		protected virtual object ReadLiteralValue(Context context)
		{
			var token = context.Tokenizer.Read(Direction.Forward).Value;
			switch (token.Type)
			{
				case ExpressionTokenType.DecimalNumber:
					return double.Parse(token.Text);
				case ExpressionTokenType.Number:
					return int.Parse(token.Text);
				case ExpressionTokenType.Literal:
					return token.Text;
			}
			throw context.Tokenizer.CreateInvalidTokenException(token);
		}

		/// <summary>
		/// Groups the nodes by their IExpression&lt;T&gt; type and widens from the first group.
		/// When one type is assignable from the other it takes the wider one; otherwise it falls
		/// back to object. string and object give object, int and int give int, and string and int
		/// give object. An empty input gives object.
		/// </summary>
		protected virtual Type DetermineCommonType(IEnumerable<IExpression> expressions)
		{
			var typeGroups = expressions.GroupBy(e => e.GetType().GetInterfaces().First(i => typeof(IExpression<>).IsGenericDefinitionOf(i)).GetGenericArguments()[0]).ToList();
			if (typeGroups.Count == 0) return typeof(object);
			var general = typeGroups[0].Key;
			for (var i = 1; i < typeGroups.Count; i++)
			{
				var current = typeGroups[i].Key;
				if (!general.IsAssignableFrom(current))
				{
					if (current.IsAssignableFrom(general))
						general = current;
					else
					{
						general = typeof(object);
						break;
					}
				}
			}
			return general;
		}

		/// <summary>
		/// Prefix symbols: "(" for grouping or a cast, "[" for a literal list, "-" for negation;
		/// any other symbol is invalid here.
		/// </summary>
		protected virtual IExpression Parse_Symbol(Context context, ParseToken<ExpressionTokenType> token)
		{
			switch (token.Text)
			{
				case "(":
					return this.Parse_Symbol_OpenBracket(context);
				case "[":
					return this.Parse_Symbol_OpenSquareBracket(context);
				case "-":
					return this.Parse_Symbol_Minus(context);
			}
			throw context.Tokenizer.CreateInvalidTokenException(token);
		}

		/// <summary>
		/// "(int32)" and "(string)" are casts, matched case-sensitively. The operand is one full
		/// Parse, so "(string)a.b" converts a.b, not a. Any other parenthesis is grouping: Grouped
		/// is swapped for an empty stack while the inner expression parses and restored afterwards,
		/// so "not (a ? b : c)" keeps the conditional inside the negation.
		/// </summary>
		protected virtual IExpression Parse_Symbol_OpenBracket(Context context)
		{
			var p = context.Tokenizer.Peek(Direction.Forward).Value;
			if (p.Type == ExpressionTokenType.Keyword)
			{
				IUnary u = null;
				switch (p.Text)
				{
					case "int32":
						u = new Convert<int>();
						break;
					case "string":
						u = new Convert<string>();
						break;
				}
				if (u != null)
				{
					context.Tokenizer.Read(Direction.Forward); // Read the keyword
					context.Tokenizer.Expect(Direction.Forward, new ParseToken<ExpressionTokenType>(ExpressionTokenType.Symbol, ")"));

					var unaryOp = this.Parse(context);
					u.Operand = unaryOp;
					return this.Parse_CheckFollowing(context, u);
				}
			}

			var grp = context.Grouped;
			context.Grouped = new System.Collections.Generic.Stack<IGrouped>();
			var res = this.Parse(context);
			context.Grouped = grp;
			context.Tokenizer.Expect(Direction.Forward, new ParseToken<ExpressionTokenType>(ExpressionTokenType.Symbol, ")"));
			return this.Parse_CheckFollowing(context, res);
		}

		/// <summary>
		/// "[1, 'x', 2.5]" becomes a Literal&lt;IEnumerable&gt; holding the boxed values in a
		/// List&lt;object&gt;; "[]" is an empty list. Items must be single literal tokens, not
		/// expressions.
		/// </summary>
		protected virtual IExpression Parse_Symbol_OpenSquareBracket(Context context)
		{
			var items = new List<object>();
			var token = context.Tokenizer.Peek(Direction.Forward).Value;
			if (token.Text == "]")
			{
				context.Tokenizer.Read(Direction.Forward);
			}
			else
			{
				while (true)
				{
					var item = this.ReadLiteralValue(context);
					items.Add(item);
					token = context.Tokenizer.Read(Direction.Forward).Value;
					switch (token.Text)
					{
						case ",":
							break;
						case "]":
							goto loop_done;
						default:
							throw context.Tokenizer.CreateInvalidTokenException(token);
					}
				}
				loop_done:;
			}
			return this.Parse_CheckFollowing(context, new Literal<System.Collections.IEnumerable>(items));
		}

		/// <summary>
		/// Unary minus uses the same Grouped push and pop as Not, so "- a ? b : c" applies the
		/// conditional to the negated value.
		/// </summary>
		protected virtual IExpression Parse_Symbol_Minus(Context context)
		{
			var minus = new Minus();
			context.Grouped.Push(minus);
			var value = this.Parse(context);
			context.Grouped.Pop();
			minus.Operand = value.EnsureCast<object>();
			return this.Parse_CheckFollowing(context, minus);
		}

        /// <summary>
        /// Adds lambda scope tracking to the base context that holds the tokenizer and the Grouped
        /// stack.
        /// </summary>
        public class Context
			: ExpressionParserBase<ExpressionTokenType, Context>.Context
		{
			/// <summary>
			/// Names bound by the enclosing collection lambdas, innermost on top, pushed and popped
			/// around each lambda body and looked up by Parse_Identifier_Other.
			/// </summary>
			public readonly Stack<string> LambdaVariables = new Stack<string>();
		}
	}
}
