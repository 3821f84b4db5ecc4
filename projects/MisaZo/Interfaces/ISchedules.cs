using System;
using MisaZo.Types;

namespace MisaZo.Interfaces
{
	/// <summary>
	/// The Schedule is passed on each call instead of being held by the service.
	/// </summary>
	public interface ISchedules
	{
		/// <summary> The next (or, with <see cref="Enums.Direction.Backward"/>, the previous) time of the schedule after <paramref name="lastDT"/>. </summary>
		DateTime GetNextDT(Schedule schedule, DateTime lastDT, Enums.Direction direction);
	}
}
