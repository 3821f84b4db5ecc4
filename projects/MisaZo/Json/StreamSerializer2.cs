using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using MisaZo.Json;
using MisaZo.Types;

namespace MisaZo.Json
{
    /// <summary>
    /// Class that serializes streams
    /// </summary>
    public class StreamSerializer2 : IJsonSpecialSerializer2, IJsonSpecialDeserializer2
    {
        #region Serializer
        /// <summary>
        /// Check if the given type is serializable
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public bool IsSerializable(Type type) => type == typeof(Stream);

        /// <summary>
        /// Serialize a stream
        /// </summary>
        /// <param name="ilMethod"></param>
        /// <param name="processedTypes"></param>
        /// <param name="value"></param>
        /// <param name="recursive"></param>
        public void Serialize(ILMethodTypedSyncBase<IJsonWriter> ilMethod, HashSet<Type> processedTypes, IILValue value, JsonObjectSerializerFactory.RecursiveDelegate recursive)
        {
            // Emits a call to writer.Value with the stream wrapped by StreamToStringStream and a
            // null quote type. The lambda only selects which Value overload to call.
            ilMethod.CallInstanceVoid<IJsonWriter, StringStream, JsonStringQuoteType?>(ilMethod.GetArgument0(), _ => _.Value(default(StringStream), default), ilMethod.CallStaticReturn<Stream, StringStream>(StreamToStringStream, value.ToTyped<Stream>()), ilMethod.PrimitiveNullStruct<JsonStringQuoteType>());
        }
        #endregion

        #region Deserializer
        /// <summary>
        /// Check if the given type is deserializable
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public bool IsDeserializable(Type type) => type == typeof(Stream);

        /// <summary>
        /// Deserialize a Stream
        /// </summary>
        /// <param name="ilMethod"></param>
        /// <param name="type"></param>
        /// <param name="recursive"></param>
        /// <returns></returns>
        public IILValue Deserialize(ILMethodTypedSyncBase<IJsonReader> ilMethod, Type type, JsonObjectDeserializerFactory.RecursiveDelegate recursive)
        {
            // Emits new Base64ReadStream(new StringReader((string)reader.Value)). The current
            // token must therefore be a string holding Base64 text. The returned Stream reads from
            // that text.
            return ilMethod.New<Base64ReadStream>(() => new Base64ReadStream(null), ilMethod.New<StringReader>(() => new StringReader(null), ilMethod.Cast<string>(ilMethod.GetProperty<IJsonReader, object>(ilMethod.GetArgument0(), _ => _.Value)).Typeless).Typeless).Typeless;
        }
        #endregion

        /// <summary>
        /// The copy runs only when the StringStream calls this callback with a TextWriter, not when
        /// the wrapper is built. The stream is read from its current position and is not disposed
        /// here.
        /// </summary>
        private static StringStream StreamToStringStream(Stream value)
        {
            return new StringStream(textWriter =>
            {
                // The Base64 stream is disposed before the callback returns.
                using (var bwStream = new Base64WriteStream(textWriter))
                {
                    value.CopyTo(bwStream);
                }
            });
        }
    }
}
