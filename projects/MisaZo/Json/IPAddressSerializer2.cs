/*
 * IPAddress support for the IL-generating path. Serialization emits a call to the writer's string
 * Value overload with the address's ToString text, false and a null quote type. Deserialization
 * emits a conditional that yields null for an empty string and otherwise parses the reader's value
 * cast to string.
 */
using System;
using System.Collections.Generic;
using System.Net;
using MisaZo.Types;

namespace MisaZo.Json
{
    public class IPAddressSerializer2 : IJsonSpecialSerializer2, IJsonSpecialDeserializer2
    {
        public bool IsSerializable(Type type) => type == typeof(IPAddress);

        public void Serialize(ILMethodTypedSyncBase<IJsonWriter> ilMethod, HashSet<Type> processedTypes, IILValue value, JsonObjectSerializerFactory.RecursiveDelegate recursive) => ilMethod.CallInstanceVoid(ilMethod.GetArgument0(), _ => _.Value("", false, (JsonStringQuoteType?)null), ilMethod.CallInstanceReturn(value.ToTyped<IPAddress>(), _ => _.ToString()), ilMethod.PrimitiveBool(false), ilMethod.PrimitiveNullStruct<JsonStringQuoteType>());

        public bool IsDeserializable(Type type) => type == typeof(IPAddress);

        public IILValue Deserialize(ILMethodTypedSyncBase<IJsonReader> ilMethod, Type type, JsonObjectDeserializerFactory.RecursiveDelegate recursive)
        {
            // Static object.Equals compares the boxed reader value with "" by string equality, so
            // only an empty string takes the null branch.
            var cond = ilMethod.CallStaticReturn(object.Equals, ilMethod.GetProperty(ilMethod.GetArgument0(), _ => _.Value), ilMethod.PrimitiveString(""));
            return ilMethod.Ternary(cond, ilMethod.PrimitiveNull<IPAddress>(), ilMethod.CallStaticReturn(IPAddress.Parse, ilMethod.Cast<string>(ilMethod.GetProperty(ilMethod.GetArgument0(), _ => _.Value)))).Typeless;
        }
    }
}
