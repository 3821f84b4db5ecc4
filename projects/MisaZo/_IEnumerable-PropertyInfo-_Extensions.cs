/*
 * Maps reflected properties to their names: lazily for any sequence, eagerly into an array for
 * arrays, and as a path string built by AccessorManager.GetStringPath from the names in order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MisaZo;
using MisaZo.Helpers;

public static partial class _IEnumerable_PropertyInfo_Extensions
{
    public static IEnumerable<string> ToNames(
                this IEnumerable<PropertyInfo> This)
        => This.Select(p => p.Name);
    public static string[] ToNames(
                this PropertyInfo[] This)
        => This.Select(p => p.Name).ToArray();
    public static string ToStringPath(
            this IEnumerable<PropertyInfo> This)
        => AccessorManager.GetStringPath(This.Select(p => p.Name));
}
