using System;
using System.Linq;

namespace MisaZo.Types
{
	public partial class Schedules
	{
		// Week ranges count the weeks of the month from 0 (days 1-7 are week 0): a step to the next week is followed by more steps
		// until the chosen week day falls in a listed week of a listed month.
		private void GetNextDT_Month_Week(Context context)
		{
			var step = 7 * context.direction.GetCoefficient();
			if (context.calendarShiftNeeded)
				context.res = context.res.AddDays(step);
			// The 12 * 53 bound stops the weekly steps after about twelve years, so a month and
			// week set that never match ends instead of looping forever.
			for (var i = 0; i < 12 * 53 && !GetNextDT_Month_Week_IsIncluded(context); i++)
				context.res = context.res.AddDays(step);
		}

		private static bool GetNextDT_Month_Week_IsIncluded(Context context)
		{
			// The week is judged on the target week day, not on res, which still stands on the
			// current day.
			var day = context.res.AddDays(context.nextDayIndex - context.dayIndex);
			return context.schedule.Month.Ranges.Any(r => r.Contains(day.Month))
				&& context.schedule.Week.Ranges.Any(r => r.Contains((day.Day - 1) / 7));
		}
	}
}
