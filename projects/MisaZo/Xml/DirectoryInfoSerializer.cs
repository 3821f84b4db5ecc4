/*
 * Writes a DirectoryInfo as its full path text and reads the text back into a new DirectoryInfo.
 */
using System;
using System.IO;

namespace MisaZo.Xml {
    public class DirectoryInfoSerializer : IXmlSpecialDeserializer, IXmlSpecialSerializer {
        public bool Serialize(XmlSerializer.Context context, object obj) {
            if (obj is DirectoryInfo directoryInfo) {
                // FullName is absolute, so a relative path is written resolved against the current
                // directory at write time.
                context.Writer.WriteString(directoryInfo.FullName);
                return true;
            }
            return false;
        }

        public bool Deserialize(XmlDeserializer.Context context, Type type, ref object result) {
            if (type == typeof(DirectoryInfo)) {
                result = new DirectoryInfo(context.Reader.ReadContentAsString());
                return true;
            }
            return false;
        }
        public virtual void AfterDeserialize(XmlDeserializer.Context context, Type type, object result) { }
    }
}
