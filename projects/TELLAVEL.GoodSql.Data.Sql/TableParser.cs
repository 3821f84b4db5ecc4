/*
 * Parses the parenthesised column list of a table definition, starting at position, into the given
 * Table: its columns, identity settings and primary key or unique indexes. Parse reads tokens
 * until columnsDone is set. Identifiers go to Parse_Identifier, which handles one column
 * definition, and keywords go to Parse_Keyword, which handles table-level constraints.
 * Parse_Identifier reads the column type with TypeParser, then runs a postfix state machine,
 * dispatching each token to the Parse_Identifier_ method named after the current PostfixesState.
 * All progress lives in a shared Context, and position receives the offset after the last token
 * read.
 */
using System;
using TELLAVEL.GoodSql.Data.Interfaces;
using MisaZo.Helpers;
using MisaZo.Types;
using MisaZo.Types.Expression;
using TELLAVEL.Databases.Objects;
using MisaZo.Enums;

namespace TELLAVEL.GoodSql.Data.Sql
{
	public class TableParser : Parser, ITableParser
	{
		/// <summary>
		/// The first token must be "("; tokens that are neither identifiers nor keywords are
		/// skipped, and running out of tokens ends the loop without an error.
		/// </summary>
		public void Parse(string query, ref int position, Table table)
		{
			var context = new Context()
				{
					pos				= position,
					columnsDone		= false,
					query			= query,
					table			= table
				};

			var t = Read(query, Direction.Forward, ref context.pos);
			if (t == null)
				ThrowNoToken();
			if (t.Value.Text != "(")
				throw ThrowBadToken(t.Value);

			while (!context.columnsDone)
			{
				t = Read(query, Direction.Forward, ref context.pos);
				if (t == null)
					break;
				switch (t.Value.Type)
				{
					case TokenType.Identifier:
						Parse_Identifier(context, t);
						break;
					case TokenType.Keyword:
						Parse_Keyword(context, t);
						break;
				}
			}
			position = context.pos;
		}

		/// <summary>
		/// Tracks where the parser is inside a column's postfixes; the identity states follow the
		/// token sequence identity ( start , step ).
		/// </summary>
		enum PostfixesState
		{
			None,
			AfterNot,
			AfterNull,
			AfterIdentity,
			AfterIdentityBracketOpen,
			AfterIdentityFirstNumber,
			AfterIdentityComma,
			AfterIdentitySecondNumber,
			AfterIdentityBracketClose,
			AfterConstraint,
			AfterConstraintName
		}

		/// <summary>
		/// Mutable state shared by every parse step: pos is the read offset, column is the column
		/// being defined, postfixesDone ends one column definition and columnsDone ends the whole
		/// list.
		/// </summary>
		class Context
		{
			public PostfixesState state;
			public int pos;
			public bool columnsDone;
			public string query;
			public Table table;
			public Column column;
			public bool postfixesDone;
		}

		/// <summary>
		/// Worked case "id int not null identity(1,1),": column id gets type int; not leads to
		/// AfterNot, null leads to AfterNull with Nullable false, identity sets Table.Identity,
		/// then the tokens ( 1 , 1 ) set Start 1 and Step 1, and the comma ends the column.
		/// </summary>
		void Parse_Identifier(Context context, ParseToken<TokenType>? token)
		{
			context.column = new Column()
				{
					Name = token.Value.Text,
					TypeWithLength = new TypeParser().Parse(context.query, ref context.pos)
				};
			context.table.Columns.Add(context.column);
			context.state = PostfixesState.None;

			context.postfixesDone = false;
			while (!context.postfixesDone)
			{
				token = Read(context.query, Direction.Forward, ref context.pos);
				// Returning here leaves columnsDone unset; Parse then finds no token and stops.
				if (token == null)
					return;//If there are no more symvols left.
				FlowHelper.CallEnumMethod<TableParser, PostfixesState, Action<Context, ParseToken<TokenType>?>>(
					this, "Parse_Identifier_", context.state,
					a => a(context, token),
					Parse_Identifier_Default);
			}
		}

		/// <summary>
		/// Handles tokens directly after the type or after a constraint clause. Matching is exact,
		/// so keywords are expected in lower case, and any unknown token throws
		/// NotImplementedException.
		/// </summary>
		void Parse_Identifier_None(Context context, ParseToken<TokenType>? token)
		{
			switch (token.Value.Text)
			{
				case "not":
					context.state = PostfixesState.AfterNot;
					break;
				case "null":
					context.state = PostfixesState.AfterNull;
					context.column.Nullable = true;
					break;
				case ",":
					context.postfixesDone = true;
					break;
				case ")":
					context.postfixesDone = true;
					context.columnsDone = true;
					break;
				// Stray primary and key words are consumed with no effect.
				case "primary":
				case "key":
					break;
				case "constraint":
					context.state = PostfixesState.AfterConstraint;
					break;
				case "identity":
					context.state = PostfixesState.AfterIdentity;
					context.table.Identity = new Identity()
					{
						Column = context.column	
					};
					break;
				// Skips the one token that follows collate, the collation name, without storing
				// it.
				case "collate":
					token = Read(context.query, Direction.Forward, ref context.pos);
					break;
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Only "null" is accepted here, and it marks the column as not nullable.
		/// </summary>
		void Parse_Identifier_AfterNot(Context context, ParseToken<TokenType>? token)
		{
			switch (token.Value.Text)
			{
				case "null":
					context.state = PostfixesState.AfterNull;
					context.column.Nullable = false;
					break;
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Accepts the same postfixes as None except not and collate.
		/// </summary>
		void Parse_Identifier_AfterNull(Context context, ParseToken<TokenType>? token)
		{
			switch (token.Value.Text)
			{
				case "identity":
					context.state = PostfixesState.AfterIdentity;
					context.table.Identity = new Identity()
					{
						Column = context.column	
					};
					break;
				case "primary":
				case "key":
					break;
				case "constraint":
					context.state = PostfixesState.AfterConstraint;
					break;
				case ",":
					context.postfixesDone = true;
					break;
				case ")":
					context.postfixesDone = true;
					context.columnsDone = true;
					break;
				default:
					throw new NotImplementedException();
			}
		}

		void Parse_Identifier_AfterIdentity(Context context, ParseToken<TokenType>? token)
		{
			switch (token.Value.Text)
			{
				case "(":
					context.state = PostfixesState.AfterIdentityBracketOpen;
					break;
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// The start value is parsed with int.Parse, so a value outside the int range throws;
		/// "identity(100, 5)" gives Start 100 and, two states later, Step 100's partner Step 5.
		/// </summary>
		void Parse_Identifier_AfterIdentityBracketOpen(Context context, ParseToken<TokenType>? token)
		{
			switch (token.Value.Type)
			{
				case TokenType.IntegerLiteral:
					context.state = PostfixesState.AfterIdentityFirstNumber;
					context.table.Identity.Start = int.Parse(token.Value.Text);
					break;
				default:
					throw new NotImplementedException();
			}
		}

		void Parse_Identifier_AfterIdentityFirstNumber(Context context, ParseToken<TokenType>? token)
		{
			switch (token.Value.Text)
			{
				case ",":
					context.state = PostfixesState.AfterIdentityComma;
					break;
				default:
					throw new NotImplementedException();
			}
		}

		void Parse_Identifier_AfterIdentityComma(Context context, ParseToken<TokenType>? token)
		{
			switch (token.Value.Type)
			{
				case TokenType.IntegerLiteral:
					context.state = PostfixesState.AfterIdentitySecondNumber;
					context.table.Identity.Step = int.Parse(token.Value.Text);
					break;
				default:
					throw new NotImplementedException();
			}
		}

		void Parse_Identifier_AfterIdentitySecondNumber(Context context, ParseToken<TokenType>? token)
		{
			switch (token.Value.Text)
			{
				case ")":
					context.state = PostfixesState.AfterIdentityBracketClose;
					break;
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Only "," or ")" may follow the closing bracket, so identity must be the last postfix of
		/// its column.
		/// </summary>
		void Parse_Identifier_AfterIdentityBracketClose(Context context, ParseToken<TokenType>? token)
		{
			switch (token.Value.Text)
			{
				case ",":
					context.postfixesDone = true;
					break;
				case ")":
					context.postfixesDone = true;
					context.columnsDone = true;
					break;
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// The token taken here is treated as the constraint name and is not checked or stored.
		/// </summary>
		void Parse_Identifier_AfterConstraint(Context context, ParseToken<TokenType>? token)
		{
			context.state = PostfixesState.AfterConstraintName;
		}

		/// <summary>
		/// "primary" must be followed by "key" and creates a clustered unique primary key index on
		/// the current column. For "default ((0))" the counter n goes 1, 2, then back to 1 and 0,
		/// which stops the loop, so the whole expression is skipped. If the token after default is
		/// not "(", that single token is skipped as the value. The state then returns to None, so
		/// further postfixes can follow.
		/// </summary>
		void Parse_Identifier_AfterConstraintName(Context context, ParseToken<TokenType>? token)
		{
			switch (token.Value.Text)
			{
				case "primary":
					Expect(context.query, "key", ref context.pos);
					var i = new Index()
						{
							Style = IndexStyle.PrimaryKey,
							Type = IndexType.ClusteredUnique
						};
					i.Columns.Add(new Index.IndexedColumn()
						{
							Column = context.column,
							Direction = Direction.Forward
						});
					context.table.Indexes.Add(i);
					context.state = PostfixesState.None;
					break;
				case "default":
					token = Read(context.query, Direction.Forward, ref context.pos);
					if (token.Value.Text == "(")
					{
						var n = 1;
						do
						{
							token = Read(context.query, Direction.Forward, ref context.pos);
							switch (token.Value.Text)
							{
								case "(":
									n++;
									break;
								case ")":
									n--;
									break;
							}
						}
						while (n > 0);
					}
					context.state = PostfixesState.None;
					break;
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Called for states that have no handler of their own; the token is consumed and nothing
		/// else happens.
		/// </summary>
		void Parse_Identifier_Default(Context context, ParseToken<TokenType>? token)
		{
		}

		/// <summary>
		/// Handles table-level primary key and unique clauses, and any other keyword throws.
		/// </summary>
		void Parse_Keyword(Context context, ParseToken<TokenType>? token)
		{
			switch (token.Value.Text)
			{
				case "primary":
					{
						Expect(context.query, "key", ref context.pos);
						Expect(context.query, "(", ref context.pos);
						var i = new Index()
							{
								Style = IndexStyle.PrimaryKey,
								Type = IndexType.ClusteredUnique
							};
						context.table.Indexes.Add(i);
						do
						{
							token = Read(context.query, Direction.Forward, ref context.pos);
							// Indexed columns are new Column objects that hold only a name and are
							// not linked to the Column instances in Table.Columns; the loop reads
							// a name and then a separator until the separator is ")".
							i.Columns.Add(new Index.IndexedColumn()
								{
									Column = new Column()
										{
											Name = token.Value.Text
										},
									Direction = Direction.Forward
								});
							token = Read(context.query, Direction.Forward, ref context.pos);
						}
						while (token.Value.Text != ")");
						token = Read(context.query, Direction.Forward, ref context.pos);
						// After the constraint, ")" ends the column list, while "," lets Parse
						// continue.
						switch (token.Value.Text)
						{
							case ",":
								break;
							case ")":
								context.columnsDone = true;
								break;
							default:
								throw new NotImplementedException();
						}
					}
					break;
				case "unique":
					{
						// An optional clustered or nonclustered word is read and accepted; either
						// way the index gets Style Constraint and Type ClusteredUnique. If the
						// token just read is not "(", the next token must be "(", so both "unique
						// (a)" and "unique clustered (a)" parse.
						token = Read(context.query, Direction.Forward, ref context.pos);
						switch (token.Value.Text.ToLower())
						{
							case "nonclustered":
								break;
							case "clustered":
								break;
						}
						if (token.Value.Text != "(")
							Expect(context.query, "(", ref context.pos);
						var i = new Index()
							{
								Style = IndexStyle.Constraint,
								Type = IndexType.ClusteredUnique
							};
						context.table.Indexes.Add(i);
						while (true)
						{
							token = Read(context.query, Direction.Forward, ref context.pos);
							i.Columns.Add(new Index.IndexedColumn()
								{
									Column = new Column()
										{
											Name = token.Value.Text
										},
									Direction = Direction.Forward
								});
							token = Read(context.query, Direction.Forward, ref context.pos);
							if (token.Value.Text == ")")
								break;
						}
						token = Read(context.query, Direction.Forward, ref context.pos);
						switch (token.Value.Text)
						{
							case ",":
								break;
							case ")":
								context.columnsDone = true;
								break;
							default:
								throw new NotImplementedException();
						}
					}
					break;
				default:
					throw new NotImplementedException();
			}
		}
	}
}
