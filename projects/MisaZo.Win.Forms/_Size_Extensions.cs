/*
 * Scales both dimensions, truncating: (10, 5) times 1.5 gives (15, 7).
 */
using System.Drawing;

public static class _Size_Extensions
{
    public static Size Multiply(this Size This, double ratio)
    {
        return new Size((int)(This.Width * ratio), (int)(This.Height * ratio));
    }
}
