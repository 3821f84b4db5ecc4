/*
 * Writes an object to a stream and reads one back.
 */
using System.IO;

namespace MisaZo.Interfaces
{
	public interface ISerializer
	{
		void Write(Stream stream, object value);
		object Read(Stream stream);
	}
}
