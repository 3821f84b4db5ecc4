/*
 * Holds the ordered list of expression editors, with Default as a shared instance.
 * GenericExpressionEditor is added last and accepts every type, so a first-match search over
 * Editors reaches it only when the specific editors decline.
 */
using System.Collections.Generic;
using MisaZo.Win.Forms.Interfaces;

namespace MisaZo.Win.Forms.ExpressionEditors
{
	public class ExpressionEditorManager
	{
		public ExpressionEditorManager()
		{
			this.Editors = new List<IExpressionEditor>();
			this.Editors.Add(new LiteralExpressionEditor());
			this.Editors.Add(new PropertyExpressionEditor());
			this.Editors.Add(new NamedParameterExpressionEditor());
			this.Editors.Add(new LambdaVariableExpressionEditor());
			this.Editors.Add(new GenericExpressionEditor());
		}

		public IList<IExpressionEditor> Editors { get; set; }

		public static readonly ExpressionEditorManager Default = new ExpressionEditorManager();
	}
}
