/*
 * Provides shared logic for controls that add a height-only auto-size mode (AutoSizeY) next to the
 * standard AutoSize. The two settings are mutually exclusive. After the base layout runs, the
 * height is adjusted to the preferred height.
 */
using System;
using System.Windows.Forms;
using MisaZo.Win.Forms.Interfaces;

namespace MisaZo.Win.Forms.Types
{
  public static class AutoSizingControlCommon
  {
    /// <summary>
    /// callBase is the control's base AutoSize setter. It runs only after the exclusivity check
    /// passes.
    /// </summary>
    public static void SetAutoSize<T>(this T control, Action callBase, Boolean value)
       where T : Control, IAutoSizingControl
    {
      if (value && control.AutoSizeY != null)
        throw new InvalidOperationException("AutoSize not supported when AutoSizeY is not null.");
      callBase();
    }

    public static void SetAutoSizeY<T>(this T control, ref AutoSizeMode? field, AutoSizeMode? value)
      where T : Control, IAutoSizingControl
    {
      if (value != null && control.AutoSize)
        throw new InvalidOperationException("AutoSizeY not supported when AutoSize is true.");
      field = value;
      control.PerformLayout(); // force recalculation of size and height
    }

    public static void OnLayout<T>(this T control, Action callBase)
      where T : Control, IAutoSizingControl
    {
      callBase();
      // With Height 50 and preferred height 30, GrowAndShrink sets 30 while GrowOnly keeps 50. A
      // null mode leaves the height alone.
      switch (control.AutoSizeY)
      {
        case AutoSizeMode.GrowAndShrink:
          control.Height = control.PreferredSize.Height;
          break;
        case AutoSizeMode.GrowOnly:
          control.Height = Math.Max(control.Height, control.PreferredSize.Height);
          break;
      }

    }
  }
}
