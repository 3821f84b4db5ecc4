using System.Collections.Generic;
using MisaZo.Events;
using MisaZo.Types.Expression;

namespace TELLAVEL.Expressions.Business.Events
{
    /// <summary> Asks the parser's user for the expression of a function call that the parser does not know. </summary>
    public class FunctionResolveEventArgs : ParameterNeedValueEventArgs<string, IExpression>
    {
        /// <summary>
        /// A handler sets Handled and Value to supply the expression; Arguments are the call's
        /// parsed arguments, in order.
        /// </summary>
        public FunctionResolveEventArgs(string name, IList<IExpression> arguments) : base(name)
        {
            Arguments = arguments;
        }

        public IList<IExpression> Arguments { get; }
    }
}
