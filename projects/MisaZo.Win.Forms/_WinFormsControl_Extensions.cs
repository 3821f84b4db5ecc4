/*
 * Control helpers that detect removal from the parent, run handlers on the UI thread, walk the
 * parent chain, and read or set scroll state through Win32 messages. Others enumerate descendants.
 * Walks go up through Parent or down through Controls, and the obsolete finders all wrap
 * SelectRecursive.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using MisaZo.Helpers;
using MisaZo.Types;

public static class _WinFormsControl_Extensions
{
    public static void AttachRemoveHandler(this Control This, Action onRemove)
    {
        // The handler is declared before it is assigned so the lambda can unsubscribe itself. The
        // parent is captured now, so the control must already have one, and later reparenting goes
        // unnoticed. onRemove runs once, on the first removal.
        ControlEventHandler This_Parent_ControlRemoved = null;
        Control parent = This.Parent;
        This_Parent_ControlRemoved = (s, e) =>
        {
            if (e.Control == This)
            {
                parent.ControlRemoved -= This_Parent_ControlRemoved;
                onRemove();
            }
        };
        parent.ControlRemoved += This_Parent_ControlRemoved;
    }

    public static EventHandler CreateUIThreadDelegate(this Control This, EventHandler handler, bool beginOnly)
    {
        // BeginInvoke queues the handler and returns at once. Invoke blocks the raising thread
        // until the handler has run on the control's thread.
        if (beginOnly)
            return (sender, e) => This.BeginInvoke(handler, sender, e);
        else
            return (sender, e) => This.Invoke(handler, sender, e);
    }

    public static EventHandler<TEventArgs> CreateUIThreadDelegate<TEventArgs>(this Control This, EventHandler<TEventArgs> handler, bool beginOnly)
        where TEventArgs : EventArgs
    {
        if (beginOnly)
            return (sender, e) => This.BeginInvoke(handler, sender, e);
        else
            return (sender, e) => This.Invoke(handler, sender, e);
    }

    public static T GetAscendant<T>(this Control This)
        where T : class
    {
        return FlowHelper.GetAscendant<Control, T>(
            This,
            n => n.Parent);
    }

    public static Point GetLocationRelativeTo(this Control This, Control startingPoint)
    {
        var point = This;
        int x = 0;
        int y = 0;

        // Adds each control's Location while climbing, stopping at startingPoint or one of its
        // ancestors. A Form adds its client origin in screen coordinates. For example, a button at
        // (10, 5) in a panel at (20, 30) placed on startingPoint gives (30, 35).
        while (point != null && !point.IsAscendantOf(startingPoint))
        {
            if (point is Form)
            {
                var p = point.PointToScreen(Point.Empty);
                x += p.X;
                y += p.Y;
            }
            else
            {
                x += point.Location.X;
                y += point.Location.Y;
            }
            point = point.Parent;
        }

        return new Point(x, y);
    }

    public static Point GetScrollPosition(this Control This)
    {
        Point retVal = Point.Empty;

        // EM_GETSCROLLPOS is a rich edit message that writes the scroll offset into the Point.
        WinApi.Fn.SendMessage(This.Handle, 0x04DD /*EM_GETSCROLLPOS*/, 0, ref retVal);

        return retVal;
    }

    public static Range<int> GetScrollRange(this Control This, Orientation orientation)
    {
        WinApi.Fn.GetScrollRange(This.Handle, (orientation == Orientation.Vertical ? (int)WinApi.Enums.ScrollbarTypes.SB_VERT : (int)WinApi.Enums.ScrollbarTypes.SB_HORZ), out var minPos, out var maxPos);
        
        return new Range<int>(minPos, maxPos);
    }

    public static bool IsAscendantOf(this Control This, Control control)
    {
        // The check includes control itself, so a control counts as its own ascendant.
        while (control != null)
        {
            if (control == This)
                return true;
            control = control.Parent;
        }
        return false;
    }

    [Obsolete("Use Control.SelectRecursive instead.")]
    public static T FindControl<T>(this Control This)
        where T : Control
    {
        return This.SelectRecursive().OfType<T>().FirstOrDefault();
    }

    [Obsolete("Use Control.SelectRecursive instead.")]
    public static IEnumerable<T> FindControlsRecursive<T>(this Control This, string name = null)
        where T : Control
    {
        // A null name matches every control; otherwise names must match exactly.
        var controls = This.SelectRecursive();

        if (name != null)
            controls = controls.Where(c => c.Name == name);

        return controls.OfType<T>();
    }

    [Obsolete("Use Control.SelectRecursive instead.")]
    public static T FindControlRecursive<T>(this Control This, string name = null)
        where T : Control
    {
        return This.FindControlsRecursive<T>(name).FirstOrDefault();
    }

    [Obsolete("Use Control.SelectRecursive instead.")]
    public static void ForEachRecursive<T>(this Control This, Action<T> action)
    {
        var controls = This.SelectRecursive();

        foreach (var item in controls.OfType<T>())
        {
            action(item);
        }
    }

    /// <summary>
    /// Throws if the control has no parent.
    /// </summary>
    public static void RemoveFromParent(this Control This) => This.Parent.Controls.Remove(This);

    public static void Scroll(this Control This, ScrollOrientation orientation, ScrollEventType type)
    {
        IntPtr wp;
        // Only line moves and the first and last positions are supported; page scrolls and other
        // types throw. The command goes as the WParam of WM_VSCROLL or WM_HSCROLL, sent to the
        // control itself.
        switch (type)
        {
            case ScrollEventType.SmallDecrement:
                wp = new IntPtr((orientation == ScrollOrientation.VerticalScroll ? (int)WinApi.Enums.ScrollbarCommands.SB_LINEUP : (int)WinApi.Enums.ScrollbarCommands.SB_LINELEFT));
                break;
            case ScrollEventType.SmallIncrement:
                wp = new IntPtr((orientation == ScrollOrientation.VerticalScroll ? (int)WinApi.Enums.ScrollbarCommands.SB_LINEDOWN : (int)WinApi.Enums.ScrollbarCommands.SB_LINERIGHT));
                break;
            case ScrollEventType.First:
                wp = new IntPtr((orientation == ScrollOrientation.VerticalScroll ? (int)WinApi.Enums.ScrollbarCommands.SB_TOP : (int)WinApi.Enums.ScrollbarCommands.SB_LEFT));
                break;
            case ScrollEventType.Last:
                wp = new IntPtr((orientation == ScrollOrientation.VerticalScroll ? (int)WinApi.Enums.ScrollbarCommands.SB_BOTTOM : (int)WinApi.Enums.ScrollbarCommands.SB_RIGHT));
                break;
            default:
                throw new NotSupportedException();
        }
        WinApi.Fn.SendMessage(This.Handle, (orientation == ScrollOrientation.VerticalScroll ? (int)WinApi.Enums.WindowMessages.WM_VSCROLL : (int)WinApi.Enums.WindowMessages.WM_HSCROLL), wp, IntPtr.Zero);
    }

    public static IEnumerable<Control> SelectRecursive(this Control This)
    {
        // Yields descendants at every depth but not the control itself.
        return This.Controls.Cast<Control>().SelectRecursive(c => c.Controls.Cast<Control>());
    }

    public static IEnumerable<Control> SelectUpTree(this Control This)
    {
        // Skip(1) leaves out the starting control, so only its ancestors are returned.
        return This.SelectUpTree(c => c.Parent).Skip(1);
    }

    public static void SetScrollPosition(this Control This, Point point)
    {
        // EM_SETSCROLLPOS takes the point by reference and is the counterpart of
        // GetScrollPosition.
        WinApi.Fn.SendMessage(This.Handle, 0x04DE /*EM_SETSCROLLPOS*/, 0, ref point);
    }
}
