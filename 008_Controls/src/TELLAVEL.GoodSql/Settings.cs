using System.Collections.Generic;
using MisaZo.Helpers;
using MisaZo.Interfaces;
using MisaZo.Types;
using MisaZo.Win.Forms.Settings;
using MisaZo.Win.Settings;
using TELLAVEL.GoodSql.Objects;

namespace TELLAVEL.GoodSql
{
	/// <summary> GoodSql's settings, kept in the user's application data folder. </summary>
	[SettingsStorage]
	public class Settings
	{
		/// <summary> The connections tree: connections and folders. </summary>
		public IList<TreeItemBase> Items { get; set; } = new List<TreeItemBase>();

		/// <summary> The open tabs, their states by the tab's type name. </summary>
		public IDictionary<string, IList<System.ICloneable>> TabsState { get; set; } = new Dictionary<string, IList<System.ICloneable>>();

		public Dictionary<Keyboard.Category, IObservableList<KeyboardCommand>> Keyboard2 { get; set; } = new Dictionary<Keyboard.Category, IObservableList<KeyboardCommand>>();

		public WindowSettings MainForm { get; set; } = new WindowSettings();

		public WindowSettings ConnectForm { get; set; } = new WindowSettings();

		public int SplitterDistance { get; set; } = 250;

		public string LastFileFolderPath { get; set; }

		public List<FolderPathScmCommandMapping> FolderPathScmCommandMappings { get; set; } = new List<FolderPathScmCommandMapping>();

		public CodeEditorSettings SqlEditor { get; set; } = new CodeEditorSettings();

		public TableCreateOptions TableCreateOptions { get; set; } = new TableCreateOptions();

		public TableCompareOptions TableCompareOptions { get; set; } = new TableCompareOptions();

		/// <summary> The text comparer a schema comparison's "Compare…" runs, and its arguments ({leftFilePath}, {rightFilePath}, {leftTitle}, {rightTitle}). </summary>
		public string TextCompareFilePath { get; set; }

		public List<string> TextCompareArguments { get; set; } = new List<string> { "{leftFilePath}", "{rightFilePath}" };
	}
}
