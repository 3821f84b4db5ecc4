using System;
using MisaZo.Types.Expression;

namespace MisaZo.Interfaces
{
	/// <summary> Gives, for the types it handles, the expression of an object's display text. </summary>
	public interface IObjectStringGetter
	{
		bool Handles(Type type);
		/// <summary>
		/// Call only for types where Handles returns true; it builds an expression, not the string.
		/// </summary>
		IExpression<string> GetExpression(IExpression<object> objExpression);
	}
}
