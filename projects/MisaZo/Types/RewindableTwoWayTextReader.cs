/*
 * Declares an empty public class with no members.
 */
namespace MisaZo.Types
{
	public class RewindableTwoWayTextReader
	{
	}
}
