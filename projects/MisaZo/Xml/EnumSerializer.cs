/*
 * Writes any enum value as its ToString text and parses it back with Enum.Parse for the requested
 * enum type.
 */
using System;

namespace MisaZo.Xml {
    public class EnumSerializer : IXmlSpecialDeserializer, IXmlSpecialSerializer {
        public bool Serialize(XmlSerializer.Context context, object obj) {
            if (obj is Enum) {
                context.Writer.WriteString(obj.ToString());
                return true;
            }
            return false;
        }

        public bool Deserialize(XmlDeserializer.Context context, Type type, ref object result) {
            if (type.IsEnum) {
                // Enum.Parse here is case-sensitive and also accepts the numeric text and
                // comma-separated names that ToString produces for undefined or flag values.
                result = Enum.Parse(type, context.Reader.ReadContentAsString());
                return true;
            }
            return false;
        }
        public virtual void AfterDeserialize(XmlDeserializer.Context context, Type type, object result) { }
    }
}
