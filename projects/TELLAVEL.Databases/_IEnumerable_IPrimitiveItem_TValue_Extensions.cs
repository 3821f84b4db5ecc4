/*
 * Read helpers that let primitive rows be queried by their values.
 */
using System.Collections.Generic;
using System.Linq;
using TELLAVEL.Entities.Interfaces;

public static class _IEnumerable_IPrimitiveItem_TValue_Extensions {

    /// <summary>
    /// object.Equals treats two nulls as equal, so a null value matches a row that holds null.
    /// </summary>
    public static bool Contains<TValue>(this IEnumerable<IPrimitiveItem<TValue>> This, TValue value) => This.Any(pi => object.Equals(pi.Value, value));

    public static IEnumerable<TValue> Get<TValue>(this IEnumerable<IPrimitiveItem<TValue>> This) => This.Select(x => x.Value);

}
