/*
 * Shows a DictionaryUC that fills the form above the buttons. Edit passes the read-only mode, key
 * and value types and the dictionary to it, then shows the form modally. Save is called only when
 * OK closes the form, and Edit returns whether it was.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using MisaZo.Win.Forms.Controls;

namespace MisaZo.Win.Forms.Forms
{
	/// <summary> Edits a dictionary in a <see cref="DictionaryUC"/>; OK writes the entries back. </summary>
	public class DictionaryForm : ObjectEditFormBase
	{
		private readonly DictionaryUC _ucDictionary;

		public DictionaryForm()
		{
			ClientSize = new System.Drawing.Size(640, 480);
			_ucDictionary = AddEditor(new DictionaryUC());
		}

		public override object CurrentObject => _ucDictionary.CurrentObject;

		public bool Edit(IDictionary dictionary, Type keyType, Type valueType)
		{
			_ucDictionary.ReadOnly = ReadOnly;
			// This form becomes the nesting owner, so editors inside can raise their events
			// through it.
			_ucDictionary.OwnerNestedControl = this;
			_ucDictionary.KeyBaseType = keyType;
			_ucDictionary.ValueBaseType = valueType;
			_ucDictionary.SelectedObject = dictionary;
			if (ShowDialog() != DialogResult.OK)
				return false;
			_ucDictionary.Save();
			return true;
		}
	}
}
