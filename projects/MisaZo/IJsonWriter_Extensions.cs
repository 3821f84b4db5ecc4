/*
 * JSON writing helpers that wrap a callback between IJsonWriter's matching start and end calls,
 * plus shortcuts for sequences and non-generic dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MisaZo.Json;

public static class _IJsonWriter_Extensions
{
    public static void Array(this IJsonWriter This, Action outputItems)
    {
        This.StartArray();
        outputItems();
        This.EndArray();
    }

    public static void Array<T>(this IJsonWriter This, IEnumerable<T> list)
    {
        // The branch depends on the static T, so a List<object> holding IJsonSerializable items
        // goes through Value rather than Serialize.
        if (typeof(IJsonSerializable).IsAssignableFrom(typeof(T)))
            This.Array(() =>
            {
                foreach (IJsonSerializable item in list)
                    item.Serialize(This);
            });
        else
            This.Array(() =>
            {
                foreach (var item in list)
                    This.Value((object)item);
            });
    }

    public static void Dictionary(this IJsonWriter This, IDictionary dictionary)
    {
        This.Object(() =>
        {
            foreach (DictionaryEntry kvp in dictionary)
            {
                // Enum keys are written as their underlying number, e.g. DayOfWeek.Monday becomes
                // "1", while other keys use ToString.
                This.PropertyName(kvp.Key is Enum ? Convert.ChangeType(kvp.Key, kvp.Key.GetType().GetEnumUnderlyingType()).ToString() : kvp.Key.ToString());
                This.Value(kvp.Value);
            }
        });
    }

    public static void Object(this IJsonWriter This, Action outputProperties)
    {
        This.StartObject();
        outputProperties();
        This.EndObject();
    }
}
