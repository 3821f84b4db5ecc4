using System.Collections.Generic;
using MisaZo.Helpers;
using MisaZo.Interfaces;
using System.Windows.Forms;
using MisaZo.Types;
using MisaZo.Win.Forms.Controls;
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

		/// <summary> The keyboard commands, by the part of the window that runs them. </summary>
		public Dictionary<Keyboard.Category, IObservableList<KeyboardCommand>> Keyboard2 { get; set; } = new Dictionary<Keyboard.Category, IObservableList<KeyboardCommand>>
		{
			[Keyboard.Category.Global] = new ObservableList<KeyboardCommand>
			{
				new KeyboardCommand(Command.Global.NewQuery, Keys.N | Keys.Control),
				new KeyboardCommand(Command.Global.OpenFile, Keys.O | Keys.Control),
				new KeyboardCommand(Command.Global.Save, Keys.S | Keys.Control),
				new KeyboardCommand(Command.Global.SaveAll, Keys.S | Keys.Control | Keys.Shift),
				new KeyboardCommand(Command.Global.CloseTab, Keys.F4 | Keys.Control),
				new KeyboardCommand(Command.Global.NextTab, Keys.Tab | Keys.Control),
				new KeyboardCommand(Command.Global.PreviousTab, Keys.Tab | Keys.Control | Keys.Shift),
				new KeyboardCommand(Command.Global.Find, Keys.F | Keys.Control),
				new KeyboardCommand(Command.Global.FindNext, Keys.F3),
				new KeyboardCommand(Command.Global.FindReverse, Keys.F3 | Keys.Shift),
			},
			[Keyboard.Category.Objects] = new ObservableList<KeyboardCommand>
			{
				new KeyboardCommand(Command.Objects.Rename, Keys.F2),
				new KeyboardCommand(Command.Objects.Delete, Keys.Delete),
				new KeyboardCommand(Command.Objects.Refresh, Keys.F5),
				new KeyboardCommand(Command.Objects.GoUp, Keys.Back),
				new KeyboardCommand(Command.Objects.GoBack, Keys.Left | Keys.Alt),
				new KeyboardCommand(Command.Objects.GoForward, Keys.Right | Keys.Alt),
			},
			[Keyboard.Category.Query] = new ObservableList<KeyboardCommand>
			{
				new KeyboardCommand(Command.Query.Execute, Keys.F5),
				new KeyboardCommand(Command.Query.Execute, Keys.E | Keys.Control),
				new KeyboardCommand(Command.Query.ToggleResults, Keys.R | Keys.Control),
			},
			[Keyboard.Category.Code] = new ObservableList<KeyboardCommand>(CodeRichTextBoxBase.GetDefaultKeyboard()),
			[Keyboard.Category.TextBox] = new ObservableList<KeyboardCommand>(RichTextBoxEx.GetDefaultKeyboard()),
		};

		public WindowSettings MainForm { get; set; } = new WindowSettings();

		public WindowSettings ConnectForm { get; set; } = new WindowSettings();

		/// <summary>
		/// Starting splitter position until a saved value replaces it.
		/// </summary>
		public int SplitterDistance { get; set; } = 250;

		/// <summary>
		/// Null by default, meaning no folder has been remembered yet.
		/// </summary>
		public string LastFileFolderPath { get; set; }

		public List<FolderPathScmCommandMapping> FolderPathScmCommandMappings { get; set; } = new List<FolderPathScmCommandMapping>();

		public CodeEditorSettings SqlEditor { get; set; } = new CodeEditorSettings();

		/// <summary>
		/// Application-wide defaults, kept apart from the options each Compare carries.
		/// </summary>
		public TableCreateOptions TableCreateOptions { get; set; } = new TableCreateOptions();

		public TableCompareOptions TableCompareOptions { get; set; } = new TableCompareOptions();

		/// <summary> The text comparer a schema comparison's "Compare…" runs, and its arguments ({leftFilePath}, {rightFilePath}, {leftTitle}, {rightTitle}). </summary>
		public string TextCompareFilePath { get; set; }

		/// <summary>
		/// By default only the two file paths are passed. {leftTitle} and {rightTitle} are
		/// available but unused until added here.
		/// </summary>
		public List<string> TextCompareArguments { get; set; } = new List<string> { "{leftFilePath}", "{rightFilePath}" };
	}
}
