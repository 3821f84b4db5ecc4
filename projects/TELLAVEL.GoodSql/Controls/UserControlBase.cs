/*
 * Serves as the base for editor controls hosted in a TabPage of the main form. It tracks a
 * modified flag and shows it as a " *" suffix on the tab text. It builds the script-to menu and an
 * exception form on first use. While the control holds focus, it forwards key presses from the
 * main form to an overridable handler. Closing first offers a cancellable OnClosing hook and then
 * removes the tab. GetTabPageText, GetModifiedFlag and GetSaveScript throw in this base class, so
 * a derived class must override them before it uses the paths that call them.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using MisaZo.Events;
using MisaZo.Types;
using MisaZo.Win.Forms.Forms;
using TELLAVEL.GoodSql.Data.Interfaces;
using TELLAVEL.Databases.Objects;

namespace TELLAVEL.GoodSql.Controls
{
  public class UserControlBase : UserControl
  {

    #region Members

    private ExceptionForm _exceptionForm;
    private bool _modified;

    #endregion

    #region Constructor(s)

    public UserControlBase()
    {
    }

    #endregion

    #region Properties

    public bool Modified
    {
      get { return _modified; }
    }
    protected ConnectionString _connectionString;

    protected TabPage TabPage
    {
      // The direct parent is cast to a TabPage, so the result is null while the control has no
      // parent.
      get { return (TabPage)Parent; }
    }

    #region Enviro helpers

    public virtual IDatabaseEditor DatabaseEditor { get; protected set; }

    public virtual ConnectionString ContextConnectionString
    {
      get { return null; }
    }
    public virtual Database ContextDatabase
    {
      get { return null; }
    }

    #endregion

    #region CMs

    private ScriptToCM _cmScriptTo;

    protected ScriptToCM ScriptToCM
    {
      get
      {
        // The menu and its two handlers are set up once, on first access, and later calls reuse
        // the same instance.
        if (_cmScriptTo == null)
        {
          _cmScriptTo = new ScriptToCM();
          _cmScriptTo.Name = "cmScriptTo";
          _cmScriptTo.Size = new System.Drawing.Size(164, 70);
          _cmScriptTo.QueryTab += new System.EventHandler(cmScriptTo_QueryTab);
          _cmScriptTo.Clipboard += new System.EventHandler(cmScriptTo_Clipboard);
        }
        return _cmScriptTo;
      }
    }

    #endregion

    protected ExceptionForm ExceptionForm
    {
      get
      {
        if (_exceptionForm == null)
        {
          _exceptionForm = new ExceptionForm();
        }
        return _exceptionForm;
      }
    }


    #endregion

    #region Override(s) & Overridable(s)

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      // The keyboard subscription is made only at run time and only under MainForm; Close removes
      // it again.
      if (!this.DesignMode && this.ParentForm is MainForm)
      {
        ((MainForm)this.ParentForm).ProcessKeyboard += new EventHandler<ParameterEventArgs<Tuple<Keys, Keys>>>(ParentForm_ProcessKeyboard);
      }
    }

    protected void UpdateModifiedFlag()
    {
      // The flag is recomputed from the derived class. For example, a tab text of "Query1" becomes
      // "Query1 *" when the flag is true.
      _modified = GetModifiedFlag();
      UpdateTabPageText();
    }

    protected virtual void UpdateTabPageText()
    {
      TabPage.Text = GetTabPageText() + (_modified ? " *" : "");
    }

    protected virtual string GetTabPageText()
    {
      throw new NotImplementedException();
    }

    protected virtual bool GetModifiedFlag()
    {
      throw new NotImplementedException();
    }

    #region Save Operation

    public virtual bool ProcessCommand_Save()
    {
      return false;
    }

    public virtual void ProcessCommand_SaveAs()
    {
    }

    private void cmScriptTo_Clipboard(object sender, EventArgs e)
    {
      // Both menu items send the same GetSaveScript output and differ only in where it goes.
      MainForm.OutputScriptTo(GetSaveScript(), Enums.ScriptTo.Clipboard, null);
    }

    private void cmScriptTo_QueryTab(object sender, EventArgs e)
    {
      MainForm.OutputScriptTo(GetSaveScript(), Enums.ScriptTo.QueryTab, null);
    }

    protected virtual string GetSaveScript()
    {
      throw new NotImplementedException();
    }

    #endregion

    #region Close Operation

    public void ProcessCommand_Close()
    {
      CancelEventArgs ea = new CancelEventArgs();
      // Derived overrides can set Cancel to keep the tab open, in which case Close is skipped.
      OnClosing(ea);
      if (!ea.Cancel)
      {
        this.Close();
      }
    }

    /// <summary>
    /// ParentForm is cast to MainForm, so this must run while the control is still parented there.
    /// The handler is removed before the tab is closed, and the flag is cleared last.
    /// </summary>
    public virtual void Close()
    {
      ((MainForm)ParentForm).ProcessKeyboard -= new EventHandler<ParameterEventArgs<Tuple<Keys, Keys>>>(ParentForm_ProcessKeyboard);
      ((MainForm)ParentForm).CloseTab(TabPage);
      _modified = false;
    }

    #endregion

    #region State

    public virtual System.ICloneable GetState()
    {
      return null;
    }

    public virtual void SetState(System.ICloneable state)
    {
      throw new NotImplementedException();
    }

    #endregion

    #region Operation(s)

    /// <summary>
    /// Gets tool tip text
    /// Default is null.
    /// </summary>
    public virtual string GetToolTipText()
    {
      return null;
    }

    protected virtual bool ProcessKeyboard(Keys keyCode, Keys modifiers)
    {
      return false;
    }

    #endregion

    protected virtual void OnClosing(CancelEventArgs e)
    {
    }

    #endregion

    #region Event Handling

    private void ParentForm_ProcessKeyboard(object sender, ParameterEventArgs<Tuple<Keys, Keys>> e)
    {
      // Only the control that contains focus answers. Item1 is the key code and Item2 the
      // modifiers, and the returned value becomes Handled.
      if (this.ContainsFocus)
      {
        e.Handled = ProcessKeyboard(e.Parameter.Item1, e.Parameter.Item2);
      }
    }

    #endregion

  }
}
