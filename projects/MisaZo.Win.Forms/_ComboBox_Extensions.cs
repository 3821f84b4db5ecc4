/*
 * Fills a ComboBox from any sequence, or from an enum's values, clearing old items between
 * BeginUpdate and EndUpdate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using MisaZo.Helpers;

public static class _ComboBox_Extensions
{
    #region Methods
    /// <summary>
    /// The items are the boxed enum values, so the list shows their names and SelectedItem casts
    /// back to the enum.
    /// </summary>
    public static void BindEnum(this ComboBox This, Type type) => This.SetItems(Enum.GetValues(type));

    public static void SetItems(this ComboBox This, IEnumerable items)
    {
        This.BeginUpdate();
        This.Items.Clear();
        foreach (var item in items)
            This.Items.Add(item);
        This.EndUpdate();
    }
    #endregion 
}
