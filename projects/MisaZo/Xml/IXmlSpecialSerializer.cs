using System;

namespace MisaZo.Xml {
    /// <summary> Writes the objects it knows; returns false for the others, which the serializer then writes itself. </summary>
    public interface IXmlSpecialSerializer {
        bool Serialize(XmlSerializer.Context context, object obj);
    }

    /// <summary> Reads the types it knows; returns false for the others. AfterDeserialize is called for every object read. </summary>
    public interface IXmlSpecialDeserializer {
        /// <summary>
        /// On entry, result holds the existing value or null. On true it becomes the read object
        /// and is stored under the element's id.
        /// </summary>
        bool Deserialize(XmlDeserializer.Context context, Type type, ref object result);
        void AfterDeserialize(XmlDeserializer.Context context, Type type, object result);
    }
}
