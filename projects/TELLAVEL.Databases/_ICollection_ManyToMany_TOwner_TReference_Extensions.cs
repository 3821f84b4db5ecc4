/*
 * Extension helpers that let a collection of link rows be edited in terms of the referenced
 * entities. Each helper wraps every new value in a fresh ManyToMany row with no Owner or Audit
 * set.
 */
using System.Collections.Generic;
using System.Linq;
using TELLAVEL.Entities;

public static class _ICollection_ManyToMany_TOwner_TReference_Extensions {

    /// <summary>
    /// Always appends, even when the value is already linked.
    /// </summary>
    public static void Add<TOwner, TReference>(this ICollection<ManyToMany<TOwner, TReference>> This, TReference value) where TReference : class =>
        This.Add(new ManyToMany<TOwner, TReference> { Reference = value });

    public static void Ensure<TOwner, TReference>(this ICollection<ManyToMany<TOwner, TReference>> This, TReference value) where TReference : class {
        // Adds a row only when Contains reports the value absent, so repeated calls with one value
        // leave at most one new row.
        if (!This.Contains(value)) This.Add(new ManyToMany<TOwner, TReference> { Reference = value });
    }

    public static void EnsureNone<TOwner, TReference>(this ICollection<ManyToMany<TOwner, TReference>> This, TReference value) where TReference : class {
        var q = This.FirstOrDefault(x => {
            // Matches on exact runtime type plus Equals and removes only the first match, so
            // duplicate rows for the same value remain.
            return x.Reference.GetType().Equals(value.GetType()) && x.Reference.Equals(value);
        });
        if (q != null) This.Remove(q);
    }

    public static void Set<TOwner, TReference>(this ICollection<ManyToMany<TOwner, TReference>> This, IEnumerable<TReference> value) where TReference : class {
        // Clearing first makes the collection mirror the sequence exactly; an empty sequence
        // leaves no rows.
        This.Clear();
        foreach (var v in value) This.Add(new ManyToMany<TOwner, TReference> { Reference = v });
    }

}
