using System;
using System.Drawing;
using System.Windows.Forms;

namespace MisaZo.Win.Settings
{
	/// <summary>
	/// Where settings are kept. A program loads and saves its settings in one mode (<see cref="SettingsProvider.Load"/>);
	/// a settings class marked with a mode that names a place (ConfigFile, AppDataFolder, RoamingUser) is always kept there,
	/// one marked Default, File or ForNextInstance goes where the program keeps its settings.
	/// </summary>
	public enum SettingsStorageMode
	{
		Default,
		File,
		ConfigFile,
		AppDataFolder,
		RoamingUser,
		ForNextInstance,
	}

	/// <summary> Marks a settings class and where it is kept. </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class SettingsStorageAttribute : Attribute
	{
		/// <summary>
		/// With no mode given, the class follows where the program keeps its settings.
		/// </summary>
		public SettingsStorageAttribute(SettingsStorageMode mode = SettingsStorageMode.Default)
		{
			Mode = mode;
		}

		public SettingsStorageMode Mode { get; }
	}

	/// <summary> A window's place, size and state, kept in settings. </summary>
	public class WindowSettings
	{
		/// <summary>
		/// Each value is null until one has been stored, so a window never saved can be told apart
		/// from one at the origin.
		/// </summary>
		public Point? Location { get; set; }
		public Size? Size { get; set; }
		public FormWindowState? State { get; set; }
	}
}
