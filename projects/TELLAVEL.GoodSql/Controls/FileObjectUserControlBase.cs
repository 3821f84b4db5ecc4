using System;
using System.ComponentModel;
using MisaZo.Events;
using MisaZo.Interfaces;
using MisaZo.Win.Forms.Types;

namespace TELLAVEL.GoodSql.Controls
{
	/// <summary> A tab whose object is kept in a file; MainForm listens to every such tab's recent files. </summary>
	public class FileObjectUserControlBase : UserControlBase
	{
		public event EventHandler RecentFilePathsChanged;

		protected void OnRecentFilePathsChanged(EventArgs e) => RecentFilePathsChanged?.Invoke(this, e);
	}

	/// <summary> A tab that edits a <typeparamref name="T"/> read from and written to a file through <see cref="FileSavingManager{T}"/>: Save, Save as, the modified flag, and a question before closing unsaved changes. </summary>
	public class FileObjectUserControlBase<T> : FileObjectUserControlBase where T : class, ICloneable<T>
	{
		protected readonly FileSavingManager<T> _fileSavingManager;

		public FileObjectUserControlBase()
		{
			// The delegates bind to the derived overrides, so the manager calls the tab's own
			// read, write and change handlers.
			_fileSavingManager = new FileSavingManager<T>(_fileSavingManager_ObjectChanged, _fileSavingManager_ReadFile, _fileSavingManager_WriteFile);
			_fileSavingManager.FilePathChanged += _fileSavingManager_FilePathChanged;
			_fileSavingManager.ModificationStatusChanged += (s, e) => UpdateModifiedFlag();
			_fileSavingManager.RecentFilePathsChanged += (s, e) => OnRecentFilePathsChanged(e);
			// Both dialogs offer the tab's filter first, with All files after it.
			_fileSavingManager.OpenFileDialogCreated += (s, e) => e.Parameter.SetFilters(new[] { FileFilter, FileDialogFilter.AllFiles });
			_fileSavingManager.SaveFileDialogCreated += (s, e) => e.Parameter.SetFilters(new[] { FileFilter, FileDialogFilter.AllFiles });
		}

		protected virtual FileDialogFilter FileFilter => FileDialogFilter.AllFiles;

		/// <summary> Where the tab's state keeps the file's path. </summary>
		protected virtual string FilePath { get; set; }

		/// <summary>
		/// The defaults throw, so every tab using the manager must override all three callbacks.
		/// </summary>
		protected virtual void _fileSavingManager_ObjectChanged(T obj) => throw new NotImplementedException();

		protected virtual T _fileSavingManager_ReadFile(string filePath) => throw new NotImplementedException();

		protected virtual bool _fileSavingManager_WriteFile(string filePath, T obj) => throw new NotImplementedException();

		protected virtual void _fileSavingManager_FilePathChanged(object sender, ParameterEventArgs<string> e)
		{
			// A setter that throws is not reached from here as long as the getter already returns
			// the new path.
			if (FilePath != e.Parameter) // a tab that reads its path from the manager has it already
				FilePath = e.Parameter;
			UpdateTabPageText();
		}

		/// <summary>
		/// The modified flag is the manager's alone.
		/// </summary>
		protected override bool GetModifiedFlag() => _fileSavingManager.IsModified;

		public override bool ProcessCommand_Save() => _fileSavingManager.Save();

		public override void ProcessCommand_SaveAs() => _fileSavingManager.SaveAs();

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			// The manager's answer overwrites whatever e.Cancel the base set.
			e.Cancel = !_fileSavingManager.Closing();
		}
	}
}
