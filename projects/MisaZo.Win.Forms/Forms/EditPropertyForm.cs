namespace MisaZo.Win.Forms.Forms
{
	/// <summary> The dialog in which a property editor that has no room in its row edits the value. </summary>
	public class EditPropertyForm : ObjectEditFormBase
	{
		public EditPropertyForm()
		{
			// The anchored OK and Cancel buttons follow this resize.
			ClientSize = new System.Drawing.Size(400, 300);
		}
	}
}
