/*
 * Read helpers that let a set of link rows be queried by referenced entity.
 */
using System.Collections.Generic;
using System.Linq;
using TELLAVEL.Entities.Interfaces;

public static class _IEnumerable_IManyToMany_TReference_Extensions {

    /// <summary>
    /// Requires the exact same runtime type, so an instance of a derived type with the same Id is
    /// not found.
    /// </summary>
    public static bool Contains<TReference>(this IEnumerable<IManyToMany<TReference>> This, TReference value) => This.Any(mtm => mtm.Reference.GetType().Equals(value.GetType()) && mtm.Reference.Equals(value));

    /// <summary>
    /// Projects lazily, yielding each row's reference in collection order.
    /// </summary>
    public static IEnumerable<TReference> Get<TReference>(this IEnumerable<IManyToMany<TReference>> This) => This.Select(x => x.Reference);

}
