/*
 * Edits Literal<T> expressions, reading the Value property by reflection in the field view. An
 * object-typed Value gets an AnyPrimitiveValueUC with a hidden null label; any other type goes
 * through EditPropertyHelper. For Literal<object>, the full view adds a Type row that drives the
 * field view's value control, so EditField must have built that control before EditFull runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MisaZo.Types.Expression;
using MisaZo.Win.Forms.Controls;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.EditProperty;
using MisaZo.Win.Forms.Interfaces;
using MisaZo.Win.Forms.PrimitiveValueTypes;
using MisaZo.Win.Forms.Types;

namespace MisaZo.Win.Forms.ExpressionEditors
{
	public class LiteralExpressionEditor : ExpressionEditorBase
	{
		public LiteralExpressionEditor()
		{
			// base.ExcludedProperties resolves to the base's empty array, leaving Value as the
			// only exclusion; Concat yields a lazy sequence that is re-enumerated on each read.
			this._excludedProperties = base.ExcludedProperties.Concat(new[] { "Value" });
		}

		public override bool CanEdit(Type type)
		{
			return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Literal<>);
		}

		public override void EditField(IExpression expression, ExpressionFieldUC container)
		{
			PropertyInfo valueProperty = expression.GetType().GetProperty("Value");
			object value = valueProperty.GetValue(expression, null);
			if (valueProperty.PropertyType == typeof(object))
			{
				EditField_Object(expression, container, valueProperty, value);
			}
			else
			{
				EditField_EditProperty(expression, container, valueProperty, value);
			}
		}

		/// <summary>
		/// The Type row uses the first AnyPrimitiveValueUC and first Label in fieldContainer, as
		/// EditField_Object creates them; First throws if either is absent.
		/// </summary>
		public override void EditFull(IExpression expression, ExpressionFullUC container, ExpressionFieldUC fieldContainer, bool showFieldProperties)
		{
			base.EditFull(expression, container, fieldContainer, showFieldProperties);
			var le_object = expression as Literal<object>;
			if (le_object is not null)
			{
				AnyPrimitiveValueUC anyPrimitiveValueUC = fieldContainer.Controls.OfType<AnyPrimitiveValueUC>().First();
				Label lblNull = fieldContainer.Controls.OfType<Label>().First();
				Panel panel = AddLabeledField(container, "Type");
				AnyPrimitiveTypeUC anyPrimitiveTypeUC = new AnyPrimitiveTypeUC { Location = new System.Drawing.Point(100, 0), Type = anyPrimitiveValueUC.Type };
				panel.Controls.Add(anyPrimitiveTypeUC);
				// Changing the type retypes the value control and shows the null label only when
				// no type is selected.
				EventHandler anyPrimitiveTypeUC_TypeChanged =
					(s, e) =>
					{
						anyPrimitiveValueUC.Type = anyPrimitiveTypeUC.Type;
						lblNull.Visible = anyPrimitiveTypeUC.Type == null;
					};
				anyPrimitiveTypeUC.TypeChanged += anyPrimitiveTypeUC_TypeChanged;
				anyPrimitiveTypeUC.AttachRemoveHandler( () => anyPrimitiveTypeUC.TypeChanged -= anyPrimitiveTypeUC_TypeChanged );
			}
		}

		protected override IEnumerable<string> ExcludedProperties
		{
			get { return this._excludedProperties; }
		}

		private void EditField_Object(IExpression expression, ExpressionFieldUC container, PropertyInfo valueProperty, object value)
		{
			// The options args are raised up the tree inside a GenericEvent before the control is
			// built, so ancestors can fill in the StringOptions and StringEditableWithOptions
			// applied to string values below.
			NeedLiteralStringOptionsEventArgs ea = new NeedLiteralStringOptionsEventArgs();
			container.GetAscendant<IExpressionControl>().RaiseEventUpTree("GenericEvent", new ExpressionGenericEventArgs(expression, container, ea));
			var anyPrimitiveValueUC = new AnyPrimitiveValueUC { Size = container.Size };
			container.Controls.Add(anyPrimitiveValueUC);
			StringPrimitiveValueType stringPrimitiveValueType = anyPrimitiveValueUC.Types.OfType<StringPrimitiveValueType>().First();
			stringPrimitiveValueType.StringMultiLine = false;
			stringPrimitiveValueType.StringOptions = ea.StringOptions;
			stringPrimitiveValueType.StringEditableWithOptions = ea.StringEditableWithOptions;
			// Value is assigned before ValueChanged is subscribed, so loading the current literal
			// does not write it back.
			anyPrimitiveValueUC.Value = value;
			EventHandler anyPrimitiveValueUC_ValueChanged = (s, e) =>
			{
				valueProperty.SetValue(expression, anyPrimitiveValueUC.Value, null);
				container.OnValueChanged(EventArgs.Empty);
			};
			anyPrimitiveValueUC.ValueChanged += anyPrimitiveValueUC_ValueChanged;
			anyPrimitiveValueUC.AttachRemoveHandler(() => anyPrimitiveValueUC.ValueChanged -= anyPrimitiveValueUC_ValueChanged);
			// The null label starts hidden and is brought to front to overlay the value control;
			// the full view's Type row toggles its visibility.
			var nullLabel = ControlPool<Label>.Default.AddTo(container);
			nullLabel.BringToFront();
			nullLabel.Visible = false;
			nullLabel.Text = "null";
			nullLabel.Location = new System.Drawing.Point(0, 4);
		}


		private void EditField_EditProperty(IExpression expression, ExpressionFieldUC container, PropertyInfo valueProperty, object value)
		{
			// The setter writes Value by reflection and then raises the container's ValueChanged;
			// null is passed for the owning edit control.
			EditPropertyEventArgs e = new EditPropertyEventArgs(null, container, null, expression, "Value", valueProperty.PropertyType, value, v =>
			{
				valueProperty.SetValue(expression, v, null);
				container.OnValueChanged(EventArgs.Empty);
			});
			Helpers.EditPropertyHelper.TryEditProperty(e);
		}

		private readonly IEnumerable<string> _excludedProperties;
	}
}
