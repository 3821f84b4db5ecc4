namespace MisaZo.Enums;

/// <summary>
/// Represents the direction of an operation.
/// </summary>
public enum Direction
{
	/// <summary>
	/// No direction.
	/// </summary>
	None = 0,

	/// <summary>
	/// Towards the end.
	/// </summary>
	Forward = 1,

	/// <summary>
	/// Towards the end, from lowest to highest.
	/// <para/>(Same as <see cref="Forward"/>.)
	/// </summary>
	Ascending = 1,

	/// <summary>
	/// Backwards towards the start.
	/// </summary>
	Backward = -1,

	/// <summary>
	/// Towards the start, from highest to lowest.
	/// <para/>(Same as <see cref="Backward"/>.)
	/// </summary>
	Descending = -1,

	/// <summary>
	/// (Same as <see cref="Forward"/>.)
	/// </summary>
	Forwards = Forward,
	/// <summary>
	/// Next shares the value 1 with Forward and Ascending, so a switch cannot list two of them, and
	/// Enum.ToString may print any of the names.
	/// </summary>
	Next = Forward,

	/// <summary>
	/// (Same as <see cref="Backward"/>.)
	/// </summary>
	Backwards = Backward,
	Previous = Backward,

	/// <summary>
	/// Both ways (a parameter passed in and back out).
	/// </summary>
	InOut = 2,
}
