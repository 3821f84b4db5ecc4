/*
 * Sends a form to the bottom of the Z order through SetWindowPos, keeping its position and size.
 */
using System.Windows.Forms;

public static class _Form_Extensions
{
    public static void SetBottomMost(this Form This)
    {
        WinApi.Fn.SetWindowPos(This.Handle, WinApi.SpecialWindowHandles.BOTTOM, 0, 0, 0, 0, WinApi.Enums.SetWindowPosFlags.SWP_NOMOVE | WinApi.Enums.SetWindowPosFlags.SWP_NOSIZE);
    }
}
