/*
 * Replaces a ListBox's items with a sequence, clearing first and wrapping the work in BeginUpdate
 * and EndUpdate so it repaints once.
 */
using System.Collections;
using System.Windows.Forms;

using MisaZo.Helpers;

public static class _ListBox_Extensions
{
    #region Methods
    public static void SetItems(this ListBox This, IEnumerable items)
    {
        This.BeginUpdate();
        This.Items.Clear();
        foreach (var item in items)
            This.Items.Add(item);
        This.EndUpdate();
    }
    #endregion 
}
