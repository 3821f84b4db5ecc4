using System;
using System.Windows.Forms;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Interfaces;

namespace MisaZo.Win.Forms.Controls
{
	/// <summary> A combo box whose items, added through the list-control extensions, show DisplayMemberEx or the text of ItemTextNeeded. </summary>
	public class ComboBoxEx : ComboBox, IListControlEx
	{
		/// <summary>
		/// Lets handlers supply the shown text of an item.
		/// </summary>
		public event EventHandler<ItemTextEventArgs> ItemTextNeeded;

		public string DisplayMemberEx { get; set; }

		protected virtual void OnItemTextNeeded(ItemTextEventArgs e) => ItemTextNeeded?.Invoke(this, e);
	}
}
