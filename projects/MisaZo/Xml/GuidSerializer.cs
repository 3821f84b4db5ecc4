/*
 * Writes a Guid in its default hyphenated ToString form and reads it back with the Guid string
 * constructor.
 */
using System;

namespace MisaZo.Xml {
    public class GuidSerializer : IXmlSpecialDeserializer, IXmlSpecialSerializer {
        public bool Serialize(XmlSerializer.Context context, object obj) {
            if (obj is Guid guid) {
                context.Writer.WriteString(guid.ToString());
                return true;
            }
            return false;
        }

        public bool Deserialize(XmlDeserializer.Context context, Type type, ref object result) {
            if (type == typeof(Guid)) {
                // The constructor throws a FormatException when the text is not a recognized Guid
                // format.
                result = new Guid(context.Reader.ReadContentAsString());
                return true;
            }
            return false;
        }
        public virtual void AfterDeserialize(XmlDeserializer.Context context, Type type, object result) { }
    }
}
