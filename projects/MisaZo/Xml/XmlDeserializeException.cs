/*
 * Exception type for deserialization errors, with an optional message.
 */
using System;

namespace MisaZo.Xml {
    public class XmlDeserializeException : Exception {
        public XmlDeserializeException() { }
        public XmlDeserializeException(string message) : base(message) { }
    }
}
