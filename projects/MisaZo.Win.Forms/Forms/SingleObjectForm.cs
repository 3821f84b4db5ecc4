using System;
using System.Windows.Forms;
using MisaZo.Win.Forms.Controls;

namespace MisaZo.Win.Forms.Forms
{
	/// <summary> Edits a copy of an object's properties in a <see cref="SingleObjectUC"/>; OK hands back the copy. </summary>
	public class SingleObjectForm : ObjectEditFormBase
	{
		private readonly SingleObjectUC _ucSingleObject;
		private object _value;

		public SingleObjectForm()
		{
			ClientSize = new System.Drawing.Size(600, 500);
			_ucSingleObject = AddEditor(new SingleObjectUC());
		}

		public SingleObjectUC SingleObjectUC => _ucSingleObject;

		public override object CurrentObject => _value;

		/// <summary> Shows the form on a copy of <paramref name="value"/> (a new object of <paramref name="type"/> when it is null); OK sets the copy into it. </summary>
		public bool Edit(ref object value, Type type)
		{
			SetBaseType(type);
			// A null value gets a new instance of type, which therefore needs a public
			// parameterless constructor. Otherwise the form edits a copy, so Cancel leaves the
			// caller's object as it was.
			_value = value == null ? Activator.CreateInstance(type) : CloneValue(value);
			Text = type.Name;
			_ucSingleObject.ReadOnly = ReadOnly;
			_ucSingleObject.SelectedObject = _value;
			var result = ShowDialog();
			// Detaches the editor from the copy once the dialog closes, whatever the result.
			_ucSingleObject.SelectedObject = null;
			if (result != DialogResult.OK)
				return false;
			value = _value;
			return true;
		}
	}
}
