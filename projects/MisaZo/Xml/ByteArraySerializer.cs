/*
 * Writes a byte array as base64 element content and reads it back into a new array; returning
 * false leaves other values to other serializers.
 */
using System;
using System.IO;

namespace MisaZo.Xml {
    public class ByteArraySerializer : IXmlSpecialDeserializer, IXmlSpecialSerializer {
        public bool Serialize(XmlSerializer.Context context, object obj) {
            if (obj is byte[] bytes) {
                context.Writer.WriteBase64(bytes, 0, bytes.Length);
                return true;
            }
            return false;
        }
        public bool Deserialize(XmlDeserializer.Context context, Type type, ref object result) {
            if (type == typeof(byte[])) {
                var ms = new MemoryStream();
                byte[] buffer = new byte[1024];
                int read;
                // Reads in 1024-byte chunks until ReadContentAsBase64 returns 0, so content of any
                // length collects in the MemoryStream.
                while ((read = context.Reader.ReadContentAsBase64(buffer, 0, 1024)) > 0) {
                    ms.Write(buffer, 0, read);
                }
                result = ms.ToArray();
                return true;
            }
            return false;
        }
        public virtual void AfterDeserialize(XmlDeserializer.Context context, Type type, object result) { }
    }
}
