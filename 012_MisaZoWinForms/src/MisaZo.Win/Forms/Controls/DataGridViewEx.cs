using System.Windows.Forms;

namespace MisaZo.Win.Forms.Controls
{
	public class DataGridViewEx : DataGridView
	{
		public DataGridViewEx()
		{
			this.DoubleBuffered = true;
		}
	}
}
