using System.Collections.Generic;
using MisaZo.Types.Expression;

namespace MisaZo.Interfaces
{
	/// <summary> Lists what is wrong with an expression; empty when it is valid. </summary>
	public interface IExpressionValidator
	{
		/// <summary>
		/// Returns messages rather than a bool, so all problems are reported together.
		/// </summary>
		IEnumerable<string> Validate(IExpression expression);
	}
}
