/*
 * Declares a text box subclass that adds nothing to TextBox.
 */
using System.Windows.Forms;

namespace MisaZo.Win.Forms.Controls
{
	public class TextBoxEx : TextBox
	{
	}
}
