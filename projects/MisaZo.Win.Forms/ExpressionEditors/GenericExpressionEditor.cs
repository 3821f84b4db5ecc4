/*
 * Fallback editor that accepts every expression type and shows its ToString in a read-only text
 * box, with a tooltip holding the same text split by SplitByLines(70, 100) and joined with
 * newlines.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using MisaZo.Types.Expression;
using MisaZo.Win.Forms.Controls;
using MisaZo.Win.Forms.Interfaces;

namespace MisaZo.Win.Forms.ExpressionEditors
{
	public class GenericExpressionEditor : ExpressionEditorBase
	{
		public override bool CanEdit(Type type)
		{
			return true;
		}

		public override void EditField(IExpression expression, ExpressionFieldUC container)
		{
			var textBox = new TextBox { ReadOnly = true, Text = expression.ToString(), Location = new System.Drawing.Point(0, 0), Size = container.Size, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
			container.Controls.Add(textBox);
			ToolTip toolTip = new ToolTip();
			toolTip.ShowAlways = true;
			// The tooltip is rebuilt whenever the text changes and also once right away, because
			// Text was set in the initializer before this handler existed.
			textBox.TextChanged += (s_, e_) =>
			{
				toolTip.SetToolTip(textBox, textBox.Text.SplitByLines(70, 100).ToDelimitedString(Environment.NewLine, (sb_,s)=>sb_.Append(s)));
			};
			toolTip.SetToolTip(textBox, textBox.Text.SplitByLines(70, 100).ToDelimitedString(Environment.NewLine, (sb_, s) => sb_.Append(s)));
		}
	}
}
