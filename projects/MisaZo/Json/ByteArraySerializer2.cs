/*
 * Handles byte[] values for the IL-generating JSON path. Serialization emits a call to the
 * writer's Value overload, passing a StringStream whose callback base64-encodes the array and a
 * null quote type. Deserialization emits Convert.FromBase64String on the reader's current value
 * cast to string. Both type checks match byte[] exactly.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using MisaZo.Types;

namespace MisaZo.Json
{
    public class ByteArraySerializer2 : IJsonSpecialSerializer2, IJsonSpecialDeserializer2
    {
        public bool IsSerializable(Type type) => type == typeof(byte[]);

        public void Serialize(ILMethodTypedSyncBase<IJsonWriter> ilMethod, HashSet<Type> processedTypes, IILValue value, JsonObjectSerializerFactory.RecursiveDelegate recursive) => ilMethod.CallInstanceVoid(ilMethod.GetArgument0(), _ => _.Value((StringStream) null, (JsonStringQuoteType?) null), ilMethod.CallStaticReturn(ByteArrayToStringStream, value.ToTyped<byte[]>()), ilMethod.PrimitiveNullStruct<JsonStringQuoteType>());

        public bool IsDeserializable(Type type) => type == typeof(byte[]);

        public IILValue Deserialize(ILMethodTypedSyncBase<IJsonReader> ilMethod, Type type, JsonObjectDeserializerFactory.RecursiveDelegate recursive) => ilMethod.CallStaticReturn(Convert.FromBase64String, ilMethod.Cast<string>(ilMethod.GetProperty(ilMethod.GetArgument0(), _ => _.Value))).Typeless;


        private static StringStream ByteArrayToStringStream(byte[] value)
        {
            return new StringStream(textWriter =>
            {
                // The whole array, from offset 0 to its length, goes through a Base64WriteStream
                // over the supplied text writer, which is disposed as soon as the write returns.
                using (var wStream = new Base64WriteStream(textWriter)) { wStream.Write(value, 0, value.Length); }
            });
        }
    }
}
