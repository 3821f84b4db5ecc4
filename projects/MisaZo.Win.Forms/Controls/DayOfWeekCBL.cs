/*
 * Fixes the generic enum check-box list to DayOfWeek and adds nothing else.
 */
using System;

namespace MisaZo.Win.Forms.Controls
{
	public class DayOfWeekCBL : EnumCheckBoxListBase<DayOfWeek>
	{
		public DayOfWeekCBL()
		{ }
	}
}
