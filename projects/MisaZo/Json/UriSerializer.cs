using System;

namespace MisaZo.Json
{
    /// <summary>
    /// Implementation of IJsonSpecialSerializer for serializing URI Objects
    /// </summary>
    public class UriSerializer : IJsonSpecialSerializer, IJsonSpecialDeserializer
    {
        #region IJsonSpecialSerializer implementation
        /// <summary>
        /// Implementation of IJsonSpecialSerializer.IsSerializable
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool IsSerializable(object value)
        {
            return value is Uri;
        }

        /// <summary>
        /// Implementation of IJsonSpecialSerializer.Serialize
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="jsonSerializer"></param>
        /// <param name="value"></param>
        public void Serialize(IJsonWriter writer, IJsonSerializer jsonSerializer, object value)
        {
            // AbsoluteUri throws InvalidOperationException for a relative Uri. Only absolute URIs
            // serialize.
            if (value != null)
                writer.Value(((Uri)value).AbsoluteUri);
            else writer.Null();
        }
        #endregion

        #region IJsonSpecialDeserializer Implementation
        /// <summary>
        /// Implementation of IJsonSpecialDeserializer.IsDeserializable
        /// </summary>
        /// <param name="jsonReader"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public bool IsDeserializable(IJsonReader jsonReader, Type type)
        {
            return type == typeof(Uri);
        }

        /// <summary>
        /// Implementation of IJsonSpecialDeserializer.Deserialize
        /// </summary>
        /// <param name="jsonDeserializer"></param>
        /// <param name="reader"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public object Deserialize(IJsonDeserializer jsonDeserializer, IJsonReader reader, Type type)
        {
            // A JSON null or an empty string both deserialize to a null Uri.
            if (reader.TokenType == JsonToken.Null || Equals(reader.Value, ""))
                return null;
            // Any other token must carry a string value. A number or boolean fails this cast.
            string s = (string)reader.Value;
            // The absolute form is tried first, so a value that already has a scheme is kept
            // unchanged.
            if (Uri.IsWellFormedUriString(s, UriKind.Absolute))
                return new Uri(s);
            else
            {
                // Try with http://
                string testUri = "http://" + s;
                if (Uri.IsWellFormedUriString(testUri, UriKind.Absolute))
                    return new Uri(testUri);
            }

            // Reached when neither form is well formed, so invalid text is reported rather than
            // returned as null.
            throw new ArgumentException("Invalid URI: " + s);
        }
        #endregion
    }
}
