/*
 * Event arguments that wrap another event's args together with the expression and container
 * control they concern.
 */
using System;
using System.Windows.Forms;
using MisaZo.Types.Expression;

namespace MisaZo.Win.Forms.Events;
public class ExpressionGenericEventArgs : EventArgs {
  public ExpressionGenericEventArgs(IExpression expression, Control container, EventArgs internalArgs) {
    Expression = expression;
    Container = container;
    InternalArgs = internalArgs;
  }

  public IExpression Expression { get; private set; }
  public Control Container { get; private set; }
  /// <summary>
  /// The event args originally raised, passed through unchanged for handlers that need the
  /// underlying details.
  /// </summary>
  public EventArgs InternalArgs { get; private set; }
}
