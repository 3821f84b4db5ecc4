/*
 * Combines integers with bitwise OR, so {1, 4} gives 5 and an empty sequence gives 0.
 */
using System.Collections.Generic;
using MisaZo;
using MisaZo.Helpers;
using MisaZo.Types;

public static partial class _IEnumerable_int_Extensions
{

    public static int Or(
        this IEnumerable<int> This)
    {
        var res = 0;
        foreach (var v in This)
        {
            res |= v;
        }
        return res;
    }
}
