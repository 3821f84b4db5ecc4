/*
 * Handles properties of type TimeSpan by placing a pooled TimeSpanUC in the editor's row and
 * copying its value to the property on each change.
 */
using System;
using MisaZo.Win.Forms.Controls;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Helpers;
using MisaZo.Win.Forms.Interfaces;
using MisaZo.Win.Forms.Types;

namespace MisaZo.Win.Forms.EditProperty
{
	public class TimeSpanPropertyEditor : IPropertyEditor
	{
		public void TryEditProperty(EditPropertyEventArgs e)
		{
			EditPropertyHelper.TryEditProperty_Common(e, type => type == typeof(TimeSpan), type =>
			{
				TimeSpanUC timeSpanUC = null;
				// Kept in a variable so the closing callback can unsubscribe this same handler
				// from the pooled control.
				EventHandler valueChanged = (s, e_) => e.Value = timeSpanUC.Value;
				EditPropertyHelper.TryEditProperty_Control(e, ControlPool<TimeSpanUC>.Default, null,
					uc =>
					{
						timeSpanUC = uc;
						timeSpanUC.Width = timeSpanUC.Parent.Width;
						// A null value starts at zero.
						timeSpanUC.Value = (TimeSpan)(e.Value ?? TimeSpan.Zero);
						timeSpanUC.ValueChanged += valueChanged;
					},
					() => timeSpanUC.ValueChanged -= valueChanged);
			});
		}
	}
}
