/*
 * Finds the WinForms control that currently has keyboard focus. It calls the native GetFocus and
 * maps the handle with Control.FromHandle, giving null when nothing is focused or the handle
 * belongs to no WinForms control.
 */
using System;
using System.Windows.Forms;
using MisaZo.Win;

namespace MisaZo.Win.Forms.Helpers;
public static class ControlHelper {
  public static Control GetFocusedControl() {
    IntPtr focus = WinApi.Fn.GetFocus();
    if(focus!=IntPtr.Zero) return Control.FromHandle(focus);

    return null;
  }
}
