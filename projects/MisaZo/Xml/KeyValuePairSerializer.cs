/*
 * Writes a KeyValuePair as a Key element followed by a Value element, each written through the
 * context with its generic argument type. Reading takes the two back in that same order and then
 * builds the pair.
 */
using System;
using System.Collections.Generic;

namespace MisaZo.Xml {
    public class KeyValuePairSerializer : IXmlSpecialDeserializer, IXmlSpecialSerializer {
        public bool Serialize(XmlSerializer.Context context, object obj) {
            Type type = obj.GetType();
            if (typeof(KeyValuePair<,>).IsGenericDefinitionOf(type)) {
                Type[] genericArguments = type.GetGenericArguments();
                // Key and Value are read by reflection because the pair's generic arguments are
                // only known at run time.
                context.WriteStartElement("Key", genericArguments[0], type.GetProperty("Key").GetValue(obj, null));
                context.WriteStartElement("Value", genericArguments[1], type.GetProperty("Value").GetValue(obj, null));
                return true;
            }
            return false;
        }

        public bool Deserialize(XmlDeserializer.Context context, Type type, ref object result) {
            if (typeof(KeyValuePair<,>).IsGenericDefinitionOf(type)) {
                Type[] genericArguments = type.GetGenericArguments();
                object key = context.ReadStartElement(genericArguments[0], null);
                object value = context.ReadStartElement(genericArguments[1], null);
                var constructors = type.GetConstructors();
                // KeyValuePair<TKey, TValue> has a single public constructor, which takes the key
                // and then the value.
                var constructor = constructors[0];
                result = constructor.Invoke(new object[] { key, value });
                return true;
            }
            return false;
        }
        public virtual void AfterDeserialize(XmlDeserializer.Context context, Type type, object result) { }
    }
}
