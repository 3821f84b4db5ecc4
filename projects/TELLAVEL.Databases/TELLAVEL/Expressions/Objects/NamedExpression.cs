using System.Collections.Generic;
using TELLAVEL.Entities;
using MisaZo.Types.Expression;

namespace TELLAVEL.Expressions.Objects
{
    /// <summary> A stored expression that other expressions call by name, with its parameters. </summary>
    public class NamedExpression : NamedItem<int>
    {
        public IExpression<object> Expression { get; set; }

        /// <summary>
        /// Starts empty, not null, so callers can add to it directly.
        /// </summary>
        public IList<Parameter> Parameters { get; set; } = new List<Parameter>();

        public class Parameter : NamedItem<int>
        {
        }
    }
}
