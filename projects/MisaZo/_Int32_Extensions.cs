using System;

public static class _Int32_Extensions
{
    /// <summary> Runs the action as many times as the number says (not at all for zero or less). </summary>
    public static void Repeat(this int count, Action action)
    {
        // The count is a copied value, so the action cannot change how many times it runs.
        for (var i = 0; i < count; i++)
            action();
    }
}
