/*
 * Writes a stream's remaining bytes as base64 content and reads base64 content back into a
 * MemoryStream.
 */
using System;
using System.IO;

namespace MisaZo.Xml {
    public class StreamSerializer : IXmlSpecialDeserializer, IXmlSpecialSerializer {
        public bool Serialize(XmlSerializer.Context context, object obj) {
            if (obj is Stream stream) {
                byte[] buffer = new byte[1024];
                int read;
                // Copies from the stream's current position to its end in 1024-byte chunks; the
                // stream is neither rewound nor closed.
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0) {
                    context.Writer.WriteBase64(buffer, 0, read);
                }
                return true;
            }
            return false;
        }
        public bool Deserialize(XmlDeserializer.Context context, Type type, ref object result) {
            // Handles only a requested type of exactly Stream, not its subclasses.
            if (type == typeof(Stream)) {
                var ms = new MemoryStream();
                byte[] buffer = new byte[1024];
                int read;
                while ((read = context.Reader.ReadContentAsBase64(buffer, 0, 1024)) > 0) {
                    ms.Write(buffer, 0, read);
                }
                // Rewinds so that the caller reads the data from the start.
                ms.Seek(0, SeekOrigin.Begin);
                result = ms;
                return true;
            }
            return false;
        }
        public virtual void AfterDeserialize(XmlDeserializer.Context context, Type type, object result) { }
    }
}
