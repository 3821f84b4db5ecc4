/*
 * Edits a NamedParameter expression through one pooled combo box, and every text change is written
 * back into the parameter's Name. The drop-down choices come from the parameters of the enclosing
 * edit control's current NamedExpression. Name is added to the properties the base editor leaves
 * out, because the combo box already covers it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MisaZo.Types;
using MisaZo.Types.Expression;

namespace MisaZo.Win.Forms.ExpressionEditors
{
  public class NamedParameterExpressionEditor : ExpressionEditorBase
  {
    private readonly String[] _excludedProperties;

    public NamedParameterExpressionEditor()
    {
      _excludedProperties = base.ExcludedProperties.Concat(new[] { nameof(NamedParameter.Name) }).ToArray();
    }

    public override Boolean CanEdit(Type type) => type == typeof(NamedParameter);

    public override void EditField(IExpression expression, Controls.ExpressionFieldUC container)
    {
      NamedParameter namedParameter = (NamedParameter)expression;
      // This is declared before the local handler so the handler can capture it. It is assigned
      // from the pool below.
      Controls.ComboBoxEx comboBox = null;
      void comboBox_TextChanged(Object s_, EventArgs e_)
      {
        namedParameter.Name = comboBox.Text;
        container.OnValueChanged(EventArgs.Empty);
      }
      comboBox = Types.ControlPool<Controls.ComboBoxEx>.Default.AddTo(container);
      comboBox.Location = new System.Drawing.Point(0, 0);
      comboBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      comboBox.Size = container.Size;
      // A combo box reused from the pool can still hold items from its last use.
      comboBox.Items.Clear();
      // If no IEditControl ancestor exists, or its object is not a NamedExpression, the list stays
      // empty and only free text can be entered.
      NamedExpression contextNamedExpression = container.GetAscendant<Interfaces.IEditControl>()?.CurrentObject as NamedExpression;
      if (contextNamedExpression != null)
        comboBox.Items.AddRange(contextNamedExpression.Parameters.ToArray());
      // The text is set before the handler is subscribed, so filling in the current name neither
      // writes back nor raises OnValueChanged.
      comboBox.Text = namedParameter.Name;
      comboBox.TextChanged += comboBox_TextChanged;
      // Unsubscribing on removal stops a combo box that is later reused from the pool from writing
      // into this parameter.
      comboBox.AttachRemoveHandler(() =>
      {
        comboBox.TextChanged -= comboBox_TextChanged;
      });
    }

    protected override IEnumerable<String> ExcludedProperties => _excludedProperties;
  }
}
