/*
 * Computes the next or previous date-time, depending on the direction, that a Schedule allows from
 * a given one. GetNextDT runs a fixed sequence of steps over one Context. It validates the rules
 * and picks the day calendar (weekday, day of month or day of year) with its calendar-shift step.
 * It fills empty ranges with defaults and sorts them, then steps the time, the day and the
 * calendar, and finally moves the date to the chosen day. Each level passes its shift flag to the
 * next.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MisaZo.Types
{
	public partial class Schedules : Interfaces.ISchedules
	{
		#region Fields

		private static readonly Range<TimeSpan>[] _fullDayTimeRangeArray = new Range<TimeSpan>[] { new Range<TimeSpan>(new TimeSpan(0, 0, 0), new TimeSpan(0, 23, 59, 59, 999)) };
		/// <summary>
		/// Weekday numbers 0 to 6 match the integer values of DayOfWeek, which dayIndex holds for
		/// week calendars.
		/// </summary>
		private static readonly Range<int>[] _fullWeekDayRangeArray = new Range<int>[] { new Range<int>(0, 6) };
		private static readonly Range<int>[] _fullYearMonthRangeArray = new Range<int>[] { new Range<int>(1, 12) };
		private static readonly Range<int>[] _fullYearWeekRangeArray = new Range<int>[] { new Range<int>(0, 52) };
		private static readonly Range<int>[] _fullYearDayRangeArray = new Range<int>[] { new Range<int>(1, 365) };
		private static readonly Range<int>[] _fullLeapYearDayRangeArray = new Range<int>[] { new Range<int>(1, 366) };

		#endregion

		/// <summary>
		/// Mutable state for one GetNextDT call, written and read by the step methods in turn.
		/// </summary>
		private class Context
		{
			public Schedule schedule;
			public DateTime lastDT;
			public Enums.Direction direction;
			public DateTime res;

			public ShiftCalendarDelegate doCalendarShift;

			public IList<Range<int>> defaultDayRanges;
			public IList<Range<int>> defaultWeekRanges;
			public IList<Range<int>> defaultMonthRanges;

			/// <summary>
			/// Position of the current date in the chosen calendar: DayOfWeek value, day of month
			/// or day of year.
			/// </summary>
			public int dayIndex;
			public DayLimiterDelegate dayLimiter;
			public bool dayShiftNeeded;
			public bool calendarShiftNeeded;
			public int nextDayIndex;

			public delegate void DayLimiterDelegate(ref bool wrapped, ref int nextDayIndex);
		}

		private delegate void ShiftCalendarDelegate(Context context);

		/// <summary>
		/// Order matters: the calendar must be chosen before defaults, because empty day, week and
		/// month ranges are filled from it, and the time step must run before the day step, which
		/// reads dayShiftNeeded.
		/// </summary>
		public DateTime GetNextDT(Schedule schedule, DateTime lastDT, Enums.Direction direction)
		{
			Context context = new Context()
			{
				schedule = schedule,
				lastDT = lastDT,
				direction = direction,
			};
			context.res = context.lastDT;

			GetNextDT_Validate(context);
			GetNextDT_DetermineCalendar(context);
			GetNextDT_Defaults(context);
			GetNextDT_Time(context);
			GetNextDT_DayShift(context);
			context.doCalendarShift(context);

			// The calendar shift keeps lastDT's day position, so the date moves back by dayIndex
			// and forward by nextDayIndex; with lastDT on a Wednesday (3) and next day 5, it moves
			// two days to Friday.
			context.res = context.res.AddDays(-context.dayIndex).AddDays(context.nextDayIndex);

			return context.res;
		}

		private void GetNextDT_DayShift(Context context)
		{
			// Without a Day rule the day level is skipped and a calendar shift is always
			// requested.
			if (context.schedule.Day == null)
			{
				context.calendarShiftNeeded = true;
			} else
			{
				// Days step by RepeatInterval in the direction's sign; the time step's flag is
				// passed in, and the returned shift flag, after any month limiter, becomes
				// calendarShiftNeeded.
				Helpers.RangeHelper.GetNextItem(context.dayIndex, context.schedule.Day.Ranges, context.direction, (int x, Enums.Direction d) => x + context.schedule.Day.RepeatInterval * d.GetCoefficient(), context.dayShiftNeeded, out int nextDayIndex, out bool shift);
				context.dayLimiter?.Invoke(ref shift, ref nextDayIndex);
				context.calendarShiftNeeded = shift;
				context.nextDayIndex = nextDayIndex;
			}
		}

		private void GetNextDT_Validate(Context context)
		{
			// A repeat interval is only required when some range spans more than one point or
			// there are no ranges, since no ranges later means the full day.
			if (context.schedule.Time != null && (context.schedule.Time.Ranges.Any(r => r.End > r.Start) || context.schedule.Time.Ranges.Count == 0) && context.schedule.Time.RepeatInterval < new TimeSpan(1)) throw new ArgumentOutOfRangeException("schedule.Time.RepeatInterval", "Time RepeatInterval cannot be less than 1 tick.");
			// Two distinct ranges intersect when one starts at or inside the other, so touching
			// ranges such as 1-3 and 3-5 are rejected; days, weeks and months get the same check.
			if (context.schedule.Time?.Ranges.Any(r => context.schedule.Time.Ranges.Any(r2 => !Equals(r2, r) && r.Start <= r2.Start && r.End >= r2.Start)) == true) throw new ArgumentOutOfRangeException("schedule.Time.Ranges", "Time Ranges cannot intersect.");
			if (context.schedule.Day != null && (context.schedule.Day.Ranges.Any(r => r.End > r.Start) || context.schedule.Day.Ranges.Count == 0) && context.schedule.Day.RepeatInterval < 1) throw new ArgumentOutOfRangeException("schedule.Day.RepeatInterval", "Day RepeatInterval cannot be less than 1.");
			if (context.schedule.Day?.Ranges.Any(r => context.schedule.Day.Ranges.Any(r2 => !Equals(r2, r) && r.Start <= r2.Start && r.End >= r2.Start)) == true) throw new ArgumentOutOfRangeException("schedule.Day.Ranges", "Day Ranges cannot intersect.");
			if (context.schedule.Week?.Ranges.Any(r => context.schedule.Week.Ranges.Any(r2 => !Equals(r2, r) && r.Start <= r2.Start && r.End >= r2.Start)) == true) throw new ArgumentOutOfRangeException("schedule.Week.Ranges", "Week Ranges cannot intersect.");
			if (context.schedule.Month?.Ranges.Any(r => context.schedule.Month.Ranges.Any(r2 => !Equals(r2, r) && r.Start <= r2.Start && r.End >= r2.Start)) == true) throw new ArgumentOutOfRangeException("schedule.Month.Ranges", "Month Ranges cannot intersect.");
		}

		private void GetNextDT_DetermineCalendar(Context context)
		{
			if (context.schedule.Week != null)
			{
				context.defaultDayRanges = _fullWeekDayRangeArray;
				context.dayIndex = (int)context.res.DayOfWeek;
				if (context.schedule.Month != null)
				{
					context.doCalendarShift = GetNextDT_Month_Week;
					context.defaultMonthRanges = _fullYearMonthRangeArray;
				} else
				{
					context.doCalendarShift = GetNextDT_Week;
					context.defaultWeekRanges = _fullYearWeekRangeArray;
				}
			} else
			{
				if (context.schedule.Month != null)
				{
					context.doCalendarShift = GetNextDT_Month;
					context.defaultDayRanges = new Range<int>[] { new Range<int>(1, DateTime.DaysInMonth(context.lastDT.Year, context.lastDT.Month)) };
					context.defaultMonthRanges = _fullYearMonthRangeArray;
					context.dayIndex = context.res.Day;
					// Past the current month's end with no wrap pending, the day is clamped to the
					// last day, and a wrap is forced only when already on it: in a 28-day month,
					// from day 20 a next index of 31 becomes 28, while from day 28 it wraps.
					context.dayLimiter = delegate (ref bool wrapped, ref int nextDayIndex)
					{
						if (!wrapped)
						{
							int daysInMonth = DateTime.DaysInMonth(context.res.Year, context.res.Month);
							if (nextDayIndex > daysInMonth)
							{
								if (context.res.Day == daysInMonth)
								{
									wrapped = true;
								} else
								{
									nextDayIndex = daysInMonth;
								}
							}
						}
					};
				} else // Year only
				{
					context.doCalendarShift = GetNextDT_Day;
					context.defaultDayRanges = DateTime.IsLeapYear(context.lastDT.Year) ? _fullLeapYearDayRangeArray : _fullYearDayRangeArray;
					context.dayIndex = context.res.DayOfYear;
				}
			}
		}

		private void GetNextDT_Defaults(Context context)
		{
			// Empty ranges take the calendar's defaults, and all ranges are ordered by Start
			// before the range lookups run.
			context.schedule = new Schedule(context.schedule);
			if (context.schedule.Time != null)
			{
				if (context.schedule.Time.Ranges.Count == 0) context.schedule.Time.Ranges = _fullDayTimeRangeArray;
				context.schedule.Time.Ranges.BubbleSort(new Comparers.DelegateComparer<Range<TimeSpan>>((x, y) => x.Start.CompareTo(y.Start)));
			}
			if (context.schedule.Day != null)
			{
				if (context.schedule.Day.Ranges.Count == 0) context.schedule.Day.Ranges = context.defaultDayRanges;
				context.schedule.Day.Ranges.BubbleSort(new Comparers.DelegateComparer<Range<int>>((x, y) => x.Start.CompareTo(y.Start)));
			}
			if (context.schedule.Week != null)
			{
				if (context.schedule.Week.Ranges.Count == 0) context.schedule.Week.Ranges = context.defaultWeekRanges;
				context.schedule.Week.Ranges.BubbleSort(new Comparers.DelegateComparer<Range<int>>((x, y) => x.Start.CompareTo(y.Start)));
			}
			if (context.schedule.Month != null)
			{
				if (context.schedule.Month.Ranges.Count == 0) context.schedule.Month.Ranges = context.defaultMonthRanges;
				context.schedule.Month.Ranges.BubbleSort(new Comparers.DelegateComparer<Range<int>>((x, y) => x.Start.CompareTo(y.Start)));
			}
		}

		private void GetNextDT_Month(Context context)
		{
			Helpers.RangeHelper.GetNextItem(context.lastDT.Month, context.schedule.Month.Ranges, context.direction, (int x, Enums.Direction d) => x + context.schedule.Month.RepeatInterval * d.GetCoefficient(), context.calendarShiftNeeded, out int nextMonth, out bool shift);
			// Changing the month from the 1st keeps AddMonths from clamping the day; the day
			// offset read from res before the assignment is added back afterwards.
			context.res = context.res.AddDays(-context.res.Day + 1).AddMonths(nextMonth - context.lastDT.Month).AddDays(context.res.Day - 1);
			if (shift)
			{
				context.res = context.res.AddYears(context.direction.GetCoefficient());
			}
		}

		private void GetNextDT_Week(Context context)
		{
			if (context.calendarShiftNeeded)
			{
				// Moves whole weeks, such as 14 days forward for a RepeatInterval of 2.
				context.res = context.res.AddDays(context.direction.GetCoefficient() * context.schedule.Week.RepeatInterval * 7);
			}
		}

		private void GetNextDT_Day(Context context)
		{
			if (context.calendarShiftNeeded)
			{
				context.res = context.res.AddYears(context.direction.GetCoefficient());
			}
		}

		private void GetNextDT_Time(Context context)
		{
			if (context.schedule.Time == null)
			{
				// Without a Time rule the time of day stays as in lastDT and the day step is
				// always asked to move.
				context.dayShiftNeeded = true;
			} else
			{
				// Times step by RepeatInterval from lastDT's time of day; the shift flag tells the
				// day step to move, and only the date part of res is kept.
				Helpers.RangeHelper.GetNextItem(context.lastDT.TimeOfDay, context.schedule.Time.Ranges, context.direction, (TimeSpan x, Enums.Direction d) => x + context.schedule.Time.RepeatInterval.Multiply(d.GetCoefficient()), true, out TimeSpan res, out bool shift);
				context.dayShiftNeeded = shift;
				context.res = context.res.Date + res;
			}
		}
	}
}
