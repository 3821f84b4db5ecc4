/*
 * Names the kind of operation done on a file.
 */
namespace MisaZo.Enums
{
	public enum FileOperationType
	{
		Read,
		Write,
		Delete,
	}
}
