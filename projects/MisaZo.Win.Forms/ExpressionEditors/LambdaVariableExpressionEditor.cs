/*
 * Edits a LambdaVariable in the compact field view as a combo box of variable names from enclosing
 * iterated collections. The full view excludes Name, because the field view already edits it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MisaZo.Types.Expression;
using MisaZo.Win.Forms.Controls;
using MisaZo.Win.Forms.Interfaces;
using MisaZo.Win.Forms.Types;

namespace MisaZo.Win.Forms.ExpressionEditors
{
	public class LambdaVariableExpressionEditor : ExpressionEditorBase
	{
		public LambdaVariableExpressionEditor()
		{
			// base.ExcludedProperties is called non-virtually and returns the base's empty array,
			// so the result holds only Name.
			this._excludedProperties = base.ExcludedProperties.Concat(new[] { "Name" }).ToArray();
		}

		public override bool CanEdit(Type type)
		{
			return type == typeof(LambdaVariable);
		}

		/// <summary>
		/// Typing in the combo sets le.Name and raises the container's ValueChanged; the handler is
		/// declared before cbo is assigned and reads it through the closure.
		/// </summary>
		public override void EditField(IExpression expression, ExpressionFieldUC container)
		{
			var le = (LambdaVariable)expression;
			ComboBoxEx cbo = null;
			EventHandler cbo_TextChanged =
				(s_, e_) =>
				{
					le.Name = cbo.Text;
					container.OnValueChanged(EventArgs.Empty);
				};
			cbo = ControlPool<ComboBoxEx>.Default.AddTo(container);
			cbo.Location = new System.Drawing.Point(0, 0);
			cbo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			cbo.Size = container.Size;
			cbo.Items.Clear();
			// Walks outward through INestedControl owners from the field, adding the VariableName
			// of every enclosing ExpressionFullUC whose Value is an IIteratedCollection, innermost
			// first.
			for(INestedControl nc = container.GetAscendant<INestedControl>(); nc != null; nc = nc.OwnerNestedControl)
			{
				ExpressionFullUC fullUC = nc as ExpressionFullUC;
				if (fullUC != null)
				{
					var iterColl = fullUC.Value as IIteratedCollection;
					if (iterColl != null)
						cbo.Items.Add(iterColl.VariableName);
				}
			}
			// Text is set before subscribing, so loading the current name does not write back or
			// raise ValueChanged.
			cbo.Text = le.Name;
			cbo.TextChanged += cbo_TextChanged;
			cbo.AttachRemoveHandler(() => { cbo.TextChanged -= cbo_TextChanged; });
		}

		protected override IEnumerable<string> ExcludedProperties
		{
			get { return this._excludedProperties; }
		}

		readonly string[] _excludedProperties;
	}
}
