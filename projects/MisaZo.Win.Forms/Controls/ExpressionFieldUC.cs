namespace MisaZo.Win.Forms.Controls;

using System.Windows.Forms;
using MisaZo.Types.Expression;
using MisaZo.Win.Forms.ExpressionEditors;
using MisaZo.Win.Forms.Interfaces;
using System;
using System.ComponentModel;

/// <summary>
/// A UserControl for quering user for constants by displaying appropiate field.
/// </summary>
public partial class ExpressionFieldUC : UserControl
    {
    private IExpression _value;
	private IExpressionEditor _expressionEditor;

	/// <summary>
	/// Initializes a new instance of the <see cref="ExpressionFieldUC"/> class.
	/// </summary>
    public ExpressionFieldUC()
        {
        InitializeComponent();

        // Replacing Manager takes effect only on the next Value assignment.
        this.Manager = ExpressionEditors.ExpressionEditorManager.Default;
        }

	/// <summary>
	/// Gets or sets the manager of <see cref="IExpressionEditor"/> instances to use.
	/// </summary>
	/// <value>
	/// The <see cref="ExpressionEditorManager"/> instance.
	/// </value>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public ExpressionEditorManager Manager
        { get; set; }

	/// <summary>
	/// Gets or sets the value represented by the control.
	/// </summary>
	/// <value>
	/// The <see cref="IExpression"/> instance displayed by the control.
	/// </value>
	public IExpression Value
        {
		get { return _value; }

		set
			{
			_value = value;

			// The previous editor's fields are removed before a new editor builds its own.
			Controls.Clear();

			var operand = _value;
			// An implicit cast wrapper is looked through, so the editor is chosen by the inner
			// operand's type. Value still returns the wrapper.
			if (operand != null && typeof(CastImplicit<>).IsGenericDefinitionOf(operand.GetType()))
				operand = ((IUnary<object>)operand).Operand;

			if (operand != null)
				{
				Type type = operand.GetType();

				// The first editor in Manager order that accepts the type wins. If none does, the
				// control stays empty.
				foreach (IExpressionEditor expressionEditor in Manager.Editors)
					if (expressionEditor.CanEdit(type))
						{
						this._expressionEditor = expressionEditor;

						expressionEditor.EditField(operand, this);
						break;
						}
				}
			}
		}

	/// <summary>
	/// Gets or sets a value indicating whether a cast is desired.
	/// </summary>
	/// <value>
	///   <c>true</c> if cast is desired; otherwise, <c>false</c>, default = <c>false</c>.
	/// </value>
	protected internal bool Cast
		{
		get;
		set;
		}

	/// <summary>
	/// Raises the <see cref="E:ValueChanged" /> event.
	/// </summary>
	/// <param name="e">The event arguments.</param>
	public virtual void OnValueChanged(EventArgs e)
		{
		 this.ValueChanged?.Invoke(this, e);
		}

	/// <see cref="ValueChanged"/>
	public event EventHandler ValueChanged;
	}
