/*
 * Extension helpers that edit a collection of primitive rows by value, wrapping each value in a
 * new PrimitiveItem.
 */
using System.Collections.Generic;
using TELLAVEL.Entities;
using TELLAVEL.Entities.Interfaces;

public static class _ICollection_PrimitiveCollectionItem_TOwner_TValue_Extensions {

    public static void Add<TOwner, TValue>(this ICollection<PrimitiveItem<TOwner, TValue>> This, TValue value) =>
        This.Add(new PrimitiveItem<TOwner, TValue> { Value = value });

    public static void Ensure<TOwner, TValue>(this ICollection<PrimitiveItem<TOwner, TValue>> This, TValue value) {
        // Adds a row only when no existing row holds an equal value, so calling it twice with 3
        // leaves a single row for 3.
        if (!This.Contains(value)) This.Add(new PrimitiveItem<TOwner, TValue> { Value = value });
    }

    public static void Set<TOwner, TValue>(this ICollection<PrimitiveItem<TOwner, TValue>> This, IEnumerable<TValue> value) {
        // Replaces all rows with one row per value, in sequence order; duplicates in the input
        // become duplicate rows.
        This.Clear();
        foreach (var v in value) This.Add(new PrimitiveItem<TOwner, TValue> { Value = v });
    }

}
