using System;

namespace MisaZo.Json
{
    /// <summary>
    /// Object for serializing definitive type information.
    /// </summary>
    public class TypeSerializer : IJsonSpecialSerializer
    {
        /// <summary>
        /// Check if the given object is serializable by this object
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool IsSerializable(object value)
        {
            return value is Type;
        }

        /// <summary>
        /// Serialize the given object
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="jsonSerializer"></param>
        /// <param name="value"></param>
        public void Serialize(IJsonWriter writer, IJsonSerializer jsonSerializer, object value)
        {
            // IsSerializable is false for null, so this null branch is reached only when Serialize
            // is called directly. It writes JSON null instead of failing on the cast.
            if (value != null)
                writer.Value(((Type)value).GetNameWithGenerics(null, "+", "<", ",", ">"));
            else writer.Null();
        }

    }
}
