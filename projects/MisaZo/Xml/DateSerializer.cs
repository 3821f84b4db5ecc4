/*
 * Writes a Date as yyyy-MM-dd text and reads it back by parsing the text as a DateTime and
 * converting the result with GetDate.
 */
using System;
using MisaZo.Objects;
using MisaZo.Types;

namespace MisaZo.Xml {
    public class DateSerializer : IXmlSpecialDeserializer, IXmlSpecialSerializer {
        public bool Serialize(XmlSerializer.Context context, object obj) {
            if (obj is Date date) {
                context.Writer.WriteString(date.ToString("yyyy-MM-dd"));
                return true;
            }
            return false;
        }

        public bool Deserialize(XmlDeserializer.Context context, Type type, ref object result) {
            if (type == typeof(Date)) {
                string text = context.Reader.ReadContentAsString();
                // DateTime.Parse uses the current culture and throws a FormatException on text it
                // cannot parse.
                result = DateTime.Parse(text).GetDate();
                return true;
            }
            return false;
        }
        public virtual void AfterDeserialize(XmlDeserializer.Context context, Type type, object result) { }
    }
}
