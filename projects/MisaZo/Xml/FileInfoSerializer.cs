/*
 * Writes a FileInfo as its full path text and reads the text back into a new FileInfo.
 */
using System;
using System.IO;

namespace MisaZo.Xml {
    public class FileInfoSerializer : IXmlSpecialDeserializer, IXmlSpecialSerializer {
        public bool Serialize(XmlSerializer.Context context, object obj) {
            if (obj is FileInfo fileInfo) {
                // FullName is absolute, so a relative path is written resolved against the current
                // directory.
                context.Writer.WriteString(fileInfo.FullName);
                return true;
            }
            return false;
        }

        public bool Deserialize(XmlDeserializer.Context context, Type type, ref object result) {
            if (type == typeof(FileInfo)) {
                result = new FileInfo(context.Reader.ReadContentAsString());
                return true;
            }
            return false;
        }
        public virtual void AfterDeserialize(XmlDeserializer.Context context, Type type, object result) { }
    }
}
