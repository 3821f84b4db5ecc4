/*
 * Contract for objects that carry a readable and writable integer SortIndex.
 */
namespace MisaZo.Interfaces;

public interface ISortedObject
{
	int SortIndex { get; set; }
}
