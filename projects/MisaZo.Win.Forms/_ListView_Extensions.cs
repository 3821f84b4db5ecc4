/*
 * Names a ListView's column headers after the form fields that hold them, keeps column widths and
 * display order in a ListViewSettings object, and replaces items in one update. LoadSettings keys
 * columns by ColumnHeader.Name. FixColumnHeaderNames must therefore run first wherever header
 * names are empty, or all unnamed columns share one entry.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System;

using MisaZo.Types;
using MisaZo.Win.Forms.Settings;
using MisaZo.Helpers;

public static class _ListView_Extensions
{
    public static void FixColumnHeaderNames(this ListView This)
    {
        Form form = This.FindForm();
        // Headers are found through the form's non-public instance fields and take the field's
        // name. A header that already has a Name keeps it.
        var fields = form.GetType().GetFieldsCached(BindingFlags.NonPublic | BindingFlags.Instance);
        foreach (var field in fields)
        {
            if (field.FieldType == typeof(ColumnHeader))
            {
                ColumnHeader header = (ColumnHeader)field.GetValue(form);
                if (header != null && String.IsNullOrEmpty(header.Name))
                {
                    header.Name = field.Name;
                }
            }
        }
    }

    public static Action LoadSettings(this ListView This, ListViewSettings settings)
    {
        if (settings.Columns == null)
        {
            settings.Columns = new Dictionary<string, ListViewSettings.Column>();
        }
        ListViewSettings.Column column;
        foreach (ColumnHeader item in This.Columns)
        {
            // Each current column gets an entry, added if absent, so the handlers below can index
            // settings.Columns by name without a missing key.
            column = settings.Columns.GetByKeyOrAdd(item.Name);

            if (column.Width.HasValue)
                item.Width = column.Width.Value;
            if (column.Ordering.HasValue)
                item.DisplayIndex = column.Ordering.Value;
        }

        ColumnWidthChangedEventHandler listView_ColumnWidthChanged = (s, e) =>
        {
            ColumnHeader header = This.Columns[e.ColumnIndex];
            settings.Columns[header.Name].Width = header.Width;
        };

        ColumnReorderedEventHandler listView_ColumnReordered = (s, e) =>
        {
            ColumnHeader header = e.Header;
            settings.Columns[header.Name].Ordering = e.NewDisplayIndex;
        };

        This.ColumnWidthChanged += listView_ColumnWidthChanged;
        This.ColumnReordered += listView_ColumnReordered;

        return () =>
        {
            This.ColumnWidthChanged -= listView_ColumnWidthChanged;
            This.ColumnReordered -= listView_ColumnReordered;
        };
    }

    public static void SetItems(this ListView This, IEnumerable<ListViewItem> items)
    {
        This.BeginUpdate();
        This.Items.Clear();
        foreach (var item in items)
            This.Items.Add(item);
        This.EndUpdate();
    }
}
