/*
 * Writes strings as text and reads either form back. The empty string has no text, so it is marked
 * with an EmptyString element instead.
 */
using System;
using System.Xml;

namespace MisaZo.Xml {
    public class StringSerializer : IXmlSpecialDeserializer, IXmlSpecialSerializer {
        public bool Serialize(XmlSerializer.Context context, object obj) {
            if (obj is string) {
                if (object.Equals(obj, "")) {
                    context.Writer.WriteStartElement("EmptyString");
                    context.Writer.WriteEndElement();
                } else {
                    context.Writer.WriteString(obj.ToString());
                }
                return true;
            }
            return false;
        }

        public bool Deserialize(XmlDeserializer.Context context, Type type, ref object result) {
            if (type == typeof(string)) {
                if (context.Reader.Name != "EmptyString") {
                    result = context.Reader.ReadContentAsString();
                }
                // Checked after reading as well, not as an else: ReadContentAsString stops at an
                // element. So text such as whitespace before the marker is read first and then
                // replaced by the empty string.
                if (context.Reader.Name == "EmptyString") {
                    result = "";
                    context.Reader.ReadStartElement();
                    // Any text after the marker is read and discarded.
                    if (context.Reader.NodeType != XmlNodeType.EndElement) {
                        context.Reader.ReadContentAsString();
                    }
                }
                return true;
            }
            return false;
        }
        public virtual void AfterDeserialize(XmlDeserializer.Context context, Type type, object result) { }
    }
}
