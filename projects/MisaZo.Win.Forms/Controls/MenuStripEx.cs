/*
 * Declares menu strip and tool strip subclasses that add nothing to their bases.
 */
using System.Windows.Forms;

namespace MisaZo.Win.Forms.Controls
{
	public class MenuStripEx : MenuStrip
	{
	}

	public class ToolStripEx : ToolStrip
	{
	}
}
