/*
 * Chooses which of two actions run, and in what order.
 */
namespace MisaZo.Enums
{
	public enum ActionsOrder
	{
		None,
		FirstOnly,
		SecondOnly,
		FirstThenSecond,
		SecondThenFirst,
	}
}
