/*
 * Reading helpers over IJsonReader that walk objects and arrays with callbacks. Read(token) checks
 * the current token through Expect and then advances. Each callback starts on the first token of
 * its value and must leave the reader on that value's last token, so that the loop's own Read
 * moves to the next property, item or closing token.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MisaZo.Json;

public static class _IJsonReader_Extensions
{
    public static void Expect(this IJsonReader This, JsonToken token)
    {
        if (This.TokenType != token)
            throw new JsonException("Expected " + token.ToString() + " but found " + This.TokenType.ToString());
    }

    public static void Object(this IJsonReader This, Action<string> oneProperty)
    {
        This.Read(JsonToken.StartObject);

        while (This.TokenType == JsonToken.PropertyName)
        {
            // The name is taken before advancing, because the next Read replaces Value with the
            // property's value.
            var propertyName = (string)This.Value;
            This.Read(); 
            oneProperty(propertyName);
            This.Read();
        }

        This.Expect(JsonToken.EndObject);
    }

    public static void Array(this IJsonReader This, Action<int> oneItem)
    { 
        This.Read(JsonToken.StartArray);
        var i = 0;

        while (This.TokenType != JsonToken.EndArray)
        {
            oneItem(i);
            This.Read();
            i++;
        }

        This.Expect(JsonToken.EndArray);
    }

    public static void Array<T>(this IJsonReader This, ICollection<T> collection, Func<T> createItem = null) where T : IJsonDeserializable, new()
    {
        createItem = createItem ?? (() => new T());

        This.Array(i =>
        {
            var obj = createItem();
            obj.Deserialize(This);
            collection.Add(obj);
        });
    }

    public static void ArrayPrimitive<T>(this IJsonReader This, ICollection<T> collection)
    {
        This.Array(i =>
        {
            // This is a plain cast from object, so a boxed value of another type, such as a long
            // for an int T, throws InvalidCastException.
            collection.Add((T)This.Value);
        });
    }

    public static void Read(this IJsonReader This, JsonToken token)
    {
        This.Expect(token);
        This.Read();
    }

    public static void SkipSubTree(this IJsonReader This)
    {
        if (!new[] { JsonToken.StartObject, JsonToken.StartArray }.Contains(This.TokenType))
            return;

        // Reading continues until Depth falls back to this recorded level or below, or until an
        // end token appears exactly one level deeper, and the reader stays on that token.
        var depth = This.Depth; 

        do
        {
            This.Read();
        } 
        while (This.Depth > depth + 1 || (This.Depth == depth + 1 && !new[] { JsonToken.EndObject, JsonToken.EndArray }.Contains(This.TokenType)));
    }
}
