/*
 * Parses SQL text (T-SQL dialect) into an expression tree: full SELECT queries with their clauses,
 * and the scalar and boolean expressions inside them. Control enters through Parse, which reads
 * one token and dispatches on its type to keyword, identifier or literal handlers. Each handler
 * builds a node and passes it to Parse_TryExpression, which peeks at the next token to decide
 * whether the node is the left operand of an operator, IS, BETWEEN, IN or NOT continuation.
 * Methods work on a local copy of the position and write it back through the ref parameter only
 * when a construct is accepted, so a rejected attempt leaves the caller's position where it was.
 * The two overrides connect the inherited tokenizer-driven parser to this position-based one by
 * reading and writing the reader's private offset, and ExpandStars replaces `*` columns with
 * concrete columns from the FROM and joined sources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELLAVEL.GoodSql.Data.Interfaces;
using TELLAVEL.Databases.Objects;
using TELLAVEL.Databases.Objects.Expression;
using MisaZo.Types;
using MisaZo.Enums;
using MisaZo.Helpers;
using System.Reflection;
using System.IO;
using MisaZo.Expressions;
using MisaZo.Types.Expression;
using MisaZo;
using Column = TELLAVEL.Databases.Objects.Expression.Column;
using Table = TELLAVEL.Databases.Objects.Expression.Table;
using Variable = TELLAVEL.Databases.Objects.Expression.Variable;

namespace TELLAVEL.GoodSql.Data.Sql
{
    /// <summary>
    /// Recursive-descent parser for SQL structure layered on the inherited operator parser: binary
    /// operators are handed to the base class through a temporary Context, and everything else is
    /// parsed here by walking tokens with explicit positions.
    /// </summary>
    public class QueryParser : Parser, IQueryParser
    {
        /// <summary>
        /// Keywords that can follow an expression but never start or continue one. Parse_Keyword
        /// returns null for them and Parse_TryExpression stops at them, so clause parsing can pick
        /// them up. The set uses the default case-sensitive string comparer, so matching depends on
        /// token text arriving in lower case.
        /// </summary>
        private static readonly HashSet<string> _nonExpressionKeywords = new HashSet<string>(new string[] {
            "select", "from", "into", "inner", "left", "right", "full", "outer", "join", "where",
            "cross", "order", "group", "asc", "desc", "union", "as", "update", "insert", "delete",
            "having",
            "case", "when", "then", "else", "end",
            "begin", "exec", "set", "return", "declare", "create", "alter", "drop",
            "on", "off", "for", "with",
            "if", "rollback", "commit"
        });
        /// <summary>
        /// The inherited operator table with a LIKE entry appended at the end; BinaryExpressions
        /// exposes this extended array to the base parser.
        /// </summary>
        protected static readonly Tuple<string, Func<IBinary>, bool>[] _binaryExpressions = Expressions.Business.Types.ExpressionParserBase<TokenType, Context>._binaryExpressions.Concat(new Tuple<string, Func<IBinary>, bool>[] {
            new Tuple<string, Func<IBinary>, bool>("LIKE", () => new Like(), false)
        }).ToArray();


        /// <summary>
        /// Lazily produces the columns a `*` stands for in one FROM or JOIN source. For a table it
        /// yields one column per entry in the table's already-loaded column metadata, prefixed with
        /// the source alias or else the table name; e.g. `FROM Users u` with columns Id and Name
        /// yields u.Id and u.Name. For a subquery it expands the subquery's own select list
        /// recursively and prefixes each result with the subquery alias. Any other kind of source
        /// yields nothing.
        /// </summary>
        private IEnumerable<AliasedItem> ExpandStar_StarTable(AliasedItem source, ConnectionString connectionString, Database database)
        {
            if (source.Item is Table table)
            {
                // No metadata lookup happens here; the columns must already be present on the
                // table object.
                foreach (var column in table.Name.Columns)
                    yield return new AliasedItem
                    {
                        Item = new Column
                        {
                            Name = column.Name,
                            Prefix = source.Alias ?? table.Name.Name
                        }
                    };
            }
            else if (source.Item is Query query)
                foreach (var item in ExpandStars(query, connectionString, database))
                    yield return new AliasedItem
                    {
                        Item = new Column
                        {
                            Name = item.Alias ?? (item.Item as Column)?.Name,
                            Prefix = source.Alias
                        }
                    };
        }
        /// <summary>
        /// Consumes the alias token the caller already peeked and passed in, stores its text, then
        /// looks for table hints after the alias, as in `Users u WITH (NOLOCK)`.
        /// </summary>
        private void ParseAliasedItem_Alias(string query, ref int position, ContextType? context, AliasedItem res, ref int pos, ParseToken<TokenType>? token)
        {
            Read(query, Direction.Forwards, ref pos);
            res.Alias = token.Value.Text;
            ParseAliasedItem_WithHints_Check(query, ref position, context, res, ref pos);
        }
        /// <summary>
        /// Recognises a hint block beginning with either `WITH (` or a bare `(`; any other next
        /// token leaves pos unchanged. After WITH the bracket is required and its absence raises.
        /// </summary>
        private void ParseAliasedItem_WithHints_Check(string query, ref int position, ContextType? context, AliasedItem res, ref int pos)
        {
            var check = Peek(query, Direction.Forwards, pos);
            switch (check?.Text)
            {
                case "with":
                    Read(query, Direction.Forwards, ref pos);
                    ExpectOrThrow(query, "(", ref pos);
                    ParseAliasedItem_WithHints_Do(query, ref position, context, res, ref pos);
                    break;
                // The bare bracket is consumed here so the hint reader starts at the hint name in
                // both cases.
                case "(":
                    Read(query, Direction.Forwards, ref pos);
                    ParseAliasedItem_WithHints_Do(query, ref position, context, res, ref pos);
                    break;
            }
        }
        /// <summary>
        /// Reads exactly one hint name followed by the closing bracket. NOLOCK marks the item as a
        /// dirty read; the cast assumes the item is a table, so an aliased subquery with a hint
        /// raises InvalidCastException.
        /// </summary>
        private void ParseAliasedItem_WithHints_Do(string query, ref int position, ContextType? context, AliasedItem res, ref int pos)
        {
            var token = Read(query, Direction.Forwards, ref pos).Value;

            switch (token.Text)
            {
                case "nolock":
                    ((Table)res.Item).Dirty = true;
                    break;

                default:
                    throw new NotImplementedException();
            }

            ExpectOrThrow(query, ")", ref pos);
        }
        /// <summary>
        /// Bridge used when the base parser asks for an operand: it reads the base tokenizer's
        /// private reader and its current offset, parses from there with the position-based Parse,
        /// and writes the advanced offset back so the tokenizer resumes after the consumed text.
        /// The field lookups depend on the private field names `_tr` and `_pos`; if either is
        /// absent GetField returns null and the call fails.
        /// </summary>
        protected override IExpression Parse(Context context)
        {
            // HACK HACK HACK
            var tr = (MisaZo.Types.TwoWayStringReader)typeof(Expressions.Business.Types.TokenizerBase<TokenType>).GetField("_tr", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(context.Tokenizer);
            // The offset is read through StringReader's field, so the reader object must derive
            // from StringReader.
            var pos = (int)typeof(StringReader).GetField("_pos", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tr);

            // Grouped is a stack; only its top entry is passed on, or null when it is empty.
            var res = Parse(context.Query, ref pos, context.ContextType, context.Grouped.Count > 0 ? context.Grouped.Peek() : null);

            // Writing the offset back must follow the parse; without it the base tokenizer would
            // re-read the tokens just consumed.
            typeof(StringReader).GetField("_pos", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(tr, pos);

            return res;
        }
        /// <summary>
        /// Same bridging as the override above, but instead of starting a new operand it offers the
        /// already-parsed `left` to Parse_TryExpression so a trailing IS, BETWEEN, IN, NOT or
        /// operator can extend it; position and pos both start at the tokenizer's current offset.
        /// </summary>
        protected override IExpression Parse_CheckFollowing(Context context, IExpression left)
        {
            // HACK HACK HACK
            var tr = (MisaZo.Types.TwoWayStringReader)typeof(Expressions.Business.Types.TokenizerBase<TokenType>).GetField("_tr", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(context.Tokenizer);
            var pos = (int)typeof(StringReader).GetField("_pos", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tr);

            var res = Parse_TryExpression(context.Query, ref pos, context.ContextType, context.Grouped.Count > 0 ? context.Grouped.Peek() : null, left, pos);

            typeof(StringReader).GetField("_pos", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(tr, pos);

            return res;
        }
        /// <summary>
        /// Handles an expression that begins with a keyword token. On entry `position` still points
        /// at the keyword and `pos` is just past it; branches that accept the keyword either assign
        /// position themselves or pass it by ref to a helper that does.
        /// </summary>
        private IExpression Parse_Keyword(string query, ref int position, ContextType? contextType, int pos, string keyword)
        {
            switch (keyword)
            {
                // A star is allowed anywhere in the Select context. Elsewhere it is accepted only
                // as the argument of COUNT, found by reading backwards from `position`: the
                // previous token must be `(` and the one before it `count` in any case. So
                // `COUNT(*)` in HAVING passes while `SUM(*)` raises, and a missing context raises
                // before either check.
                case "*":
                    if (contextType == null)
                        throw ThrowContextNeeded();
                    if (contextType != ContextType.Select)
                    {
                        var isCount = false;
                        {
                            int pos2 = position;
                            string prevToken = Read(query, Direction.Backwards, ref pos2)?.Text;
                            if (prevToken == "(")
                            {
                                prevToken = Read(query, Direction.Backwards, ref pos2)?.Text;
                                if (CompareHelper.AreEqualCaseInsensitive(prevToken, "count"))
                                    isCount = true;
                            }
                        }
                        if (!isCount)
                            throw new Exception("Token which can only appear in " + ContextType.Select + " was found in " + contextType + ".");
                    }
                    position = pos;
                    // Returns an unprefixed star column without looking for a following operator;
                    // qualified stars such as `t.*` arrive through Parse_Identifier_Dot instead.
                    return new Column { Name = "*" };

                // Parsed from `position`, not `pos`, because ParseQuery reads the SELECT keyword
                // itself.
                case "select":
                    return ParseQuery(query, ref position);

                // The semicolon is consumed and null is returned, which callers treat as the end
                // of the statement.
                case ";":
                    // Exit
                    position = pos;
                    return null;

                case "(":
                    return Parse_Keyword_OpenBracket(query, ref position, contextType, pos);

                case "case":
                    return Parse_Keyword_Case(query, ref position, contextType, pos);

                case "cast":
                    return Parse_Keyword_Cast(query, ref position, contextType, pos);

                // Parses `EXISTS (subquery)` and then lets Parse_TryExpression continue it, so
                // `EXISTS (...) AND x = 1` becomes one expression.
                case "exists":
                    Expect(query, "(", ref pos);
                    var existsQuery = ParseQuery(query, ref pos);
                    Expect(query, ")", ref pos);
                    return Parse_TryExpression(query, ref position, contextType, null, new Exists(existsQuery), pos);

                // NULL is returned without a continuation check, so an operator written after NULL
                // is not joined to it here.
                case "null":
                    position = pos;
                    return new Literal<object>((object)null);

                // Prefix NOT parses one full expression, including any continuation Parse
                // attaches, and negates it; the cast raises InvalidCastException if that
                // expression is not boolean-typed.
                case "not":
                    var not = Parse(query, ref pos, contextType);
                    position = pos;
                    return new Not((IExpression<bool>)not);

                // These date functions are tokenised as keywords, so after consuming `(` they are
                // redirected into the ordinary function-call path with the keyword as the function
                // name.
                case "dateadd":
                case "datepart":
                case "datediff":
                    Expect(query, "(", ref pos);

                    return Parse_Identifier_OpenBracket(query, ref position, contextType, null, new List<string> {
                        keyword
                    }, pos);

                // LEFT and RIGHT are also join keywords; reaching this point means they appear
                // where an expression is expected, so they are treated as function names.
                case "right":
                case "left":
                    Expect(query, "(", ref pos);

                    // This is the special case where a function is called

                    return Parse_Identifier_OpenBracket(query, ref position, contextType, null, new List<string> {
                        keyword
                    }, pos);

                // Returns null without moving `position`, so the caller sees nothing consumed and
                // the keyword remains for clause parsing.
                default:
                    if (_nonExpressionKeywords.Contains(keyword))
                        // These keywords are not expressions, so we return null and the caller knows about it
                        return null;

                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// The meaning of `(` depends on context: a derived table in FROM, the `TOP (n)` value in
        /// SelectTop, a grouping bracket in WHERE and SELECT, and a subquery or value list after
        /// IN. Any other context returns null with position unchanged.
        /// </summary>
        private IExpression Parse_Keyword_OpenBracket(string query, ref int position, ContextType? context, int pos)
        {
            switch (context)
            {
                case ContextType.From:
                    // ( is a subquery here, and we ellect to parse it as a query
                    var fromQuery = ParseQuery(query, ref pos);
                    Expect(query, ")", ref pos);
                    position = pos;
                    return fromQuery;

                // The TOP value is parsed in Select context and returned without a continuation
                // check.
                case ContextType.SelectTop:
                    var top = Parse(query, ref pos, ContextType.Select, null);
                    Expect(query, ")", ref pos);
                    position = pos;
                    return top;

                // The bracketed expression becomes the left operand of whatever follows, so in `(a
                // + b) * 2` the `*` is seen after the `)`.
                case ContextType.Where:
                case ContextType.Select:
                    var exp = Parse(query, ref pos, context, null);
                    Expect(query, ")", ref pos);
                    return Parse_TryExpression(query, ref position, context, null, exp, pos);

                // After IN a bracket holds either a subquery or a value list; only a leading
                // SELECT selects the subquery form.
                case ContextType.In:
                    var peek = Peek(query, Direction.Forwards, pos);

                    // Okay, this might be a select here - we will assume it's a query always
                    if (peek?.Text == "select")
                    {
                        var query1 = ParseQuery(query, ref pos);
                        Expect(query, ")", ref pos);
                        position = pos;
                        return query1;
                    }

                    // Hey, we have a multiple expression here
                    var res = new NewArray();

                    // Collects operands until a `)` is peeked; a comma between operands is
                    // consumed when present, but a missing comma does not stop the loop, the next
                    // operand is simply parsed. E.g. `(1, 2, 3)` yields a NewArray with three
                    // operands.
                    while (peek?.Text != ")")
                    {
                        // Parse something, but it should not be another multi
                        var exp2 = Parse(query, ref pos, ContextType.Select);

                        res.Operands.Add(exp2.EnsureCast<object>());

                        // Operand should be delimited either by commas, or a )

                        peek = Peek(query, Direction.Forwards, pos);
                        if (peek?.Text == ",")
                        {
                            Read(query, Direction.Forwards, ref pos);
                            peek = Peek(query, Direction.Forwards, pos);
                        }
                    }

                    // Consume the )
                    Expect(query, ")", ref pos);

                    position = pos;
                    return res;
            }

            return null;
        }
        /// <summary>
        /// Parses both CASE forms. A simple CASE such as `CASE x WHEN 1 THEN 'a' END` builds a
        /// CaseSwitch with a key and key/value pairs; a searched CASE such as `CASE WHEN a &gt; 1
        /// THEN 'a' END` builds a CaseIf with condition/value pairs. Both loop while the current
        /// token is WHEN, then accept an optional ELSE value and require END, and the result is
        /// passed on to Parse_TryExpression.
        /// </summary>
        private IExpression Parse_Keyword_Case(string query, ref int position, ContextType? context, int pos)
        {
            var token = Peek(query, Direction.Forwards, pos);
            if (token == null)
                throw ThrowNoToken();

            CaseBase attr;

            // The peeked token decides the form: anything other than WHEN means a key expression
            // comes first.
            if (token.Value.Text != "when")
            {
                var kase = new CaseSwitch();
                attr = kase;
                kase.Key = (IExpression<object>)Parse(query, ref pos, context);
                // The token after the key should be WHEN; if it is not, the loop body is skipped
                // and the token is checked for ELSE or END below, so `CASE x END` is accepted with
                // no branches.
                token = Read(query, Direction.Forwards, ref pos);

                while (token.Value.Text == "when")
                {
                    var key = Parse(query, ref pos, context);
                    token = Read(query, Direction.Forwards, ref pos);
                    if (token == null)
                        throw ThrowNoToken();
                    if (token.Value.Text != "then")
                        throw ThrowBadToken(token.Value);
                    var value = Parse(query, ref pos, context);
                    kase.Whens.Add(new CaseSwitch.When
                    {
                        Key = (IExpression<object>)key,
                        Value = (IExpression<object>)value
                    });

                    token = Read(query, Direction.Forwards, ref pos);
                    if (token == null)
                        throw ThrowNoToken();
                }
            }
            else
            {
                var kase = new CaseIf();
                attr = kase;

                // Consumes the WHEN that was only peeked; `token` still holds it, so the loop
                // below is entered.
                Read(query, Direction.Forwards, ref pos);

                while (token.Value.Text == "when")
                {
                    var cond = Parse(query, ref pos, context);
                    token = Read(query, Direction.Forwards, ref pos);
                    if (token == null)
                        throw ThrowNoToken();
                    if (token.Value.Text != "then")
                        throw ThrowBadToken(token.Value);
                    var value = Parse(query, ref pos, context);
                    // A condition that is not already boolean-typed is wrapped in an implicit
                    // conversion to bool.
                    kase.Whens.Add(new CaseIf.When
                    {
                        Condition = (cond as IExpression<bool>) ?? new CastImplicit<bool>((IExpression<object>)cond),
                        Value = (IExpression<object>)value
                    });

                    token = Read(query, Direction.Forwards, ref pos);
                    if (token == null)
                        throw ThrowNoToken();
                }
            }

            // After the loop `token` is the word that ended it, which must be ELSE or END;
            // anything else raises.
            if (token.Value.Text == "else")
            {
                // One more expression, then must close with end
                attr.ElseValue = (IExpression<object>)Parse(query, ref pos, context);
                Expect(query, "end", ref pos);
            }
            else if (token.Value.Text != "end")
            {
                throw ThrowBadToken(token.Value);
            }

            // At this point `pos` is just past END, so the continuation check starts after the
            // whole CASE.
            return Parse_TryExpression(query, ref position, context, null, attr, pos);
        }
        /// <summary>
        /// Parses `CAST(expr AS type)` when CAST arrives as a keyword token; the type, including
        /// any size, is read by a separate TypeParser starting at the type name.
        /// </summary>
        private IExpression Parse_Keyword_Cast(string query, ref int position, ContextType? context, int pos)
        {
            Expect(query, "(", ref pos);
            // Parse one expression, then expect as, listing the typeDef, closed by a parenthesism
            var exp = Parse(query, ref pos, context);
            Expect(query, "as", ref pos);
            var typeDef = new TypeParser().Parse(query, ref pos);
            Expect(query, ")", ref pos);

            // Assigned before the continuation check, which assigns position again once it decides
            // whether an operator follows.
            position = pos;

            var res = new Cast((IExpression<object>)exp, typeDef);

            return Parse_TryExpression(query, ref position, context, null, res, pos);
        }
        /// <summary>
        /// Integers become object-typed literals holding a boxed int; int.Parse in Parse has
        /// already rejected values outside the Int32 range, e.g. 3000000000 raises
        /// OverflowException.
        /// </summary>
        private IExpression Parse_Integer(string query, ref int position, ContextType? context, IGrouped grouped, int pos, int integer)
        {
            var res = new Literal<object>(integer);

            return Parse_TryExpression(query, ref position, context, grouped, res, pos);
        }
        /// <summary>
        /// Float tokens become object-typed literals holding a decimal.
        /// </summary>
        private IExpression Parse_Float(string query, ref int position, ContextType? context, IGrouped grouped, int pos, decimal floatValue)
        {
            var res = new Literal<object>(floatValue);

            return Parse_TryExpression(query, ref position, context, grouped, res, pos);
        }
        /// <summary>
        /// Strings become string-typed literals, unlike numbers; Parse_TryExpression_In relies on
        /// these two literal shapes when it builds value lists.
        /// </summary>
        private IExpression Parse_String(string query, ref int position, ContextType? context, IGrouped grouped, int pos, string str)
        {
            var res = new Literal<string>(str);

            return Parse_TryExpression(query, ref position, context, grouped, res, pos);
        }
        /// <summary>
        /// Parses one SELECT statement: leading DISTINCT/TOP options, the column list, INTO, FROM
        /// with joins, WHERE, GROUP BY, HAVING, ORDER BY, PIVOT and trailing UNIONs. It returns
        /// null with position untouched if the text does not start with SELECT, and writes position
        /// only at the end. With readUnion false the nested branch stops at the next UNION, so `A
        /// UNION B UNION C` gives A two entries in Unions (B and C) rather than a nested chain.
        /// </summary>
        protected Query ParseQuery(string query, ref int position, bool readUnion = true)
        {
            int pos;
            ParseToken<TokenType>? token;

            pos = position;
            
            if (!Expect(query, "select", ref pos))
                return null;

            Query result = new Query();
            



            // Select
            
            // Look for options like DISTINCT first

            bool restart;
           
            // Option loop. DISTINCT sets restart so the loop runs again; TOP parses its value and
            // `continue` jumps to the loop test, which ends the loop because restart is false. So
            // `SELECT DISTINCT TOP 5` reads both options, while in `SELECT TOP 5 DISTINCT` the
            // DISTINCT is left for the column list.
            do
            {
                restart = false;

                token = Peek(query, Direction.Forwards, pos);
                switch (token?.Type)
                {
                    case TokenType.Keyword:
                        switch (token.Value.Text)
                        {
                            case "distinct":
                                // A repeated DISTINCT, as in `SELECT DISTINCT DISTINCT`, raises.
                                if (result.Distinct) throw ThrowBadToken(token.Value);
                                break;
                            case "top":
                                if (result.Top != null) throw ThrowBadToken(token.Value);
                                Read(query, Direction.Forwards, ref pos);
                                // TOP is parsed in SelectTop context, so a bracketed `TOP (10)`
                                // goes through the SelectTop branch of Parse_Keyword_OpenBracket.
                                result.Top = (IExpression<object>)Parse(query, ref pos, ContextType.SelectTop);
                                continue;
                            // Any other keyword ends the option loop without consuming it.
                            default:
                                continue;
                        }
                        // Only DISTINCT reaches this point, after breaking out of the inner
                        // switch.
                        Read(query, Direction.Forwards, ref pos);
                        result.Distinct = true;
                        restart = true;
                        continue;

                    // A non-keyword token starts the column list, so option scanning stops.
                    default:
                        break;
                }
            
            } while (restart);

            ParseQuery_Columns(query, ref pos, result);



            // optional keyword: INTO

            token = Peek(query, Direction.Forwards, pos);
            // INTO takes the single following token as the target name.
            if (token?.Text == "into")
            {
                Read(query, Direction.Forwards, ref pos);
                result.Into = Read(query, Direction.Forwards, ref pos).Value.Text;
            }



            // optional keyword: FROM

            Query from = ParseQuery_From(query, ref pos);
            // ParseQuery_From returns a temporary Query that only carries the source and joins,
            // which are copied into the result.
            if (from != null)
            {
                result.From = from.From;
                result.JoinedTables = from.JoinedTables;
            }



            // optional keyword: WHERE

            try {
                // The optional clauses each sit in their own try/catch: a failure leaves that
                // clause unset and parsing moves on. Because pos is passed by ref, tokens consumed
                // before the failure stay consumed.
                result.Where = ParseQuery_Where(query, ref pos);
            } catch { }



            // optional keyword: GROUP BY list of exp.

            try {
                // Group and Order are always assigned a list, empty when the clause is absent.
                result.Group = new List<Grouping>();
                result.Group.AddRange(ParseQuery_Group(query, ref pos));
            } catch { }



            // optional keyword: HAVING

            try
            {
                result.Having = ParseQuery_Having(query, ref pos);
            } catch { }



            // optional keyword: ORDER BY list of exp.

            try {
                result.Order = new List<Ordering>();
                result.Order.AddRange(ParseQuery_Order(query, ref pos));
            } catch { }




            // optional keyword: PIVOT

            try {
                // The pivot parser works on its own copy of the position and returns null on
                // failure without advancing pos.
                result.Pivot_ = ParseQuery_Pivot(query, ref pos);
            } catch { }




            // optional keyword: UNION


            while (true) {
                // Consumes a trailing semicolon, collects UNION branches, and stops at anything
                // else; end of text breaks out of the loop to the same label.
                token = Peek(query, Direction.Forwards, pos);
                if (token != null)
                    switch (token.Value.Text)
                    {
                        case ";":
                            Read(query, Direction.Forwards, ref pos);
                            goto StopUnion;

                        case "union":
                            // A nested branch parsed with readUnion false leaves the next UNION
                            // for the outer loop to collect.
                            if (!readUnion)
                                goto StopUnion;

                            Read(query, Direction.Forwards, ref pos);
                            
                            var union = new Query.Union();
                            token = Peek(query, Direction.Forwards, pos);
                            switch (token?.Text)
                            {
                                // `UNION ALL` is recorded as All and a plain UNION as Distinct.
                                case "all":
                                    Read(query, Direction.Forwards, ref pos);

                                    union.Type = Query.Union.Types.All;
                                    break;
                                default:
                                    union.Type = Query.Union.Types.Distinct;
                                    break;
                            }

                            // The branch is parsed with readUnion false; a semicolon after it is
                            // consumed inside that nested call and ends its union loop.
                            union.Query = ParseQuery(query, ref pos, false);
                            result.Unions.Add(union);
                            continue;

                        default:
                            goto StopUnion;
                    }
                break;
            }
            StopUnion:



            // That's it.





            // End of parse.
            position = pos;
            return result;
        }
        /// <summary>
        /// Parses select items one per iteration until a terminator is peeked: FROM, INTO, `;`, `)`
        /// or UNION, compared in lower case. The T-SQL `alias = expr` form is tried first on a
        /// scratch position, then an ordinary aliased item. If an item throws, `restart` lets the
        /// default branch skip one unexpected token and retry; without a failure an unexpected
        /// token raises, and end of text always raises.
        /// </summary>
        private void ParseQuery_Columns(string query, ref int pos, Query res)
        {
            while (true)
            {
                bool restart = false;
                ParseToken<TokenType>? token;
                AliasedItem item;


                // parse one expression until comma

                try
                {
                    // The scratch position leaves pos untouched when the item is not `name =`, so
                    // ParseAliasedItem starts again at the identifier.
                    int tempPos = pos;
                    // this is a fork of the 'SELECT alias = value' syntax,
                    // this is so unique in the language that it deserves a separate function to parse it (SELECT alias = value)
                    token = Read(query, Direction.Forwards, ref tempPos);
                    if (token != null && token.Value.Type == TokenType.Identifier)
                    {
                        var alias = token.Value.Text;
                        token = Read(query, Direction.Forwards, ref tempPos);
                        // E.g. `SELECT total = a + b` yields an item with expression `a + b` and
                        // alias total; in `SELECT x FROM t` the token after x is FROM, so the
                        // ordinary path is taken.
                        if (token != null && token.Value.Text == "=")
                        {
                            var exp = (IExpression<object>)Parse(query, ref tempPos, ContextType.Select);
                            item = new AliasedItem(exp, alias);
                            pos = tempPos;
                            goto afterAliasedItemParse;
                        }
                    }
                    item = ParseAliasedItem(query, ref pos, ContextType.Select);
                    afterAliasedItemParse:
                    res.SelectList.Add(item);
                }
                catch
                {
                    restart = true;
                }



                // optional comma (not for last)

                token = Peek(query, Direction.Forwards, pos);

                if (token == null)
                    throw ThrowNoToken();

                switch (token.Value.Text.ToLower())
                {
                    case "from":
                    case "into":
                    case ";":
                    case ")":
                    case "union":
                        goto endOfSelectColumnList;

                    case ",":
                        Read(query, Direction.Forwards, ref pos);
                        break;

                    default:
                        // After a failed item the next token is consumed and the loop tries again
                        // from the following one.
                        if (restart)
                        {
                            Read(query, Direction.Forwards, ref pos);
                            break;
                        }
                        throw ThrowBadToken(token.Value);
                }






            }
            endOfSelectColumnList:
            return;
        }
        /// <summary>
        /// Reads join clauses after the first FROM source and appends them to res.JoinedTables. A
        /// bare JOIN is an inner join; INNER, LEFT, RIGHT or FULL may be followed by OUTER before
        /// JOIN; CROSS JOIN, CROSS APPLY and OUTER APPLY are handed to helpers. Any other token
        /// returns, and an exception ends the loop with the joins collected so far.
        /// </summary>
        private void ParseQuery_From_Joins(string query, ref int pos, Query res)
        {
            while (true) {
                ParseToken<TokenType>? token = Peek(query, Direction.Forwards, pos);
                try {
                        switch (token?.Text) {
                            case "join":
                                Read(query, Direction.Forwards, ref pos);
                                ParseQuery_From_Join(query, ref pos, res, JoinType.Inner);
                                break;
                            
                            case "inner":
                            case "left":
                            case "right":
                            case "full":
                            JoinType jt;
                                switch (token.Value.Text)
                                {
                                    case "inner":
                                        jt = JoinType.Inner;
                                        break;
                                    case "left":
                                        jt = JoinType.LeftOuter;
                                        break;
                                    case "right":
                                        jt = JoinType.RightOuter;
                                        break;
                                    case "full":
                                        jt = JoinType.FullOuter;
                                        break;
                                    default:
                                        return;
                                }
                                Read(query, Direction.Forwards, ref pos);
                                token = Peek(query, Direction.Forwards, pos);
                                switch (token?.Text)
                                {
                                    // OUTER is accepted only after LEFT, RIGHT or FULL; after
                                    // INNER the method returns.
                                    case "outer":
                                        Read(query, Direction.Forwards, ref pos);
                                        if (jt == JoinType.Inner)
                                            return;
                                        break;
                                    case "join":
                                        Read(query, Direction.Forwards, ref pos);
                                        ParseQuery_From_Join(query, ref pos, res, jt);
                                        // The form without OUTER parses the join and loops
                                        // straight back for the next one.
                                        continue;
                                    default:
                                        return;
                                }
                                token = Peek(query, Direction.Forwards, pos);
                                // After OUTER the next token must be JOIN, otherwise the method
                                // returns.
                                if (token?.Text != "join")
                                    return;
                                Read(query, Direction.Forwards, ref pos);
                                ParseQuery_From_Join(query, ref pos, res, jt);


                                break;

                                
                            case "cross":
                                // The helper returns true when CROSS is not followed by JOIN or
                                // APPLY, which ends join parsing.
                                if (ParseQuery_From_Joins_Cross(query, ref pos, res, token))
                                    return;
                                break;


                            case "outer":
                                ParseQuery_From_Joins_Outer(query, ref pos, res);
                                break;


                            default:
                                return;
                        }
                } catch {
                    break;
                }
            }
        }
        /// <summary>
        /// Parses one joined source in From context, consumes an optional `WITH (NOLOCK)` or
        /// `(NOLOCK)` left after it, then an optional ON condition parsed in Where context, and
        /// appends the join. The hint consumed here is not recorded on the item, and failures
        /// inside the hint are ignored. The condition stays null when there is no ON, and also when
        /// its parse or boolean cast fails.
        /// </summary>
        private void ParseQuery_From_Join(string query, ref int pos, Query result, JoinType joinType)
        {
            // Parse first expression, optionally AS keyword before an alias, optionally like table name, then
            // look for ON clause
            var subFrom = ParseAliasedItem(query, ref pos, ContextType.From);

            if (subFrom is null)
                throw ThrowExpected("AliasedItem");

            // Check for NOLOCK
            var token = Peek(query, Direction.Forwards, pos);



            switch (token?.Text)
            {
                case "with":
                    Read(query, Direction.Forwards, ref pos);
                    try
                    {
                        Expect(query, "(", ref pos);
                        Expect(query, "nolock", ref pos);
                        Expect(query, ")", ref pos);
                    }
                    catch { }
                    break;

                case "(":
                    Read(query, Direction.Forwards, ref pos);
                    try
                    {
                        Expect(query, "nolock", ref pos);
                        Expect(query, ")", ref pos);
                    }
                    catch { }
                    break;
            }

            token = Peek(query, Direction.Forwards, pos);

            IExpression<bool> on = null;
            if (token?.Text == "on")
            {
                Read(query, Direction.Forwards, ref pos);
                try
                {
                    // A condition that is not boolean-typed raises InvalidCastException here,
                    // which the surrounding catch absorbs.
                    on = (IExpression<bool>)Parse(query, ref pos, ContextType.Where);
                }
                catch { }
            }

            result.JoinedTables.Add(new JoinedTable
            {
                Source = subFrom,
                Type = joinType,
                Condition = on
            });
        }
        /// <summary>
        /// Parses the source of CROSS APPLY or OUTER APPLY: a bracketed subquery, or otherwise an
        /// expression parsed in From context such as a table-valued function call, followed by an
        /// optional alias. Everything is inside one try/catch, so a failure before the join is
        /// appended adds nothing.
        /// </summary>
        private void ParseQuery_From_Apply(string query, ref int pos, Query result, JoinType joinType)
        {
            // This is a special case, we have to point out it's the APPLY syntax

            try
            {
                IExpression<object> source;

                // Expect's boolean result chooses between the subquery and the function-call form.
                if (Expect(query, "(", ref pos))
                {
                    // It's a sub-query
                    source = ParseQuery(query, ref pos);
                    Expect(query, ")", ref pos);
                }
                else
                {
                    // It's a function call
                    source = (IExpression<object>)Parse(query, ref pos, ContextType.From);
                }

                // With AS, the token after it is read as the alias candidate; without AS, the
                // peeked token is the candidate.
                var token = Peek(query, Direction.Forwards, pos);
                if (token != null && token.Value.Text == "as")
                {
                    Read(query, Direction.Forwards, ref pos);
                    token = Read(query, Direction.Forwards, ref pos);
                }

                var item = new JoinedTable
                {
                    Source = new AliasedItem(source, null),
                    Type = joinType,
                };
                result.JoinedTables.Add(item);

                // The alias is stored only when the candidate is an identifier.
                if (token != null && token.Value.Type == TokenType.Identifier)
                {
                    item.Source.Alias = token.Value.Text;
                }
            } catch {}




        }
        /// <summary>
        /// Consumes CROSS and peeks the next word: JOIN leads to an ordinary join with no ON
        /// needed, APPLY to the apply parser. The return value tells the join loop whether to stop:
        /// true when neither word follows, false after a join was parsed.
        /// </summary>
        private bool ParseQuery_From_Joins_Cross(string query, ref int pos, Query result, ParseToken<TokenType>? token)
        {
            Read(query, Direction.Forwards, ref pos);
            token = Peek(query, Direction.Forwards, pos);
            JoinType type;
            switch (token?.Text)
            {
                case "join":
                    type = JoinType.CrossJoin;
                    break;
                case "apply":
                    type = JoinType.CrossApply;
                    break;
                default:
                    return true;
            }
            Read(query, Direction.Forwards, ref pos);

            switch (type)
            {
                case JoinType.CrossJoin:
                    ParseQuery_From_Join(query, ref pos, result, type);
                    break;
                case JoinType.CrossApply:
                    ParseQuery_From_Apply(query, ref pos, result, type);
                    break;
            }
            return false;
        }
        /// <summary>
        /// Consumes OUTER, requires APPLY and parses the applied source as an outer apply.
        /// </summary>
        private void ParseQuery_From_Joins_Outer(string query, ref int pos, Query result)
        {
            Read(query, Direction.Forwards, ref pos);
            Expect(query, "apply", ref pos);
            ParseQuery_From_Apply(query, ref pos, result, JoinType.OuterApply);
        }
        /// <summary>
        /// Parses `PIVOT (value FOR column IN (a, b)) AS alias`. It works on a local copy and
        /// commits to position only after the whole clause parses; any exception returns null with
        /// position unchanged. Value and Differentiator are expressions in Select context, Options
        /// holds the raw text of each listed token, and the alias after AS is read but not stored.
        /// </summary>
        private Query.Pivot ParseQuery_Pivot(string query, ref int position)
        {
            int pos = position;
            ParseToken<TokenType>? token = Peek(query, Direction.Forwards, pos);
            if (token?.Text != "pivot")
                return null;

            try {
                Read(query, Direction.Forwards, ref pos);
                var res = new Query.Pivot();

                Expect(query, "(", ref pos);
                res.Value = Parse(query, ref pos, ContextType.Select);
                Expect(query, "for", ref pos);
                res.Differentiator = Parse(query, ref pos, ContextType.Select);
                Expect(query, "in", ref pos);
                Expect(query, "(", ref pos);
                // Each pass reads one option then its delimiter: `)` ends the list, `,` continues,
                // anything else raises and the clause is abandoned. E.g. `IN (A, B)` gives Options
                // A and B.
                for (;;)
                {
                    token = Read(query, Direction.Forwards, ref pos);
                    res.Options.Add(token.Value.Text);

                    token = Read(query, Direction.Forwards, ref pos);
                    if (token.Value.Text == ")")
                        break;
                    if (token.Value.Text != ",")
                        throw new NotImplementedException();
                }
                Expect(query, ")", ref pos);
                Expect(query, "as", ref pos);
                token = Read(query, Direction.Forwards, ref pos);

                position = pos;
                return res;
            } catch
            {
                return null;
            }
        }







        /// <summary>
        /// Handles expressions that start with an identifier. `identifiers` accumulates dotted name
        /// parts across re-entries from Parse_Identifier_Dot. The peeked token decides the form:
        /// `.` extends the name, `(` makes a function call, IN builds a membership test, anything
        /// else is a plain reference checked for a following operator.
        /// </summary>
        private IExpression Parse_Identifier(string query, ref int position, ContextType? context, IGrouped grouped, List<string> identifiers, int pos)
        {
            if (identifiers.Count == 1)
            {
                switch (identifiers[0])
                {
                    // The match is exact, so only an identifier spelled `CAST` comes here; a
                    // keyword token cast is handled by Parse_Keyword_Cast.
                    case "CAST":
                        //  special keyword with special parameters?
                        return Parse_Identifier_Cast(query, ref position, context, grouped, pos);
                }
            }



            var token = Peek(query, Direction.Forwards, pos);
            switch(token?.Type)
            {
                case TokenType.Keyword:
                    switch (token.Value.Text)
                    {
                        case ".":
                            Read(query, Direction.Forwards, ref pos);
                            return Parse_Identifier_Dot(query, ref position, context, grouped, identifiers, pos);


                        // In InsertInto context the bracket after the table name opens a column
                        // list, so it is left unread and the name becomes a table reference.
                        case "(":
                            // Read open-bracket, being tolerant of function calls

                            if (context != ContextType.InsertInto)
                            {
                                Read(query, Direction.Forwards, ref pos);
                                return Parse_Identifier_OpenBracket(query, ref position, context, grouped, identifiers, pos);
                            }
                            
                            break;


                        // Builds an In node directly: the right side is parsed in In context, so
                        // it becomes a subquery or a NewArray of operands. E.g. `id IN (1, 2)`
                        // gives In(id, [1, 2]).
                        case "in":
                            var left = Parse_Identifier_Self(query, ref position, context, identifiers, pos);
                            Read(query, Direction.Forwards, ref pos);
                            var right = Parse(query, ref pos, ContextType.In).EnsureCast<object>();

                            position = pos;
                            return Parse_TryExpression(query, ref position, context, grouped, new In(left.EnsureCast<object>(), right), pos);
                    }

                    break;
            }



             // this is an identifier with settled

            var res = Parse_Identifier_Self(query, ref position, context, identifiers, pos);

            return Parse_TryExpression(query, ref position, context, grouped, res, pos);
        }
        /// <summary>
        /// Parses the remainder of `CAST(expr AS type)` reached through an identifier. For varchar,
        /// nvarchar, varbinary and decimal an optional `(size)` or `(size, precision)` is read,
        /// with `max` stored as MaxLength -1. E.g. `decimal(10, 2)` gives MaxLength 10 and
        /// Precision 2; its inner `)` is consumed by the !sizeClosed check, then the default branch
        /// consumes the CAST's `)`.
        /// </summary>
        private IExpression Parse_Identifier_Cast(string query, ref int position, ContextType? context, IGrouped grouped, int pos)
        {
            IExpression field = Parse(query, ref pos, context);

            Expect(query, "as", ref pos);

            var typeToken = Read(query, Direction.Forwards, ref pos);
            TypeDefinition typeDef = new TypeDefinition(new SystemType
            {
                Name = typeToken.Value.Text
            });

            switch (typeToken.Value.Text.ToLower())
            {
                case "varchar":
                case "nvarchar":
                case "varbinary":
                case "decimal":
                    // Ok check for a size and perhaps a precision?
                    var number = Peek(query, Direction.Forwards, pos);
                    // With no size bracket the code jumps to the default branch, which only
                    // expects the CAST's closing bracket.
                    if (number.Value.Text != "(")
                        goto default;
                    Read(query, Direction.Forwards, ref pos);

                    bool sizeClosed = false;
                    var token = Read(query, Direction.Forwards, ref pos);
                    switch (token.Value.Type)
                    {
                        case TokenType.IntegerLiteral:
                            // Read max length
                            typeDef.MaxLength = int.Parse(token.Value.Text);
                            
                            // Now, look for precision
                            token = Read(query, Direction.Forwards, ref pos);
                            switch (token.Value.Text)
                            {
                                case ",":
                                    token = Read(query, Direction.Forwards, ref pos);
                                    typeDef.Precision = int.Parse(token.Value.Text);
                                    break;
                                case ")":
                                    // For `(10)` the inner bracket was read here, so only the
                                    // CAST's own bracket remains for the default branch.
                                    sizeClosed = true;
                                    break;
                                default:
                                    throw new NotImplementedException();
                            }
                            break;

                        case TokenType.Keyword:
                            switch (token.Value.Text)
                            {
                                case "max":
                                    typeDef.MaxLength = -1;
                                    break;
                                // An empty size bracket, as in `varchar()`, closes with no size
                                // set.
                                case ")":
                                    sizeClosed = true;
                                    break;
                                default:
                                    throw new NotImplementedException();
                            }
                            break;
                            
                        default:
                            throw new NotImplementedException();
                    }
                    if (!sizeClosed)
                        Expect(query, ")", ref pos);
                    goto default;

                default:
                    Expect(query, ")", ref pos);
                    break;
            }

            IExpression res = new Cast((IExpression<object>)field, typeDef);

            return Parse_TryExpression(query, ref position, context, null, res, pos);
        }
        /// <summary>
        /// Turns a dotted name into a reference node according to context. In Select and Where, one
        /// part gives a Variable when it starts with `@`, else a Column; two parts go to the
        /// two-argument Column constructor in written order, so `u.Name` passes u then Name; three
        /// or more parts raise. In From and InsertInto the parts become a table reference. Any
        /// other context raises, and a null context raises first.
        /// </summary>
        private IExpression Parse_Identifier_Self(string query, ref int position, ContextType? context, List<string> identifiers, int pos)
        {
            if (context == null)
                throw ThrowContextNeeded();

            switch (context.Value)
            {
                case ContextType.Select:
                case ContextType.Where:
                    position = pos;
                    switch (identifiers.Count)
                    {
                        case 1:
                            if (identifiers[0].StartsWith("@"))
                                return new Variable
                                {
                                    Name = identifiers[0]
                                };
                            else
                                return new Column
                                {
                                    Name = identifiers[0]
                                };
                        case 2:
                            return new Column(identifiers[0], identifiers[1]);
                        default:
                            throw new NotImplementedException();
                    }

                case ContextType.From:
                case ContextType.InsertInto:
                    position = pos;

                    var rtbl = new Table
                    {
                        Name = new Databases.Objects.Table()
                    };
                    Parse_Identifier_Populate(identifiers, rtbl.Name);

                    return rtbl;

                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Fills a name right to left: the last part is the object name, then schema, database and
        /// linked server. E.g. `srv.db.dbo.Users` gives Users in schema dbo of database db on
        /// server srv; parts beyond four are ignored. Callers always pass at least one part.
        /// </summary>
        private void Parse_Identifier_Populate(List<string> identifiers, SecureObjectBase obj)
        {
            obj.Name = identifiers[identifiers.Count - 1];

            if (identifiers.Count >= 2)
            {
                obj.Schema = new Schema
                {
                    Name = identifiers[identifiers.Count - 2]
                };

                if (identifiers.Count >= 3)
                {
                    obj.Schema.Database = new Database
                    {
                        Name = identifiers[identifiers.Count - 3]
                    };

                    if (identifiers.Count >= 4)
                    {
                        obj.Schema.Database.Server = new LinkedServer
                        {
                            Name = identifiers[identifiers.Count - 4]
                        };
                    }
                }
            }
        }
        /// <summary>
        /// Called just after a `.` is consumed. An identifier or `*` is appended and
        /// Parse_Identifier runs again, so `a.b.c` loops once per part and `t.*` ends with `*` as
        /// its last part. A semicolon returns null; any other keyword ends the name with the parts
        /// read so far; other token types raise.
        /// </summary>
        private IExpression Parse_Identifier_Dot(string query, ref int position, ContextType? context, IGrouped grouped, List<string> identifiers, int pos)
        {
            // Read the next token which has to be an identifier

            var token = Peek(query, Direction.Forwards, pos);

            if (token == null)
                throw ThrowNoToken();

            switch (token.Value.Type)
            {
                case TokenType.Identifier:
                    Read(query, Direction.Forwards, ref pos);
                    identifiers.Add(token.Value.Text);
                    return Parse_Identifier(query, ref position, context, grouped, identifiers, pos);

                case TokenType.Keyword:
                    switch (token.Value.Text)
                    {
                        case ";":
                            return null;

                        case "*":
                            Read(query, Direction.Forwards, ref pos);
                            identifiers.Add(token.Value.Text);
                            return Parse_Identifier(query, ref position, context, grouped, identifiers, pos);
                        
                        
                        default:
                            var table = Parse_Identifier_Self(query, ref position, context, identifiers, pos);
                            return table;
                    }

                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Parses a function call whose `(` was just consumed. Arguments are read until `)`; a
        /// comma is accepted only once at least one argument has been parsed, so `f(, x)` raises.
        /// End of text, InsertInto context, an argument that parses to null or throws, or a failed
        /// OVER clause all jump to the abort path, which reinterprets the name as a plain
        /// reference. E.g. `COUNT(*)` gives a call named COUNT with one star-column operand.
        /// </summary>
        private IExpression Parse_Identifier_OpenBracket(string query, ref int position, ContextType? context, IGrouped grouped, List<string> identifiers, int pos)
        {
            int localPos;
            List<IExpression> par;

            localPos = pos;
            par = new List<IExpression>();
            bool expectComma = true;
            for (;;)
            {
                // Okay, read the next token, ensuring it is non-empty

                var peek = Peek(query, Direction.Forwards, pos);
                if (peek == null)
                {
                    goto ParseFunctionCallAbort;
                }

                switch (peek.Value.Type)
                {
                    case TokenType.Keyword:
                        switch (peek.Value.Text)
                        {
                            // End of params list
                            case ")":
                                Read(query, Direction.Forwards, ref pos);
                                goto FunctionCallEnumerationEnded;

                            // Param list delimiter
                            case ",":
                                if (!expectComma)
                                {
                                    Read(query, Direction.Forwards, ref pos);
                                    goto ParseParameter;
                                }
                                else
                                    throw ThrowBadToken(peek.Value);

                            // Allow *
                            case "*":
                                goto ParseParameter;
                                
                            // Any other keyword at the start of an argument, such as SELECT,
                            // raises rather than aborting.
                            default:
                                throw new NotImplementedException();
                        }

                    // Anything else is an argument
                    default:
                        goto ParseParameter;
                }
            ParseParameter:
                if (context == ContextType.InsertInto)
                    goto ParseFunctionCallAbort;
                try
                {
                    // Each argument is a full expression; its continuation check stops at `,` or
                    // `)`, so `f(a + 1, b)` yields two operands.
                    var exp2 = Parse(query, ref pos, context);
                    if (exp2 == null)
                        goto ParseFunctionCallAbort;
                    par.Add(exp2);
                    expectComma = false;
                }
                catch
                {
                    goto ParseFunctionCallAbort;
                }
            }
        FunctionCallEnumerationEnded:
            List<IExpression> pararams = par;

            // Now, look for the OVER() statement
            FunctionCall fun = null;
            // A trailing OVER turns the call into a window function; the window parser creates the
            // object and its name and operands are filled in below, as for a plain call.
            var token = Peek(query, Direction.Forwards, pos);
            if (token != null)
            {
                switch (token.Value.Type)
                {
                    case TokenType.Keyword:
                        switch (token.Value.Text)
                        {
                            case "over":
                                Read(query, Direction.Forwards, ref pos);
                                try
                                {
                                    fun = Parse_Identifier_OpenBracket_Over(query, ref pos);
                                }
                                catch
                                {
                                    goto ParseFunctionCallAbort;
                                }
                                break;
                        }
                        break;
                }
            }
            
            if (fun is null)
                fun = new FunctionCall();

            fun.Name = new Function();
            Parse_Identifier_Populate(identifiers, fun.Name);
            // The operand list is converted element by element, so an argument that is not
            // object-typed raises InvalidCastException here.
            fun.Operands = pararams.Cast<IExpression<object>>().ToList();


            return Parse_TryExpression(query, ref position, context, grouped, fun, pos);
            
            // HACK
            ParseFunctionCallAbort:
            return Parse_Identifier_OpenBracket_AbortFunctionCall(query, ref position, context, grouped, identifiers, localPos);
        }
        /// <summary>
        /// Fallback when the bracketed text is not a valid call. Stepping back one character from
        /// just past the `(` puts the position on the bracket, so the name is returned as a plain
        /// reference and the continuation check sees `(` and stops. E.g. in `INSERT INTO t (a, b)`
        /// the result is table t with position left at the `(`.
        /// </summary>
        private IExpression Parse_Identifier_OpenBracket_AbortFunctionCall(string query, ref int position, ContextType? context, IGrouped grouped, List<string> identifiers, int parenthesisOpenPos)
        {
            var p = parenthesisOpenPos - 1;
            var exp = Parse_Identifier_Self(query, ref position, context, identifiers, p);
            return Parse_TryExpression(query, ref position, context, grouped, exp, p);
        }
        /// <summary>
        /// Parses the bracket after OVER, which must start with PARTITION or ORDER; an empty `OVER
        /// ()` raises, and the function-call parser then takes its abort path.
        /// </summary>
        private WindowFunctionCall Parse_Identifier_OpenBracket_Over(string query, ref int pos)
        {
            var res = new WindowFunctionCall();

            // Open bracket

            Expect(query, "(", ref pos);

            // This part is for implementing windows
            var token = Peek(query, Direction.Forwards, pos);
            if (token == null)
                throw ThrowEndOfString();

            switch (token.Value.Text)
            {
                case "partition":
                    return Parse_Identifier_OpenBracket_Over_Partition(query, ref pos, res);

                case "order":
                    return Parse_Identifier_OpenBracket_Over_Order(query, ref pos, res);

                default:
                    throw ThrowBadToken(token.Value);
            }
        }
        /// <summary>
        /// Consumes PARTITION and BY, parses one partition expression, then requires an ORDER BY;
        /// `OVER (PARTITION BY x)` without ordering raises. PartitionBy holds a single expression,
        /// and if parsing it fails PartitionBy stays unset while the ORDER BY check still runs.
        /// </summary>
        private WindowFunctionCall Parse_Identifier_OpenBracket_Over_Partition(string query, ref int pos, WindowFunctionCall res)
        {
            // Consume PARTITION and BY keywords

            Read(query, Direction.Forwards, ref pos);
            Expect(query, "by", ref pos);

            // Parse the PARTITION BY list
            try
            {
                res.PartitionBy = new IExpression<object>[]
                {
                    (IExpression<object>)Parse(query, ref pos, ContextType.Select)
                };
            }
            catch { }

            // Parse ORDER BY list
            var token = Peek(query, Direction.Forwards, pos);
            if (token == null)
                throw ThrowEndOfString();

            switch (token.Value.Text)
            {
                case "order":
                    return Parse_Identifier_OpenBracket_Over_Order(query, ref pos, res);

                default:
                    throw ThrowBadToken(token.Value);
            }
        }
        /// <summary>
        /// Reuses the query ORDER BY parser, which starts at the ORDER keyword and handles
        /// ASC/DESC, then expects the closing bracket of OVER.
        /// </summary>
        private WindowFunctionCall Parse_Identifier_OpenBracket_Over_Order(string query, ref int pos, WindowFunctionCall res)
        {
            var orderingList = ParseQuery_Order(query, ref pos);
            res.Orderings.AddRange(orderingList);

            Expect(query, ")", ref pos);

            return res;
        }
        /// <summary>
        /// Decides whether `left` continues into a larger expression by peeking the token after it.
        /// Comparison, `-`, `/` and LIKE go to the base class's binary handler, while OR, AND, `+`
        /// and `*` go to its multiple-operand handler, both through a temporary Context over a
        /// fresh reader starting at pos. IS, BETWEEN, IN and NOT use helpers here; brackets,
        /// commas, semicolons and clause keywords stop; any other keyword raises. A non-keyword
        /// token such as an alias also stops, returning left with position at pos.
        /// </summary>
        private IExpression Parse_TryExpression(string query, ref int position, ContextType? contextType, IGrouped grouped, IExpression left, int pos)
        {
            var token = Peek(query, Direction.Forwards, pos);
            switch (token?.Type)
            {
                case TokenType.Keyword:
                    switch (token.Value.Text)
                    {
                        case ",":
                            // We are nowhere near an expression

                            // Exit
                            break;

                        case "=":
                        case ">":
                        case "<":
                        case ">=":
                        case "<=":
                        case "!=":
                        case "<>":
                        case "-":
                        case "/":
                        case "like":
                                
                            var tempStringReader = new MisaZo.Types.TwoWayStringReader(query, pos);

                            Context ctx = new Context
                            {
                                Query = query,
                                ContextType = contextType,
                                Tokenizer = new Tokenizer(tempStringReader)
                            };
                            // The grouped marker is pushed so the base parser's nested calls back
                            // into Parse(Context) receive it through Grouped.Peek().
                            if (grouped != null) ctx.Grouped.Push(grouped);
                            var res2 = Parse_CheckFollowing_Binary(ctx, left);

                            // Reference equality shows whether the base parser consumed anything;
                            // only then is position taken from the temporary reader.
                            if (!ReferenceEquals(res2, left))
                                position = tempStringReader.Position; // n.b. we allow +1 because of a use of Peek()
                            else
                                position = pos;

                            return res2;

                        case "or":
                        case "and":
                        case "+":
                        case "*":
                            {
                                var tempStringReader2 = new MisaZo.Types.TwoWayStringReader(query, pos);

                                Context ctx2 = new Context
                                {
                                    Query = query,
                                    ContextType = contextType,
                                    Tokenizer = new Tokenizer(tempStringReader2)
                                };
                                if (grouped != null) ctx2.Grouped.Push(grouped);
                                var res3 = Parse_CheckFollowing_Multiple(ctx2, left);

                                if (!ReferenceEquals(res3, left))
                                    position = tempStringReader2.Position; // n.b. we allow +1 because of a use of Peek()
                                else
                                    position = pos;

                                return res3;
                            }
                        // Position is fixed before IS is consumed, so if IS is not followed by
                        // NULL or NOT NULL the cancel path returns left with IS still unread.
                        case "is":
                            position = pos;
                            Read(query, Direction.Forwards, ref pos);
                            return Parse_TryExpression_Is(query, ref position, contextType, grouped, left, pos);

                        // E.g. `x BETWEEN 1 AND 10`: BETWEEN is consumed here and the helper reads
                        // both bounds.
                        case "between":
                            Read(query, Direction.Forwards, ref pos);
                            return Parse_TryExpression_Between(query, ref position, contextType, grouped, left, pos);

                        case "in":
                            Read(query, Direction.Forwards, ref pos);
                            return Parse_TryExpression_In(query, ref position, contextType, grouped, left, pos);

                        case "(":
                        case ")":
                        case ";":
                            // Exit
                            break;

                        case "not":
                            Read(query, Direction.Forwards, ref pos);
                            return Parse_TryExpression_Not(query, ref position, contextType, grouped, left, pos);

                        case "exists":
                            Read(query, Direction.Forwards, ref pos);
                            return null;
                        default:
                            if (_nonExpressionKeywords.Contains(token.Value.Text))
                            {
                                break;
                            }
                            else
                                throw new NotImplementedException();
                    }
                    break;
            }

            // it was not a...sub expression
            position = pos;
            return left;
        }
        /// <summary>
        /// Accepts `IS NULL` and `IS NOT NULL` and then continues, so `a IS NULL AND b = 1` stays
        /// one expression. A second NOT or any other word cancels, returning left unchanged.
        /// </summary>
        private IExpression Parse_TryExpression_Is(string query, ref int position, ContextType? context, IGrouped grouped, IExpression left, int pos)
        {
            var token = Peek(query, Direction.Forwards, pos);

            UnaryBase<object, bool> exp;

            bool not = false;
            // the next one can be NOT or NULL
            while (true)
            {
                switch (token?.Text)
                {
                    case "not":
                        if (not)
                            return Parse_TryExpression_Is_Cancel(query, ref position, context, grouped, left);
                        Read(query, Direction.Forwards, ref pos);
                        token = Peek(query, Direction.Forwards, pos);
                        not = true;
                        continue;

                    case "null":
                        Read(query, Direction.Forwards, ref pos);

                        if (not)
                            exp = new IsNotNull();
                        else
                            exp = new IsNull();
                        break;

                    default:
                        return Parse_TryExpression_Is_Cancel(query, ref position, context, grouped, left);
                }
                break;
            }

            exp.Operand = (IExpression<object>)left;

            return Parse_TryExpression(query, ref position, context, grouped, exp, pos);
        }
        /// <summary>
        /// Returns left without touching position, so the value the caller set before reading IS
        /// stands.
        /// </summary>
        private IExpression Parse_TryExpression_Is_Cancel(string query, ref int position, ContextType? context, IGrouped grouped, IExpression left)
        {
            return left;
        }
        /// <summary>
        /// Parses `BETWEEN min AND max` into a new Between node. A placeholder Between is passed as
        /// grouped while parsing each bound; Parse_TryExpression pushes it into the Context it
        /// builds when it meets AND, so the base parser sees it during that bound.
        /// </summary>
        private IExpression Parse_TryExpression_Between(string query, ref int position, ContextType? context, IGrouped grouped, IExpression left, int pos)
        {
            var between = new Between();
            var min = Parse(query, ref pos, context, between);

            Expect(query, "and", ref pos);

            var max = Parse(query, ref pos, context, between);
            position = pos;
            return Parse_TryExpression(query, ref position, context, grouped, new Between((IExpression<object>)left, (IExpression<object>)min, (IExpression<object>)max), pos);
        }
        /// <summary>
        /// Parses the right side of IN after the keyword. `()` gives an empty list literal, a
        /// leading SELECT is parsed as a subquery, and otherwise each value must be a literal whose
        /// raw value is copied into one list literal. E.g. `x IN (1, 'a')` gives a list holding 1
        /// and "a". Any failure, including a value that is not a literal, returns left unchanged.
        /// </summary>
        private IExpression Parse_TryExpression_In(string query, ref int position, ContextType? context, IGrouped grouped, IExpression left, int pos)
        {
            try
            {
                Expect(query, "(", ref pos);
                var exp = new In
                {
                    Left = (IExpression<object>)left
                };
                var token = Peek(query, Direction.Forwards, pos);
                if (token == null || token.Value.Text == ")")
                {
                    Read(query, Direction.Forwards, ref pos);
                    exp.Right = new Literal<object>(new List<object>());
                }
                else
                {
                    if (token.Value.Text == "select")
                        exp.Right = (IExpression<object>)Parse(query, ref pos, context);
                    else
                    {
                        var arr = new List<object>();
                        exp.Right = new Literal<object>(arr);
                        for (;;)
                        {
                            var right = Parse(query, ref pos, context);
                            // An element that is neither an object literal nor a string literal
                            // raises InvalidCastException, which leads to the catch below.
                            arr.Add(right is Literal<object> lit ? lit.Value : ((Literal<string>)right).Value);
                            token = Read(query, Direction.Forwards, ref pos);
                            if (token == null)
                                break;
                            switch (token.Value.Text)
                            {
                                case ",":
                                    continue;
                                case ")":
                                    break;
                                default:
                                    throw ThrowBadToken(new ParseToken<TokenType>(TokenType.Keyword, ", or )"));
                            }
                            break;
                        }
                    }
                }
                return Parse_TryExpression(query, ref position, context, grouped, exp, pos);
            } catch
            {
                return left;
            }
        }
        /// <summary>
        /// Handles NOT written after an operand: NOT LIKE, NOT IN and NOT BETWEEN. NOT IN parses
        /// its right side in In context, giving a subquery or NewArray rather than the list literal
        /// of Parse_TryExpression_In. End of text returns left; any other following word raises.
        /// </summary>
        private IExpression Parse_TryExpression_Not(string query, ref int position, ContextType? context, IGrouped grouped, IExpression left, int pos)
        {
            var token = Peek(query, Direction.Forwards, pos);
            if (token == null)
            {
                position = pos;
                return left;
            }
            switch (token.Value.Text)
            {
                case "like":
                    Read(query, Direction.Forwards, ref pos);
                    return Parse_TryExpression_Not_Like(query, ref position, context, grouped, left, pos);

                case "in":
                    Read(query, Direction.Forwards, ref pos);
                    var notInRight = Parse(query, ref pos, ContextType.In).EnsureCast<object>();
                    return Parse_TryExpression(query, ref position, context, grouped, new NotIn(left.EnsureCast<object>(), notInRight), pos);

                case "between":
                    Read(query, Direction.Forwards, ref pos);
                    var notBetween = new Between();
                    var min = Parse(query, ref pos, context, notBetween);
                    Expect(query, "and", ref pos);
                    var max = Parse(query, ref pos, context, notBetween);
                    // Built as a negated Between rather than a dedicated node; the placeholder
                    // passed while reading the bounds plays the same role as in
                    // Parse_TryExpression_Between.
                    return Parse_TryExpression(query, ref position, context, grouped, new Not(new Between((IExpression<object>)left, (IExpression<object>)min, (IExpression<object>)max)), pos);

                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Builds NOT LIKE, wrapping either side in an implicit conversion to string unless it is
        /// already string-typed. E.g. `id NOT LIKE '1%'` wraps the column and keeps the string
        /// literal; the NotLike node is passed as grouped while the pattern is parsed.
        /// </summary>
        private IExpression Parse_TryExpression_Not_Like(string query, ref int position, ContextType? context, IGrouped grouped, IExpression left, int pos)
        {
            var notLike = new NotLike();
            var right = Parse(query, ref pos, context, notLike);
            if (!(left is IExpression<string>))
                left = new CastImplicit<string>((IExpression<object>)left);
            if (!(right is IExpression<string>))
                right = new CastImplicit<string>((IExpression<object>)right);
            notLike.Left = (IExpression<string>)left;
            notLike.Right = (IExpression<string>)right;
            return Parse_TryExpression(query, ref position, context, grouped, notLike, pos);
        }







        /// <summary>
        /// Parses one expression with an optional alias: `expr AS name`, `expr name`, or a table
        /// hint directly after the expression. If AS is not followed by an identifier, pos is
        /// rewound to before AS. Returns null with position unchanged when no expression is found;
        /// otherwise it records the item's source span before advancing position.
        /// </summary>
        public AliasedItem ParseAliasedItem(string query, ref int position, ContextType? contextType = null)
        {
            int pos = position;

            AliasedItem res = new AliasedItem();
            res.Item = (IExpression<object>)Parse(query, ref pos, contextType);

            if (res.Item == null)
                return null;



            ParseToken<TokenType>? token;

            token = Peek(query, Direction.Forwards, pos);
            if (token != null)
            {

                // AS is matched case-insensitively here, unlike most keyword checks in this class.
                if (token.Value.Text.ToLower() == "as")
                {
                    int testPos = pos;
                    Read(query, Direction.Forwards, ref pos);

                    token = Peek(query, Direction.Forwards, pos);
                    if (token == null || token.Value.Type != TokenType.Identifier)
                    {
                        pos = testPos;
                    }
                    else
                    {
                        // The alias helper does not change position, so the recorded span still
                        // starts at the beginning of the expression.
                        ParseAliasedItem_Alias(query, ref position, contextType, res, ref pos, token);
                    }
                }
                else
                {
                    if (token.Value.Type == TokenType.Identifier)
                    {
                        // it's an alias!
                        ParseAliasedItem_Alias(query, ref position, contextType, res, ref pos, token);
                    }
                    else
                        ParseAliasedItem_WithHints_Check(query, ref position, contextType, res, ref pos);
                }
            }

            // Keyed by the AliasedItem object itself; entries accumulate across calls and nothing
            // in this class removes them.
            LastParseExpressionRanges[res] = new Range<int>(position, pos);
            position = pos;

            return res;
        }
        /// <summary>
        /// Main entry point for one expression. It reads a token from a copy of position, returning
        /// null at end of text, and dispatches on token type; each handler receives both the start
        /// (`position`) and the offset after the token (`pos`) and sets position when it accepts.
        /// Numeric text goes through int.Parse and decimal.Parse, so an integer beyond Int32 range
        /// raises OverflowException, and decimal.Parse follows the current culture.
        /// </summary>
        public IExpression Parse(string query, ref int position, ContextType? contextType = null, IGrouped grouped = null)
        {
            int pos;
            ParseToken<TokenType>? token;

            pos = position;

            token = Read(query, Direction.Forwards, ref pos);
            if (token == null)
                return null;

            switch (token.Value.Type)
            {
                case TokenType.Keyword:
                    return Parse_Keyword(query, ref position, contextType, pos, token.Value.Text);

                case TokenType.Identifier:
                    return Parse_Identifier(query, ref position, contextType, grouped, new List<string> { token.Value.Text }, pos);

                case TokenType.IntegerLiteral:
                    return Parse_Integer(query, ref position, contextType, grouped, pos, int.Parse(token.Value.Text));

                case TokenType.FloatLiteral:
                    return Parse_Float(query, ref position, contextType, grouped, pos, decimal.Parse(token.Value.Text));

                case TokenType.StringLiteral:
                    return Parse_String(query, ref position, contextType, grouped, pos, token.Value.Text);

                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Returns the text of one batch: tokens are read from position until end of text or a `go`
        /// token. The result ends before GO by subtracting its two characters, and position is left
        /// past GO so the next call starts at the following batch. E.g. for `select 1 go select 2`
        /// from 0, position ends at 11 and the result is `select 1 ` (9 characters).
        /// </summary>
        public string GetStatement(string query, ref int position)
        {
            var pos = position;
            while (true)
            {
                var token = Read(query, Direction.Forwards, ref position);
                
                if (token == null)
                    return query.Substring(pos, position - pos);

                if (token.Value.Text == "go")
                    return query.Substring(pos, position - pos - 2);
            }
        }
        /// <summary>
        /// Lazily yields the select list with each unprefixed or prefixed `*` column replaced by
        /// its expansion and other items passed through in order. E.g. `SELECT id, * FROM t` where
        /// t has columns a and b yields id, t.a, t.b.
        /// </summary>
        public IEnumerable<AliasedItem> ExpandStars(Query query, ConnectionString connectionString, Database defaultDatabase)
        {
            foreach (AliasedItem item in query.SelectList)
                if ((item.Item as Column)?.Name == "*")
                    foreach (var i in ExpandStar(query, item, connectionString, defaultDatabase))
                        yield return i;
                else
                    yield return item;
        }
        /// <summary>
        /// Expands one star item against the query's sources, which are the FROM source followed by
        /// every joined source. An unprefixed `*` concatenates all sources in that order. A
        /// prefixed one such as `u.*` picks the first source whose alias matches, ignoring case,
        /// and otherwise the first whose table name matches; with no match the result is empty.
        /// </summary>
        public IEnumerable<AliasedItem> ExpandStar(Query query, AliasedItem starItem, ConnectionString connectionString, Database defaultDatabase)
        {
            var tempRes = new AliasedItem[0] as IEnumerable<AliasedItem>;
            var column = starItem.Item as Column;
            var fromTables = new[] { query.From }.Concat(query.JoinedTables.Select(t => t.Source));

            if (string.IsNullOrEmpty(column.Prefix))
            {
                foreach (var table in fromTables)
                    tempRes = tempRes.Concat(ExpandStar_StarTable(table, connectionString, defaultDatabase));
            }
            else
            {
                // Aliases take precedence: in `FROM Users AS Orders JOIN Orders`, the star
                // `Orders.*` expands the aliased Users source.
                var qualifiedTable = fromTables.FirstOrDefault(a => string.Equals(a.Alias, column.Prefix, StringComparison.OrdinalIgnoreCase)) ?? fromTables.FirstOrDefault(a => string.Equals((a.Item as Table)?.Name.Name, column.Prefix, StringComparison.OrdinalIgnoreCase));
                if (qualifiedTable is not null)
                    tempRes = tempRes.Concat(ExpandStar_StarTable(qualifiedTable, connectionString, defaultDatabase));
            }

            return tempRes;;
        }
        /// <summary>
        /// Public overload that always collects UNION branches.
        /// </summary>
        public Query ParseQuery(string query, ref int position)
        {
            return ParseQuery(query, ref position, true);
        }
        /// <summary>
        /// Parses `GROUP BY a, b` into groupings, each expression parsed in Where context. Returns
        /// an empty list when the next token is not GROUP. The loop ends at a null expression, at
        /// any token other than a comma, or on an exception, keeping what was collected.
        /// </summary>
        public IEnumerable<Grouping> ParseQuery_Group(string query, ref int pos)
        {
            var res = new List<Grouping>();

            ParseToken<TokenType>? token = Peek(query, Direction.Forwards, pos);
            if (token?.Text == "group")
            {
                Read(query, Direction.Forwards, ref pos);
                Expect(query, "by", ref pos);

                for (;;)
                {
                    try {
                        var exp = Parse(query, ref pos, ContextType.Where);
                        if (exp == null)
                            break;
                        var item = new Grouping((IExpression<object>)exp);
                        res.Add(item);
                        token = Peek(query, Direction.Forwards, pos);
                        switch (token?.Text)
                        {
                            case ",":
                                Read(query, Direction.Forwards, ref pos);
                                continue;

                            default:
                                goto End;
                        }
                    } catch {
                        break;
                    }
                }
            }

        End:
            return res;
        }
        /// <summary>
        /// Parses `ORDER BY` with optional ASC or DESC per item: Forwards means ascending (also the
        /// default) and Backwards descending. E.g. `ORDER BY a DESC, b` gives (a, Backwards) and
        /// (b, Forwards). Returns an empty list without ORDER, and an exception ends the list
        /// early. It also serves the ORDER BY inside OVER.
        /// </summary>
        public IEnumerable<Ordering> ParseQuery_Order(string query, ref int pos)
        {
            var res = new List<Ordering>();

            ParseToken<TokenType>? token = Peek(query, Direction.Forwards, pos);
            if (token?.Text == "order")
            {
                Read(query, Direction.Forwards, ref pos);
                Expect(query, "by", ref pos);

                for (;;)
                {
                    try {
                        var exp = Parse(query, ref pos, ContextType.Where);
                        if (exp == null)
                            break;
                        var item = new Ordering((IExpression<object>)exp, Direction.Forwards);
                        res.Add(item);
                        token = Peek(query, Direction.Forwards, pos);
                        switch (token?.Text)
                        {
                            case "asc":
                                Read(query, Direction.Forwards, ref pos);
                                item.Direction = Direction.Forwards;
                                break;
                            case "desc":
                                Read(query, Direction.Forwards, ref pos);
                                item.Direction = Direction.Backwards;
                                break;
                            default:
                                item.Direction = Direction.Forwards;
                                break;
                        }
                        token = Peek(query, Direction.Forwards, pos);
                        switch (token?.Text)
                        {
                            case ",":
                                Read(query, Direction.Forwards, ref pos);
                                continue;

                            default:
                                goto End;
                        }
                    } catch {
                        break;
                    }
                }
            }

        End:
            return res;
        }
        /// <summary>
        /// Parses FROM with its first source and joins into a carrier Query, or returns null with
        /// pos unchanged when the next token is not FROM. A missing source raises. A `WITH
        /// (NOLOCK)` after the source is consumed but not recorded here, and errors inside it are
        /// ignored.
        /// </summary>
        public Query ParseQuery_From(string query, ref int pos)
        {
            ParseToken<TokenType>? token = Peek(query, Direction.Forwards, pos);
            if (token?.Text == "from")
            {
                Read(query, Direction.Forwards, ref pos);
                Query result = new Query();
                // Parse first expression, optionally AS keyword before an alias, optionally like table name, then
                // look for ON clause
                var subFrom = ParseAliasedItem(query, ref pos, ContextType.From);


                // Check for 'with (nolock) hints unless it's a subquery
                result.From = subFrom ?? throw ThrowExpected("AliasedItem");

                token = Peek(query, Direction.Forwards, pos);
                if (token?.Text == "with")
                {
                    Read(query, Direction.Forwards, ref pos);
                    try
                    {
                        Expect(query, "(", ref pos);
                        Expect(query, "nolock", ref pos);
                        Expect(query, ")", ref pos);
                    }
                    catch { }
                }
                ParseQuery_From_Joins(query, ref pos, result);
                return result;
            }
            return null;
        }
        /// <summary>
        /// Returns null when there is no WHERE. Otherwise the condition is parsed in Where context;
        /// an empty condition raises, and a non-boolean one raises InvalidCastException, both of
        /// which ParseQuery's catch absorbs.
        /// </summary>
        public IExpression<bool> ParseQuery_Where(string query, ref int pos)
        {
            ParseToken<TokenType>? token = Peek(query, Direction.Forwards, pos);
            if (token?.Text == "where")
            {
                Read(query, Direction.Forwards, ref pos);
                var exp = Parse(query, ref pos, ContextType.Where);
                if (exp == null)
                    throw ThrowExpected("where condition");
                return (IExpression<bool>)exp;
            }
            return null;
        }
        /// <summary>
        /// Same shape as the WHERE parser but triggered by HAVING; its missing-condition error
        /// reuses the where wording.
        /// </summary>
        public IExpression<bool> ParseQuery_Having(string query, ref int pos)

        {
            ParseToken<TokenType>? token = Peek(query, Direction.Forwards, pos);
            if (token?.Text == "having")
            {
                Read(query, Direction.Forwards, ref pos);
                var exp = Parse(query, ref pos, ContextType.Where);
                if (exp == null)
                    throw ThrowExpected("where condition");
                return (IExpression<bool>)exp;
            }
            return null;
        }



        /// <summary>
        /// Creates the range map before any call, since ParseAliasedItem writes into it
        /// unconditionally.
        /// </summary>
        public QueryParser()
        {
            LastParseExpressionRanges = new Dictionary<IExpression, Range<int>>();
        }



        /// <summary>
        /// Settable, so a caller can swap in its own map and ParseAliasedItem will record into that
        /// instead.
        /// </summary>
        public IDictionary<IExpression, Range<int>> LastParseExpressionRanges { get; set; }
        /// <summary>
        /// Supplies the base parser with the extended operator table that includes LIKE.
        /// </summary>
        protected override Tuple<string, Func<IBinary>, bool>[] BinaryExpressions { get => _binaryExpressions; }
    }
}
