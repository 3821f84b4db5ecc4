/*
 * Fixes the generic enum radio-button list to DatabaseAuthType and adds nothing else.
 */
using MisaZo.Enums;

namespace MisaZo.Win.Forms.Controls
{
	public class DatabaseAuthTypeRBL : EnumRadioButtonListBase<DatabaseAuthType>
	{
		public DatabaseAuthTypeRBL()
		{ }
	}
}
