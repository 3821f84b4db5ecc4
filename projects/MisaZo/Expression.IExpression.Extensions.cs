/*
 * Renders an expression as text, putting grouped expressions in parentheses; a null expression
 * renders as an empty string.
 */
using MisaZo.Types.Expression;

public static class _Expression_IExpression_Extensions {
	public static string ToStringGroupParenthesized(this IExpression This) {
		if(This is IGrouped) return "(" + This.ToString() + ")";
		return This?.ToString() ?? "";
	}
}
