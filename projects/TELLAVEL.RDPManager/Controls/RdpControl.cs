/*
 * Hosts a remote desktop session inside a WinForms control and sends keystrokes to it as
 * press/release pairs. Characters and virtual keys are expanded into those pairs, converted to
 * scan codes and passed to the client in one call. A flag, cleared when the control loses focus,
 * makes the first mouse activation afterwards take keyboard focus.
 */
using System;
using System.Windows.Forms;

using MisaZo.Win.Helpers;

namespace TELLAVEL.RDPManager.Controls;

public class RdpControl : AxMSTSCLib.AxMsRdpClient9NotSafeForScripting
{
    /// <summary>
    /// Prevents calling Focus on every mouse activation; OnLeave resets it so the next click
    /// focuses again.
    /// </summary>
    private bool _focused = false;

    public void SendChars(params char[] chars)
    {
        foreach (var c in chars)
        {
            var key = KeyboardHelper.ConvertCharToVirtualKey(c);
            // Shifted characters become Shift press, key press, key release, Shift release, e.g.
            // an uppercase letter held with Shift.
            if (key.HasFlag(Keys.Shift))
            {
                var key2 = key & ~Keys.Shift;
                SendKeys(new Tuple<Keys, bool>(Keys.ShiftKey, false), new Tuple<Keys, bool>(key2, false), new Tuple<Keys, bool>(key2, true), new Tuple<Keys, bool>(Keys.ShiftKey, true));
            }
            else
            {
                SendKey(key);
            }
        }
    }

    public void SendKeys(params Keys[] keys)
    {
        foreach (var key in keys)
        {
            SendKey(key);
        }
    }

    /// <summary>
    /// Each pair marks false as press and true as release, so a single key is sent down then up.
    /// </summary>
    public void SendKey(Keys key)
    {
        SendKeys
        (
            new Tuple<Keys, bool>(key, false),
            new Tuple<Keys, bool>(key, true)
        );
    }

    public void SendKeys(params Tuple<Keys, bool>[] keys)
    {
        // The client takes parallel arrays of scan codes and up/down flags, passed by reference to
        // their first elements.
        var scans = new int[keys.Length];
        var strokes = new bool[keys.Length];
        for (var x = 0; x < keys.Length; x++)
        {
            scans[x] = (int)WinApi.Fn.MapVirtualKey((uint)keys[x].Item1, WinApi.Enums.MapVK.VIRTUAL_KEY_TO_VSC);
            strokes[x] = keys[x].Item2;
        }

        // Any exception from the client, including one raised for an empty key list, is swallowed.
        try
        {
            ((MSTSCLib.IMsRdpClientNonScriptable)GetOcx()).SendKeys(keys.Length, ref strokes[0], ref scans[0]);
        }
        catch
        {
        }
    }

    protected override void OnLeave(EventArgs e)
    {
        base.OnLeave(e);
        _focused = false;
    }

    protected override void WndProc(ref System.Windows.Forms.Message m)
    {
        if (m.Msg == 0x21)
        {
            // MOUSEACTIVATE
            if (!_focused)
            {
                Focus();
                _focused = true;
            }
        }

        base.WndProc(ref m);
    }
}
