/*
 * Handles primitive types, DateTime and decimal as plain text content, with special forms for bool
 * and char.
 */
using System;

namespace MisaZo.Xml {
    public class PrimitiveSerializer : IXmlSpecialDeserializer, IXmlSpecialSerializer {
        public bool Serialize(XmlSerializer.Context context, object obj) {
            if (obj.GetType().IsPrimitive || obj is DateTime || obj is decimal) {
                if (obj is bool) {
                    // Lowercase true/false is the XML Schema boolean form that ReadContentAs reads
                    // back; bool.ToString would give True/False.
                    context.Writer.WriteString(((bool)obj) ? "true" : "false");
                } else if (obj is char) {
                    // NUL has no XML text form, so it is stored as empty content, which
                    // Deserialize turns back into '\0'.
                    if (object.Equals(obj, '\0')) {
                        context.Writer.WriteString(""); // Obviously, this is not valid XML.
                    } else {
                        context.Writer.WriteString(obj.ToString());
                    }
                } else {
                    context.Writer.WriteValue(obj);
                }
                return true;
            }
            return false;
        }
        public bool Deserialize(XmlDeserializer.Context context, Type type, ref object result) {
            if (type.IsPrimitive || type == typeof(DateTime) || type == typeof(decimal)) {
                if (type == typeof(char)) {
                    var str = context.Reader.ReadContentAsString();
                    if (str.Length == 0) {
                        result = '\0'; // That's C# speak for 'character with code number 0'.
                    } else {
                        // Only the first character of longer text is kept.
                        result = str[0];
                    }
                } else {
                    // Other types go through XmlReader's typed conversion, the reading counterpart
                    // of WriteValue.
                    result = context.Reader.ReadContentAs(type, null);
                }
                return true;
            }
            return false;
        }
        public virtual void AfterDeserialize(XmlDeserializer.Context context, Type type, object result) { }
    }
}
