/*
 * Builds T-SQL recognition patterns as plain strings by composing RegexHelper calls, with smaller
 * pieces feeding larger ones: Variable feeds Identifier, which feeds the schema-qualified name,
 * the parameter type and the parameter patterns. Static fields initialize in textual order, so a
 * field that referred to one declared below it would read null. The named groups (Schema, Name,
 * ProgObjectType and the Param groups) are what callers read; Sql reads Schema, Name and
 * ProgObjectType by name.
 */
using System.Linq;
using MisaZo.Helpers;
using static MisaZo.Helpers.RegexHelper;

namespace TELLAVEL.GoodSql.Data.Sql
{
    public class Rgx
    {
        /// <summary>
        /// A leading "@" followed by any run of name characters; because that run may be empty, a
        /// bare "@" also matches.
        /// </summary>
        public static readonly string Variable = Text("@") + ZeroOrMore(Characters("a-z", "A-Z", "_", "@", "$", "#", "0-9"));
        /// <summary>
        /// Three alternatives: a bracketed name that runs up to the first "]", a Variable, or a
        /// plain name whose trailing negative lookahead stops a match that ends partway through a
        /// longer word.
        /// </summary>
        public static readonly string Identifier = MisaZo.Helpers.RegexHelper.Group(
            OR(
                Text("[") + OneOrMore(NotCharacters("]")) + Text("]"),
                Variable,
                Characters("a-z", "A-Z", "_", "#", "$")
                    + ZeroOrMore(Characters("a-z", "A-Z", "_", "@", "$", "#", "0-9"))
                    + NegativeLookAhead(Characters("a-z", "A-Z", "_", "@", "$", "#", "0-9"))
            )
        );
        /// <summary>
        /// Mirror of Identifier for matching that approaches from the right: the guard against a
        /// partial word becomes a lookbehind placed before the name instead of a lookahead after
        /// it.
        /// </summary>
        public static readonly string IdentifierBackwards = MisaZo.Helpers.RegexHelper.Group(
            OR(
                Text("[") + OneOrMore(NotCharacters("]")) + Text("]"),
                Variable,
                NegativeLookBehind(Characters("a-z", "A-Z", "_", "@", "$", "#", "0-9"))
                    + Characters("a-z", "A-Z", "_", "#", "$")
                    + ZeroOrMore(Characters("a-z", "A-Z", "_", "@", "$", "#", "0-9"))
            )
        );
        // first part is optional, but fails if dot is not followed by identifier
        public static readonly string IdentifierMaybeSchemaQualified = string.Join(null,
            ZeroOrOne(Group(Group(Identifier, "Schema") + ZeroOrMore(@"\s") + Text(".") + ZeroOrMore(@"\s"))),
            Group(Identifier, "Name"),
            NegativeLookAhead(Text(".")) // fail if more than two parts
        );
        public static readonly string ProgObjectTypeKeywords = Group(OR("PROCEDURE", "PROC", "FUNCTION", "VIEW", "TRIGGER"), "ProgObjectType");
        public static readonly string CreateProgObjectKeyword = "CREATE" + OneOrMore(@"\s") + ProgObjectTypeKeywords;
        /// <summary>
        /// The lookbehind requires a CREATE-object keyword or one of FROM, JOIN, APPLY, INSERT,
        /// INTO or UPDATE plus whitespace right before the name, so a name is only taken where one
        /// of these keywords precedes it.
        /// </summary>
        public static readonly string IdentifierPrecise = PositiveLookBehind(
            Group(OR(CreateProgObjectKeyword, Text("FROM"), Text("JOIN"), Text("APPLY"), Text("INSERT"), Text("INTO"), Text("UPDATE"))) + OneOrMore(@"\s")
        ) + IdentifierMaybeSchemaQualified;
        /// <summary>
        /// The empty third alternative makes the sign optional, so "42", "+42" and "-42" all match.
        /// </summary>
        public static readonly string Integer = MisaZo.Helpers.RegexHelper.Group(OR(Text("+"), Text("-"), "")) + OneOrMore(@"\d");
        public static readonly string Float = Integer + Text(".") + OneOrMore(@"\d");
        /// <summary>
        /// Hex digits are taken two at a time after "0x", so an odd trailing digit is not part of
        /// the match.
        /// </summary>
        public static readonly string Binary = Text("0x") + ZeroOrMore(Group(Repeat(Characters("0-9a-f"), 2)));
        public static readonly string WhiteSpaceOrComment = MisaZo.Helpers.RegexHelper.Group(OR(@"\s", Text("--") + ZeroOrMore(".")));
        public static readonly string WhiteSpacesOrComments = OneOrMore(WhiteSpaceOrComment);
        public static readonly string WhiteSpacesOrCommentsMaybe = ZeroOrMore(WhiteSpaceOrComment);

        /// <summary>
        /// After the base type name, one of three tails: a parenthesized argument list such as
        /// "(50)" or "(18, 2)", a dotted second part, or nothing.
        /// </summary>
        public static readonly string ParameterType = Group(Identifier + Group(
            OR(ZeroOrMore(WhiteSpaceOrComment) + Text("(") + OneOrMore(NotCharacters(")")) + Text(")"),
                Text(".") + Identifier,
                "")
        ), "ParamType");
        /// <summary>
        /// The empty ParamDefault alternative keeps the group present when no "=" default is given;
        /// the default itself is a lazy run of non-comma characters.
        /// </summary>
        public static readonly string ParameterOptionalDefaultValue = Group(OR(
            ZeroOrMore(WhiteSpaceOrComment) + Text("=") + ZeroOrMore(WhiteSpaceOrComment)
                + Group(OneOrMoreLazy(NotCharacters(",")), "ParamDefault"),
            Group("", "ParamDefault")
        ));
        public static readonly string StoredProcParameter = string.Concat(
            Group(Variable, "ParamName"),
            OneOrMore(WhiteSpaceOrComment),
            ParameterType,
            ParameterOptionalDefaultValue,
            // output can be something like: @value int output
            ZeroOrOne(Group(OneOrMore(@"\s") + Group(OR(Text("OUTPUT"), Text("READONLY")), "ParamDirection")))
        );
        /// <summary>
        /// Only name and type, with no default value or direction groups.
        /// </summary>
        public static readonly string FunctionParameter = string.Concat(
            Group(Variable, "ParamName"),
            OneOrMore(WhiteSpaceOrComment),
            ParameterType
        );
    }
}
