/*
 * Edits a Property expression with two pooled controls side by side. On the left, a nested
 * expression editor handles the target object. On the right, a text box shows the member path
 * joined with dots. Path is left out of the base editor's properties because the text box edits
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MisaZo.Types.Expression;

namespace MisaZo.Win.Forms.ExpressionEditors
{
  public class PropertyExpressionEditor : ExpressionEditorBase
  {
    private readonly IEnumerable<String> _excludedProperties;

    public PropertyExpressionEditor()
    {
      _excludedProperties = base.ExcludedProperties.Concat(new[] { nameof(Property.Path) });
    }

    public override Boolean CanEdit(Type type) => type == typeof(Property);

    public override void EditField(IExpression expression, Controls.ExpressionFieldUC container)
    {
      Property property = (Property)expression;
      // The object editor must be added first, because EditField_Path places its text box at the
      // right edge of container.Controls[0].
      EditField_Object(property, container);
      EditField_Path(property, container);
    }

    protected override IEnumerable<String> ExcludedProperties => _excludedProperties;

    private void EditField_Object(Property expression, Controls.ExpressionFieldUC container)
    {
      Controls.ExpressionUC childControl = Types.ControlPool<Controls.ExpressionUC>.Default.AddTo(container);
      childControl.Location = new System.Drawing.Point(0, 0);
      // The width is half the container with a floor of 100: a 300-wide container gives 150, and a
      // 150-wide one gives 100.
      childControl.Size = new System.Drawing.Size(Math.Max(100, container.Width / 2), container.Height);
      childControl.ToggleVisible = false;
      childControl.Edit(typeof(IExpression<Object>), (IExpression<Object>)expression.Object);
    }

    private void EditField_Path(Property expression, Controls.ExpressionFieldUC container)
    {
      Controls.TextBoxEx tb = Types.ControlPool<Controls.TextBoxEx>.Default.AddTo(container);
      tb.Location = new System.Drawing.Point(container.Controls[0].Right, 0);
      tb.Size = new System.Drawing.Size(container.Width - tb.Left, container.Height);
      tb.Text = String.Join(".", expression.Path.ToArray());
      void tb_TextChanged(Object s, EventArgs e)
      {
        // Dots, brackets and whitespace all act as separators, and empty pieces are dropped. For
        // example, "a.b[2] c" becomes the segments a, b, 2 and c, which display again as
        // "a.b.2.c".
        expression.Path.Assign(tb.Text.Split(new[] { ".", "[", "]", " ", "\t", "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries));
        container.OnValueChanged(EventArgs.Empty);
      }
      tb.TextChanged += tb_TextChanged;
      // Unsubscribing on removal stops a text box reused from the pool from writing into this
      // expression.
      tb.AttachRemoveHandler(() => tb.TextChanged -= tb_TextChanged);
    }
  }
}
