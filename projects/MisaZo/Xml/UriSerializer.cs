/*
 * Writes a Uri as its AbsoluteUri text and reads it back with the Uri constructor.
 */
using System;

namespace MisaZo.Xml {
    public class UriSerializer : IXmlSpecialDeserializer, IXmlSpecialSerializer {
        public bool Serialize(XmlSerializer.Context context, object obj) {
            if (obj is Uri uri) {
                // AbsoluteUri throws InvalidOperationException for a relative Uri, so only
                // absolute ones can be written.
                context.Writer.WriteString(uri.AbsoluteUri);
                return true;
            }
            return false;
        }

        public bool Deserialize(XmlDeserializer.Context context, Type type, ref object result) {
            if (type == typeof(Uri)) {
                // Takes the current text node's Value and then advances with Read.
                result = new Uri(context.Reader.Value);
                context.Reader.Read();
                return true;
            }
            return false;
        }
        public virtual void AfterDeserialize(XmlDeserializer.Context context, Type type, object result) { }
    }
}
