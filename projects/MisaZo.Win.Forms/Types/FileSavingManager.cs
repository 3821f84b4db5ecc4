/*
 * Manages the document lifecycle for a single-document Windows Forms app. It tracks an original
 * object and an edited clone, the current file path and a recent-files list held in user settings.
 * New, Open and Save route through Closing, which asks whether to save unsaved changes. Reading,
 * writing and reacting to a replaced document are done by the three delegates supplied to the
 * constructor. Events let the host set up the lazily created dialogs, decide the modification
 * status or perform editing. A non-generic version works on ICloneable, and a generic version
 * works on T.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MisaZo.Events;
using MisaZo.Interfaces;
using MisaZo.Types;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Settings;
using MisaZo.Win.Settings;

namespace MisaZo.Win.Forms.Types
{
  public class FileSavingManager
  {
    private String _filePath;
    private OpenFileDialog _ofd;
    private SaveFileDialog _sfd;
    /// <summary>
    /// _original is the baseline last loaded or saved, and _edited is the working copy compared
    /// against it.
    /// </summary>
    private ICloneable _original;
    private ICloneable _edited;

    public event EventHandler<ParameterEventArgs<OpenFileDialog>> OpenFileDialogCreated;
    public event EventHandler<ParameterEventArgs<SaveFileDialog>> SaveFileDialogCreated;

    public event EventHandler<ParameterEventArgs<String>> FilePathChanged;
    public event EventHandler<ModificationStatusNeededEventArgs> ModificationStatusNeeded;
    public event EventHandler<EventArgs> ModificationStatusChanged;
    public event EventHandler RecentFilePathsChanged;
    public event EventHandler<EditNeededEventArgs> EditNeeded;

    /// <summary>
    /// _objectChanged is called every time Edited is replaced, _readFile loads a document from a
    /// path, and _writeFile saves one and reports success.
    /// </summary>
    private readonly Action<ICloneable> _objectChanged;
    private readonly Func<String, ICloneable> _readFile;
    private readonly Func<String, ICloneable, Boolean> _writeFile;

    public Boolean EditAfterOpen { get; set; }

    [Obsolete]
    public FileSavingManager()
    {

    }

    public FileSavingManager(Action<ICloneable> objectChanged, Func<String, ICloneable> readFile, Func<String, ICloneable, Boolean> writeFile)
    {
      _objectChanged = objectChanged;
      _readFile = readFile;
      _writeFile = writeFile;
    }

    public Boolean IsModified
    {
      get
      {
        // A ModificationStatusNeeded handler can decide the answer by setting Handled and Value.
        // Otherwise the result is the negation of the comparer's Compare on the baseline and the
        // working copy.
        ModificationStatusNeededEventArgs args = new ModificationStatusNeededEventArgs(_original, _edited);
        OnModificationStatusNeeded(args);
        if (args.Handled)
          return args.Value;
        else
          return !new ObjectComparer<ICloneable>().Compare(_original, _edited);
      }
    }

    public IEnumerable<String> RecentFilePaths => SettingsProvider<FileSavingManagerUserSettings>.Settings.RecentFilePaths;

    public ICloneable Original
    {
      get => _original;
      protected set
      {
        _original = value;
        // The editor always gets a clone, so the value passed in stays the untouched baseline.
        Edited = (ICloneable)value.Clone();
      }
    }
    public ICloneable Edited
    {
      get => _edited;
      protected set
      {
        _edited = value;
        _objectChanged(_edited);
      }
    }

    protected String FilePath
    {
      set
      {
        _filePath = value;
        // A null path is reported to listeners as "(new)".
        OnFilePathChanged(new ParameterEventArgs<String>(_filePath ?? "(new)"));
        if (value != null)
        {
          IList<String> rfp = SettingsProvider<FileSavingManagerUserSettings>.Settings.RecentFilePaths;
          // If the path is already first in the list (case-insensitive), nothing changes and no
          // save occurs. Otherwise, with list [a, b, c] and a limit of 3, opening c gives [c, a,
          // b], and then opening d gives [d, c, a].
          if (rfp.Count > 0 && rfp[0].Equals(_filePath, StringComparison.CurrentCultureIgnoreCase))
          { }
          else
          {
            Int32 index;
            // IndexOf uses the list's default string equality, so entries differing only in case
            // are not removed here.
            while ((index = rfp.IndexOf(_filePath)) != -1)
            {
              rfp.RemoveAt(index);
            }
            rfp.Insert(0, _filePath);
            while (rfp.Count > SettingsProvider<FileSavingManagerUserSettings>.Settings.NumRecentFiles)
            {
              rfp.RemoveAt(rfp.Count - 1);
            }
            SettingsProvider.Save();
            OnRecentFilePathsChanged(EventArgs.Empty);
          }
        }
      }
    }

    private OpenFileDialog OpenFileDialog
    {
      get
      {
        // The dialog is created on first use and reused afterwards. OpenFileDialogCreated is
        // raised once at creation, so handlers added later never see it.
        if (_ofd is null)
        {
          _ofd = new OpenFileDialog();
          if (OpenFileDialogCreated != null)
          {
            OpenFileDialogCreated(this, new ParameterEventArgs<OpenFileDialog>(_ofd));
          }
        }
        return _ofd;
      }
    }

    private SaveFileDialog SaveFileDialog
    {
      get
      {
        if (_sfd is null)
        {
          _sfd = new SaveFileDialog();
          if (SaveFileDialogCreated != null)
          {
            SaveFileDialogCreated(this, new ParameterEventArgs<SaveFileDialog>(_sfd));
          }
        }
        return _sfd;
      }
    }

    protected virtual void OnFilePathChanged(ParameterEventArgs<String> e) => FilePathChanged?.Invoke(this, e);

    protected virtual void OnModificationStatusNeeded(ModificationStatusNeededEventArgs e) => ModificationStatusNeeded?.Invoke(this, e);

    protected virtual void OnRecentFilePathsChanged(EventArgs e) => RecentFilePathsChanged?.Invoke(this, e);

    protected virtual void OnEditNeeded(EditNeededEventArgs e) => EditNeeded?.Invoke(this, e);

    protected virtual void OnModificationStatusChanged(EventArgs e) => ModificationStatusChanged?.Invoke(this, e);

    public void Started(Func<ICloneable> getNewObject)
    {
      // Element 0 is the program itself, so a second element is taken as a file to open at
      // startup.
      if (Environment.GetCommandLineArgs().Length > 1)
      {
        Open(Environment.GetCommandLineArgs()[1]);
      }
      else
      {
        New(getNewObject());
      }
    }

    public void New(ICloneable obj)
    {
      // Nothing changes if the user cancels the save prompt.
      if (Closing())
      {
        FilePath = null;
        Original = obj;
      }
    }

    public void Open()
    {
      if (OpenFileDialog.ShowDialog() == DialogResult.OK)
      {
        Open(OpenFileDialog.FileName);
      }

    }

    public void Open(String filePath)
    {
      if (Closing())
      {
        // The file is read before the path is assigned, so an exception from _readFile leaves the
        // current path and document as they were.
        ICloneable obj = _readFile(filePath);
        FilePath = filePath;
        Original = obj;
        if (EditAfterOpen)
        {
          Edit();
        }
      }
    }

    public Boolean Edit()
    {
      EditNeededEventArgs e = new EditNeededEventArgs(_edited);
      OnEditNeeded(e);
      if (e.Handled)
      {
        Edited = e.Object;
        return true;
      }
      else
      {
        return false;
      }
    }

    public Boolean Save()
    {
      // Without a path, the user picks one first. The path is assigned, and added to recent files,
      // before the write happens.
      if (_filePath is null)
      {
        DialogResult dr = SaveFileDialog.ShowDialog();
        if (dr == DialogResult.OK)
        {
          FilePath = SaveFileDialog.FileName;
        }
        else
        {
          return false;
        }
      }

      Boolean b = _writeFile(_filePath, _edited);
      if (b)
      {
        // Copying the working object into the baseline after a successful write makes the two
        // compare as unmodified. Edited is not replaced and _objectChanged is not called.
        _original = (ICloneable)_edited.Clone();
        OnModificationStatusChanged(EventArgs.Empty);
      }
      return b;

    }

    public Boolean SaveAs()
    {
      String tmp = _filePath;
      // Clearing the field directly forces Save to show the dialog. The old path is restored
      // without raising FilePathChanged if Save fails.
      _filePath = null;
      if (Save())
        return true;
      else
      {
        _filePath = tmp;
        return false;
      }
    }

    public Boolean Closing()
    {
      if (IsModified)
      {
        // Answering Yes when the save fails or its dialog is cancelled breaks out of the switch
        // and asks again. No discards the changes, and Cancel or closing the box aborts.
        while (true)
        {
          switch (MessageBox.Show("The document is modified. Do you want to save it before closing?",
            "Close document",
            MessageBoxButtons.YesNoCancel,
            MessageBoxIcon.Question,
            MessageBoxDefaultButton.Button1))
          {
            case DialogResult.Yes:
              if (Save())
                return true;
              break;
            case DialogResult.No:
              return true;
            default:
              return false;
          }
        }
      }
      return true;
    }

    public IEnumerable<ObjectComparisonDifference> Diff()
    {
      // Returns the detailed differences between the baseline and the working copy.
      return new ObjectComparer<ICloneable>().CompareComplete(_original, _edited);
    }
  }

  /// <summary>
  /// Same lifecycle as the non-generic manager, but typed to T. It returns false from IsModified
  /// when no document is loaded, and it passes a null path to FilePathChanged as is. It also raises
  /// EditedUpdateNeeded so the host can push pending UI changes into the working object before it
  /// is compared or written.
  /// </summary>
  public class FileSavingManager<T>
    where T : ICloneable<T>
  {
    private String _filePath;
    private OpenFileDialog _ofd;
    private SaveFileDialog _sfd;
    private T _original;
    private T _edited;

    public event EventHandler<ParameterEventArgs<OpenFileDialog>> OpenFileDialogCreated;
    public event EventHandler<ParameterEventArgs<SaveFileDialog>> SaveFileDialogCreated;

    public event EventHandler<ParameterEventArgs<String>> FilePathChanged;
    public event EventHandler<ModificationStatusNeededEventArgs<T>> ModificationStatusNeeded;
    public event EventHandler<EventArgs> ModificationStatusChanged;
    public event EventHandler RecentFilePathsChanged;
    public event EventHandler<EditNeededEventArgs<T>> EditNeeded;
    public event EventHandler EditedUpdateNeeded;

    private readonly Action<T> _objectChanged;
    private readonly Func<String, T> _readFile;
    private readonly Func<String, T, Boolean> _writeFile;

    public Boolean EditAfterOpen { get; set; }

    [Obsolete]
    public FileSavingManager()
    {

    }

    public FileSavingManager(Action<T> objectChanged, Func<String, T> readFile, Func<String, T, Boolean> writeFile)
    {
      _objectChanged = objectChanged;
      _readFile = readFile;
      _writeFile = writeFile;
    }

    public Boolean IsModified
    {
      get
      {
        // Do not close the current document if no document
        if (_original is null)
          return false;
        // Raised before comparing so state held only in controls reaches _edited first.
        OnEditedUpdateNeeded(EventArgs.Empty);
        ModificationStatusNeededEventArgs<T> args = new ModificationStatusNeededEventArgs<T>(_original, _edited);
        OnModificationStatusNeeded(args);
        if (args.Handled)
          return args.Value;
        else
          return !new ObjectComparer<T>().Compare(_original, _edited);
      }
    }

    public IEnumerable<String> RecentFilePaths => SettingsProvider<FileSavingManagerUserSettings>.Settings.RecentFilePaths;

    public T Original
    {
      get => _original;
      protected set
      {
        _original = value;
        Edited = value.Clone();
      }
    }
    public T Edited
    {
      get => _edited;
      protected set
      {
        _edited = value;
        _objectChanged(_edited);
      }
    }

    public String FilePath
    {
      get => _filePath;
      protected set
      {
        _filePath = value;
        OnFilePathChanged(new ParameterEventArgs<String>(_filePath));
        if (value != null)
        {
          IList<String> rfp = SettingsProvider<FileSavingManagerUserSettings>.Settings.RecentFilePaths;
          if (rfp.Count > 0 && rfp[0].Equals(_filePath, StringComparison.CurrentCultureIgnoreCase))
          { }
          else
          {
            Int32 index;
            while ((index = rfp.IndexOf(_filePath)) != -1)
            {
              rfp.RemoveAt(index);
            }
            rfp.Insert(0, _filePath);
            while (rfp.Count > SettingsProvider<FileSavingManagerUserSettings>.Settings.NumRecentFiles)
            {
              rfp.RemoveAt(rfp.Count - 1);
            }
            SettingsProvider.Save();
            OnRecentFilePathsChanged(EventArgs.Empty);
          }
        }
      }
    }

    private OpenFileDialog OpenFileDialog
    {
      get
      {
        if (_ofd is null)
        {
          _ofd = new OpenFileDialog();
          if (OpenFileDialogCreated != null)
          {
            OpenFileDialogCreated(this, new ParameterEventArgs<OpenFileDialog>(_ofd));
          }
        }
        return _ofd;
      }
    }

    private SaveFileDialog SaveFileDialog
    {
      get
      {
        if (_sfd is null)
        {
          _sfd = new SaveFileDialog();
          if (SaveFileDialogCreated != null)
          {
            SaveFileDialogCreated(this, new ParameterEventArgs<SaveFileDialog>(_sfd));
          }
        }
        return _sfd;
      }
    }

    protected virtual void OnFilePathChanged(ParameterEventArgs<String> e) => FilePathChanged?.Invoke(this, e);

    protected virtual void OnModificationStatusNeeded(ModificationStatusNeededEventArgs<T> e) => ModificationStatusNeeded?.Invoke(this, e);

    protected virtual void OnRecentFilePathsChanged(EventArgs e) => RecentFilePathsChanged?.Invoke(this, e);

    protected virtual void OnEditNeeded(EditNeededEventArgs<T> e) => EditNeeded?.Invoke(this, e);

    protected virtual void OnModificationStatusChanged(EventArgs e) => ModificationStatusChanged?.Invoke(this, e);

    protected virtual void OnEditedUpdateNeeded(EventArgs e) => EditedUpdateNeeded?.Invoke(this, e);


    public void Started(Func<T> getNewObject)
    {
      if (Environment.GetCommandLineArgs().Length > 1)
      {
        Open(Environment.GetCommandLineArgs()[1]);
      }
      else
      {
        New(getNewObject());
      }
    }

    public void New(T obj)
    {
      if (Closing())
      {
        FilePath = null;
        Original = obj;
      }
    }

    public void Open()
    {
      if (OpenFileDialog.ShowDialog() == DialogResult.OK)
      {
        Open(OpenFileDialog.FileName);
      }

    }

    public void Open(String filePath)
    {
      if (Closing())
      {
        T obj = _readFile(filePath);
        FilePath = filePath;
        Original = obj;
        if (EditAfterOpen)
        {
          Edit();
        }
      }
    }

    public Boolean Edit()
    {
      EditNeededEventArgs<T> e = new EditNeededEventArgs<T>(_edited);
      OnEditNeeded(e);
      if (e.Handled)
      {
        Edited = e.Object;
        return true;
      }
      else
      {
        return false;
      }
    }

    public Boolean Save()
    {
      if (_filePath is null)
      {
        DialogResult dr = SaveFileDialog.ShowDialog();
        if (dr == DialogResult.OK)
        {
          FilePath = SaveFileDialog.FileName;
        }
        else
        {
          return false;
        }
      }
      // Raised after any path choice and right before writing, so the saved object includes
      // pending UI edits.
      OnEditedUpdateNeeded(EventArgs.Empty);
      Boolean b = _writeFile(_filePath, _edited);
      if (b)
      {
        _original = _edited.Clone();
        OnModificationStatusChanged(EventArgs.Empty);
      }
      return b;

    }

    public Boolean SaveAs()
    {
      String tmp = _filePath;
      _filePath = null;
      if (Save())
        return true;
      else
      {
        _filePath = tmp;
        return false;
      }
    }

    public Boolean Closing()
    {
      if (IsModified)
      {
        while (true)
        {
          switch (MessageBox.Show("The document is modified. Do you want to save it before closing?",
            "Close document",
            MessageBoxButtons.YesNoCancel,
            MessageBoxIcon.Question,
            MessageBoxDefaultButton.Button1))
          {
            case DialogResult.Yes:
              if (Save())
                return true;
              break;
            case DialogResult.No:
              return true;
            default:
              return false;
          }
        }
      }
      return true;
    }

    /// <summary>
    /// This clears the document silently with no events. IsModified then returns false, so a
    /// following New or Open does not prompt.
    /// </summary>
    public void Discard()
    {
      _original = default;
      _edited = default;
      _filePath = null;
    }

    public IEnumerable<ObjectComparisonDifference> Diff()
    {
      return new ObjectComparer<T>().CompareComplete(_original, _edited);
    }
  }

}
