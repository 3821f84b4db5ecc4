using System;
using System.Windows.Forms;
using MisaZo.Win.Forms.Controls;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Helpers;

namespace MisaZo.Win.Forms.EditProperty
{
	/// <summary>
	/// Edits an object that no other editor takes (a class with properties) in a nested <see cref="SingleObjectUC"/>:
	/// in the editor's container where it has one, else in a dialog opened by a button (which creates the object when it is null).
	/// </summary>
	public class SingleObjectEditProperty
	{
		public void TryEditProperty(EditPropertyEventArgs e)
		{
			// A null value is taken only if a new instance can be made, which means a non-abstract
			// class with a default constructor.
			EditPropertyHelper.TryEditProperty_Common(e,
				type => type.IsClass && !type.IsBuiltin() && !typeof(Delegate).IsAssignableFrom(type) && (e.Value != null || type.HasDefaultConstructor() && !type.IsAbstract),
				type =>
				{
					var singleObjectUC = new SingleObjectUC { Dock = DockStyle.Fill, ReadOnly = e.ReadOnly };
					var excluded = new ExcludedPropertiesEventArgs(e);
					// Ancestors may name properties to hide. If none answers, Value stays null and
					// nothing is hidden.
					e.Owner?.RaiseEventUpTree("ExcludedPropertiesNeeded", excluded);
					if (excluded.Value != null)
						singleObjectUC.ExcludedProperties.AddRange(excluded.Value);
					EditPropertyHelper.TryEditProperty_InContainerOrInFormByButton(e,
						form => form.Size = new System.Drawing.Size(500, 400),
						container =>
						{
							container.Controls.Add(singleObjectUC);
							// A null value is replaced by a new instance. That instance reaches
							// e.Value only when it is modified or when the dialog closes.
							singleObjectUC.SelectedObject = e.Value ?? Activator.CreateInstance(type);
							// A read-only edit never writes back from in-place changes.
							if (!e.ReadOnly)
								singleObjectUC.ObjectModified += (s, e_) => e.Value = singleObjectUC.SelectedObject;
						},
						() => e.Value = singleObjectUC.SelectedObject);
				});
		}
	}
}
