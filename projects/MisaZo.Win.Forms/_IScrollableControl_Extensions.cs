/*
 * Turns scroll-related window messages on a control that implements IScrollableControl into
 * ScrollEventArgs passed to its OnScroll. Scroll bar and mouse wheel messages are all reported as
 * EndScroll, with the position read by GetScrollPos. Handlers therefore learn where the view is,
 * not which scroll action happened. Navigation keys map to specific event types. Other messages
 * are ignored, and the Message is only read, never marked as processed.
 */
using System.Windows.Forms;
using MisaZo.Attributes;
using MisaZo.Win.Forms.Interfaces;
using WinApi;

[LoMI]
public static class _IScrollableControl_Extensions
{
    public static void WndProc<T>(this T This, Message m) where T: Control, IScrollableControl
    {
        ScrollEventArgs args;

        switch (m.Msg)
        {
            case (int)WinApi.Enums.WindowMessages.WM_VSCROLL:
                args = new ScrollEventArgs(ScrollEventType.EndScroll, Fn.GetScrollPos(This.Handle, (int)WinApi.Enums.ScrollbarTypes.SB_VERT));
                This.OnScroll(args);
                break;
            case (int)WinApi.Enums.WindowMessages.WM_HSCROLL:
                args = new ScrollEventArgs(ScrollEventType.EndScroll, Fn.GetScrollPos(This.Handle, (int)WinApi.Enums.ScrollbarTypes.SB_HORZ));
                This.OnScroll(args);
                break;
            // The wheel is reported as vertical scrolling only.
            case (int)WinApi.Enums.WindowMessages.WM_MOUSEWHEEL:
                args = new ScrollEventArgs(ScrollEventType.EndScroll, Fn.GetScrollPos(This.Handle, (int)WinApi.Enums.ScrollbarTypes.SB_VERT));
                This.OnScroll(args);
                break;
            // Only the key code in WParam is examined, so Shift+Down is reported the same as Down.
            case (int)WinApi.Enums.WindowMessages.WM_KEYDOWN:
                switch ((Keys)m.WParam.ToInt32())
                {
                    // Down and PageDown are reported as decrements and Up and PageUp as
                    // increments, all against the vertical position. Home and End give First and
                    // Last.
                    case Keys.Down:
                        This.OnScroll(new ScrollEventArgs(ScrollEventType.SmallDecrement, Fn.GetScrollPos(This.Handle, (int)WinApi.Enums.ScrollbarTypes.SB_VERT)));
                        break;
                    case Keys.Up:
                        This.OnScroll(new ScrollEventArgs(ScrollEventType.SmallIncrement, Fn.GetScrollPos(This.Handle, (int)WinApi.Enums.ScrollbarTypes.SB_VERT)));
                        break;
                    case Keys.PageDown:
                        This.OnScroll(new ScrollEventArgs(ScrollEventType.LargeDecrement, Fn.GetScrollPos(This.Handle, (int)WinApi.Enums.ScrollbarTypes.SB_VERT)));
                        break;
                    case Keys.PageUp:
                        This.OnScroll(new ScrollEventArgs(ScrollEventType.LargeIncrement, Fn.GetScrollPos(This.Handle, (int)WinApi.Enums.ScrollbarTypes.SB_VERT)));
                        break;
                    case Keys.Home:
                        This.OnScroll(new ScrollEventArgs(ScrollEventType.First, Fn.GetScrollPos(This.Handle, (int)WinApi.Enums.ScrollbarTypes.SB_VERT)));
                        break;
                    case Keys.End:
                        This.OnScroll(new ScrollEventArgs(ScrollEventType.Last, Fn.GetScrollPos(This.Handle, (int)WinApi.Enums.ScrollbarTypes.SB_VERT)));
                        break;
                    // Left and Right read the horizontal position and pass HorizontalScroll. The
                    // other keys use the constructor without an orientation, which defaults to
                    // vertical.
                    case Keys.Left:
                        This.OnScroll(new ScrollEventArgs(ScrollEventType.SmallDecrement, Fn.GetScrollPos(This.Handle, (int)WinApi.Enums.ScrollbarTypes.SB_HORZ), ScrollOrientation.HorizontalScroll));
                        break;
                    case Keys.Right:
                        This.OnScroll(new ScrollEventArgs(ScrollEventType.SmallIncrement, Fn.GetScrollPos(This.Handle, (int)WinApi.Enums.ScrollbarTypes.SB_HORZ), ScrollOrientation.HorizontalScroll));
                        break;
                    default:
                        break;
                }
                break;
            default:
                break;
        }
    }
}
