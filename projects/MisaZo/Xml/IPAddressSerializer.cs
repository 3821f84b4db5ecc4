/*
 * Writes an IPAddress as its text form and parses it back with IPAddress.Parse.
 */
using System;
using System.Net;

namespace MisaZo.Xml {
    public class IPAddressSerializer : IXmlSpecialDeserializer, IXmlSpecialSerializer {
        public bool Serialize(XmlSerializer.Context context, object obj) {
            if (obj is IPAddress ipAddress) {
                context.Writer.WriteString(ipAddress.ToString());
                return true;
            }
            return false;
        }

        public bool Deserialize(XmlDeserializer.Context context, Type type, ref object result) {
            if (type == typeof(IPAddress)) {
                // Takes the current node's Value, so the reader must sit on the text node; the
                // following Read advances past it, as ReadContentAsString would.
                result = IPAddress.Parse(context.Reader.Value);
                context.Reader.Read();
                return true;
            }
            return false;
        }
        public virtual void AfterDeserialize(XmlDeserializer.Context context, Type type, object result) { }
    }
}
