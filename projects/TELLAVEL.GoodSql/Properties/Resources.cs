// The toolbar images the forms read are not in the tree: blank placeholders, so every window opens.
using System.Drawing;

namespace TELLAVEL.GoodSql.Properties
{
	internal static class Resources
	{
		/// <summary>
		/// Each read builds a new 16×16 bitmap, so no image object is shared between callers.
		/// </summary>
		internal static Bitmap ToolbarEdit => new Bitmap(16, 16);
		internal static Bitmap ToolbarGenerateScript => new Bitmap(16, 16);
		internal static Bitmap ToolbarObjectsBack => new Bitmap(16, 16);
		internal static Bitmap ToolbarObjectsForward => new Bitmap(16, 16);
		internal static Bitmap ToolbarObjectsRefresh => new Bitmap(16, 16);
		internal static Bitmap ToolbarObjectsUp => new Bitmap(16, 16);
		internal static Bitmap ToolbarSave => new Bitmap(16, 16);
	}
}

namespace TELLAVEL.GoodSql.Win.Forms.Properties
{
	internal static class Resources
	{
		/// <summary>
		/// Forms in the Win.Forms namespace read this class, so it needs its own placeholder.
		/// </summary>
		internal static Bitmap ToolbarIndexes => new Bitmap(16, 16);
	}
}
