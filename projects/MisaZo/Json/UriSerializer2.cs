/*
 * Builds IL for Uri values instead of converting them at run time. Serialization writes the Uri's
 * AbsoluteUri through the writer in argument 0, and deserialization turns the reader's current
 * value into a Uri.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace MisaZo.Json
{
    /// <summary>
    /// Implementation of IJsonSpecialSerializer for serializing URI Objects
    /// </summary>
    public class UriSerializer2 : IJsonSpecialSerializer2, IJsonSpecialDeserializer2
    {
        public bool IsSerializable(Type type) => type == typeof(Uri);

        public void Serialize(MisaZo.Types.ILMethodTypedSyncBase<IJsonWriter> ilMethod, HashSet<Type> processedTypes, IILValue value, JsonObjectSerializerFactory.RecursiveDelegate recursive)
        {
            // The built call passes false for external and a null quote type, so JsonWriter
            // escapes the string inline with its DefaultQuoteType.
            ilMethod.CallInstanceVoid<IJsonWriter, string, bool, JsonStringQuoteType?>(ilMethod.GetArgument0(), _ => _.Value(default(string), default, default), ilMethod.GetProperty<Uri, string>(value.ToTyped<Uri>(), _ => _.AbsoluteUri), ilMethod.PrimitiveBool(false), ilMethod.PrimitiveNullStruct<JsonStringQuoteType>());
        }

        public bool IsDeserializable(Type type) => type == typeof(Uri);

        public IILValue Deserialize(MisaZo.Types.ILMethodTypedSyncBase<IJsonReader> ilMethod, Type type, JsonObjectDeserializerFactory.RecursiveDelegate recursive)
        {
            // An empty string yields a null Uri. Any other value is cast to string and passed to
            // the Uri constructor.
            return ilMethod.Ternary<Uri>((ilMethod.CallStaticReturn<object, string, bool>(object.Equals, ilMethod.GetProperty<IJsonReader, object>(ilMethod.GetArgument0(), _ => _.Value), ilMethod.PrimitiveString(""))), ilMethod.PrimitiveNull<Uri>(), ilMethod.New<Uri>(() => new Uri(""), ilMethod.Cast<string>(ilMethod.GetProperty<IJsonReader, object>(ilMethod.GetArgument0(), _ => _.Value)).Typeless)).Typeless;
        }
    }
}
