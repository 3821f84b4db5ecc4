/*
 * Flips a sort Direction and applies it to comparisons by multiplying CompareTo results by the
 * enum's integer value.
 */
using System;
using MisaZo.Enums;

public static class _Direction_Extensions
{
    public static Direction Reverse(this Direction This)
    {
        // Any value other than Ascending maps to Ascending.
        return This == Direction.Ascending ? Direction.Descending : Direction.Ascending;
    }

    public static int GetCoefficient(this Direction This)
    {
        return (int)This;
    }

    public static int Compare(this Direction This, IComparable c1, IComparable c2)
    {
        // The sign of the comparison flips when the direction's underlying value is negative.
        return c1.CompareTo(c2) * This.GetCoefficient();
    }
}
