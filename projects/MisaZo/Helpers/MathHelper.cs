/*
 * Relative comparison: 100 and 101 pass at 0.01, since 1 ≤ 0.01·201/2.
 */
using System;

namespace MisaZo.Helpers
{
  public static class MathHelper
  {
    public static bool EqualsApproximately(double left, double right, double tolerance) => Math.Abs(left - right) <= tolerance * Math.Abs(left + right) / 2;
  }
}
