/*
 * Shows a list of compared object pairs in a checkable list view, with one row per ComparedObject.
 * Each row keeps its object in the row's Tag, so the selection, all-items and checked-items
 * properties can map rows back to objects without a separate collection. Bind replaces the rows.
 * The list's selection changes and the Compare button click are raised as events for the host to
 * handle. The select-all box sets the check state of the current rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using TELLAVEL.GoodSql.Business.Types;
using MisaZo;
using TELLAVEL.Entities;
using TELLAVEL.Databases.Objects;

namespace TELLAVEL.GoodSql.Controls
{
  public partial class CompareSchemaObjectsUC : UserControl
  {
    #region Constructor

    public CompareSchemaObjectsUC()
    {
      InitializeComponent();
    }

    #endregion

    #region Properties

    public ComparedObject SelectedObject
    {
      get
      {
        // Only the first selected row counts, and the result is null when nothing is selected.
        if (lv.SelectedItems.Count > 0) return (ComparedObject)lv.SelectedItems[0].Tag;
        else return null;
      }
    }
    
    public IEnumerable<ComparedObject> AllObjects
    {
      get
      {
        // The query is lazy, so each enumeration reads whatever rows the list holds at that
        // moment.
        return lv.Items.Cast<ListViewItem>().Select(
          lvi => ((ComparedObject)lvi.Tag));
      }
    }

    public IEnumerable<ComparedObject> CheckedObjects
    {
      get
      {
        return lv.CheckedItems.Cast<ListViewItem>().Select(
          lvi => ((ComparedObject)lvi.Tag));
      }
    }

    #endregion


    #region Operation

    public event EventHandler SelectedObjectChanged;
    public event EventHandler CompareNeeded;

    public void Bind(IEnumerable<ComparedObject> objects)
    {
      lv.Items.Clear();
      foreach (ComparedObject ucc in objects)
      {
        // The Type column takes the Left object's runtime type, falling back to Right when Left is
        // null. A schema cell is filled only when that side is a SecureObjectBase with a schema.
        lv.Items.Add(new ListViewItem(new string[] {
          (ucc.Left ?? (NamedItem<int>)ucc.Right).GetType().Name,
          (ucc.Left as SecureObjectBase)?.Schema?.Name,
          ((NamedItem<int>)ucc.Left)?.Name,
          ((NamedItem<int>)ucc.Right)?.Name,
          (ucc.Right as SecureObjectBase)?.Schema?.Name }) { Tag = ucc });
      }

    }

    private void lv_SelectedIndexChanged(object sender, EventArgs e)
    {
      SelectedObjectChanged?.Invoke(this, EventArgs.Empty);
    }


    #endregion

    #region Event Handling

    private void btnCompare_Click(object sender, EventArgs e)
    {
      CompareNeeded?.Invoke(this, EventArgs.Empty);
    }

    private void cbAll_CheckedChanged(object sender, EventArgs e)
    {
      // Only rows already present are changed; rows added later by Bind keep their default check
      // state.
      foreach (ListViewItem lvi in lv.Items)
      {
        lvi.Checked = cbAll.Checked;
      }
    }

    #endregion

  }
}
