/*
 * A named object holding an expression and a list of parameter names, with a copy constructor.
 */
namespace MisaZo.Types;

using System.Collections.Generic;
using System.Linq;

public class NamedExpression : Objects.NamedObjectBase
{
  public NamedExpression()
    => Parameters = new List<string>();

  public NamedExpression(NamedExpression source) : base(source)
  {
    Expression = source.Expression.IfNotNullClone();
    // ToList builds a new list, so the copy and the source don't share parameters.
    Parameters = source.Parameters.ToList();
  }

  public Expression.IExpression<object> Expression { get; set; }
  public IList<string> Parameters { get; set; }
}
