/*
 * Restores a FormBase's location, size and window state from a WindowSettings object, then keeps
 * that object updated as the window moves, resizes or changes state. Location and size are
 * recorded only while the window is Normal, so maximized or minimized bounds never replace the
 * restorable ones. Calling the returned Action detaches the three handlers and stops the tracking.
 */
using System.Windows.Forms;
using System;
using MisaZo.Win.Forms.Forms;
using MisaZo.Events;
using MisaZo.Win.Settings;

public static class _FormBase_Extensions
{
    public static Action LoadSettings(this FormBase This, WindowSettings windowSettings)
    {
        if (windowSettings.Location != null)
        {
            This.Location = windowSettings.Location.Value;
        }

        if (windowSettings.Size != null)
        {
            This.Size = windowSettings.Size.Value;
        }

        if (windowSettings.State != null)
        {
            This.WindowState = windowSettings.State.Value;
        }

        // Writing the current values back right after restoring fills in whatever was stored as
        // null, such as on a first run.
        windowSettings.State = This.WindowState;
        if (windowSettings.State == FormWindowState.Normal)
        {
            windowSettings.Location = This.Location;
            windowSettings.Size = This.Size;
        }

        var form_Move = new EventHandler((s, e) =>
        {
            if (This.WindowState == FormWindowState.Normal)
                windowSettings.Location = This.Location;
        });

        var form_SizeChanged = new EventHandler((s, e) =>
        {
            if (This.WindowState == FormWindowState.Normal)
                windowSettings.Size = This.Size;
        });

        var form_WindowStateChanging = new EventHandler<ParameterEventArgs<FormWindowState>>((s, e) =>
        {
            windowSettings.State = e.Parameter;
        });

        This.Move += form_Move;
        This.SizeChanged += form_SizeChanged;
        This.WindowStateChanging += form_WindowStateChanging;

        return () =>
        {
            This.Move -= form_Move;
            This.SizeChanged -= form_SizeChanged;
            This.WindowStateChanging -= form_WindowStateChanging;
        };
    }
}
