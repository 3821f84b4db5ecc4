using System.IO;

namespace MisaZo.Helpers
{
	public static class DirectoryHelper
	{
		/// <summary> Creates the directory and its parents where they do not exist. </summary>
		public static void EnsurePathExists(string path)
		{
			// Null or empty paths are ignored; CreateDirectory makes missing parents too.
			if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
				Directory.CreateDirectory(path);
		}
	}
}
