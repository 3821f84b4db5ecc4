/*
 * Lets a ComboBox or ListBox that implements IListControlEx hold arbitrary objects while the
 * control decides their text. Items are stored wrapped in ListItemWrapper, whose ToString asks the
 * control's OnItemTextNeeded handler first, then DisplayMemberEx, then the item itself. Every
 * getter unwraps back to the original object, and values are read through ValueMember as a
 * property path. Selecting by item or value scans the items in order, takes the first match, and
 * sets SelectedIndex to -1 when nothing matches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using MisaZo.Attributes;
using MisaZo.PropertiesAccessors;
using MisaZo.Win.Forms.Events;
using MisaZo.Win.Forms.Interfaces;

#region Extensions

public static class _ListControlEx_Extensions
{
    public static void AddItem<C>(this C This, object item)
        where C : ListControl, IListControlEx
    {
        // Works only for ComboBox and ListBox, because _getItems yields null for other
        // ListControls.
        _getItems(This).Add(new ListItemWrapper(This, item));
    }

    public static void AddItemRange<C>(this C This, IEnumerable collection)
        where C : ListControl, IListControlEx
    {
        var list = _getItems(This);
        foreach (var obj in collection)
            list.Add(new ListItemWrapper(This, obj));
    }

    public static void InsertItem<C>(this C This, int index, object item)
        where C : ListControl, IListControlEx
    {
        _getItems(This).Insert(index, new ListItemWrapper(This, item));
    }

    public static void RemoveItem<C>(this C This, object item)
        where C : ListControl, IListControlEx
    {
        // A new wrapper finds the stored one, because wrappers compare equal by their wrapped
        // item.
        _getItems(This).Remove(new ListItemWrapper(This, item));
    }

    public static void SetItem<C>(this C This, int index, object item)
        where C : ListControl, IListControlEx
    {
        _getItems(This)[index] = new ListItemWrapper(This, item);
    }

    public static void SetDataSource<C>(this C This, object dataSource)
        where C : ListControl, IListControlEx
    {
        // Builds a wrapped snapshot list, so later changes to the source are not reflected. A
        // non-enumerable source throws NotSupportedException.
        if (dataSource is IEnumerable dataSourceAsEnumerable)
            This.DataSource = dataSourceAsEnumerable.Cast<object>().Select(o => new ListItemWrapper(This, o))
                .ToList();
        else
            throw new NotSupportedException();
    }

    public static object GetSelectedItem<C>(this C This)
        where C : ListControl, IListControlEx
    {
        return This.Unwrap(_getSelectedItem(This));
    }

    public static void SetSelectedItem<C>(this C This, object value)
        where C : ListControl, IListControlEx
    {
        var list = _getItems(This);
        for (var i = 0; i < list.Count; i++)
        {
            var opt = This.Unwrap(list[i]);
            // The static Equals handles nulls, so a null value matches a null item.
            if (Equals(opt, value))
            {
                This.SelectedIndex = i;
                return;
            }
        }

        This.SelectedIndex = -1;
    }

    public static IList GetSelectedItems<C>(this C This)
        where C : ListControl, IListControlEx
    {
        // Multi-selection is read from ListBox.SelectedItems; _getSelectedItems is null for a
        // ComboBox.
        return _getSelectedItems(This).Cast<object>().Select(item => This.Unwrap(item)).ToList();
    }

    public static object GetSelectedItem<C>(this C This, int index)
        where C : ListControl, IListControlEx
    {
        return This.Unwrap(_getSelectedItems(This)[index]);
    }

    public static object GetSelectedValue<C>(this C This)
        where C : ListControl, IListControlEx
    {
        return This.GetValue(This.GetSelectedItem());
    }

    public static void SetSelectedValue<C>(this C This, object value)
        where C : ListControl, IListControlEx
    {
        var list = _getItems(This);
        for (var i = 0; i < list.Count; i++)
        {
            var opt = This.Unwrap(list[i]);
            // Null items are skipped, so a null value never matches an item whose value is null.
            if (opt != null && Equals(This.GetValue(opt), value))
            {
                This.SelectedIndex = i;
                return;
            }
        }

        This.SelectedIndex = -1;
    }

    /// <summary>
    /// Items not added through these helpers pass through unchanged.
    /// </summary>
    private static object Unwrap<C>(this C This, object item)
    {
        if (item is ListItemWrapper w)
            return w._item;
        return item;
    }

    /// <summary>
    /// Finds the control's non-public instance OnItemTextNeeded method by reflection, caches it per
    /// runtime type, and invokes it with the event args.
    /// </summary>
    private static void OnItemTextNeeded<C>(this C This, ItemTextEventArgs e)
        where C : IListControlEx
    {
        var type = This.GetType();
        if (!_onItemTextNeededByType.TryGetValue(type, out var mi))
            _onItemTextNeededByType[type] = mi =
                type.GetMethod("OnItemTextNeeded",
                    BindingFlags.NonPublic | BindingFlags.Instance);
        mi.Invoke(This, new object[]
        {
            e
        });
    }

    private static object GetValue<C>(this C This, object item)
        where C : ListControl
    {
        // With no ValueMember, the item itself is its value.
        return !string.IsNullOrEmpty(This.ValueMember)
            ? PropertyPathHelper.GetValue(item, This.ValueMember)
            : item;
    }

    private static readonly Func<ListControl, IList> _getItems = lc =>
        (lc as ComboBox)?.Items as IList ??
        (lc as ListBox)?.Items;

    /// <summary>
    /// Yields the wrapper as stored, so callers must Unwrap it.
    /// </summary>
    private static readonly Func<ListControl, object> _getSelectedItem = lc =>
        (lc as ComboBox)?.SelectedItem ??
        (lc as ListBox)?.SelectedItem;

    private static readonly Func<ListControl, IList> _getSelectedItems = lc =>
        (lc as ListBox)?.SelectedItems;

    private static readonly Dictionary<Type, MethodInfo> _onItemTextNeededByType = new Dictionary<Type, MethodInfo>();

    private class ListItemWrapper
    {
        private readonly IListControlEx _control;
        internal readonly object _item;

        internal ListItemWrapper(IListControlEx control, object item)
        {
            _control = control;
            _item = item;
        }

        public object Item => _item;

        /// <summary>
        /// For example, a handler that sets Handled makes its Text win. Without it, a
        /// DisplayMemberEx template or path is evaluated. Otherwise the item's ToString is used,
        /// with null giving an empty string.
        /// </summary>
        public override string ToString()
        {
            var e = new ItemTextEventArgs(_item);
            _control.OnItemTextNeeded(e);
            if (e.Handled) return e.Text;
            if (!string.IsNullOrEmpty(_control.DisplayMemberEx))
                return TemplateEvaluationHelper.EvaluateTemplateOrPropertyPath(_item, _control.DisplayMemberEx);
            return (_item ?? "").ToString() ?? "";
        }

        public override bool Equals(object obj)
        {
            // Equality and hashing use only the wrapped item, so the same object wrapped for
            // different controls compares equal.
            return obj is ListItemWrapper && Equals(_item, ((ListItemWrapper)obj)._item);
        }

        public override int GetHashCode()
        {
            if (_item == null) return 0;
            return _item.GetHashCode();
        }
    }
}

#endregion
