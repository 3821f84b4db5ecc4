/*
 * Runtime special (de)serializer for IPAddress, registered by JsonDeserializer's static
 * constructor. Values are written as their ToString text and read back with IPAddress.Parse.
 */
using System;
using System.Net;

namespace MisaZo.Json
{
    public class IPAddressSerializer : IJsonSpecialSerializer, IJsonSpecialDeserializer
    {
        public bool IsSerializable(object value)
        {
            // Tests the value's runtime type, so subclasses of IPAddress match too.
            return value is IPAddress;
        }

        public void Serialize(IJsonWriter writer, IJsonSerializer jsonSerializer, object value)
        {
            if (value != null) writer.Value(value.ToString(), false, (JsonStringQuoteType?) null); else writer.Null();
        }

        public bool IsDeserializable(IJsonReader jsonReader, Type type)
        {
            return type == typeof(IPAddress);
        }

        public object Deserialize(IJsonDeserializer jsonDeserializer, IJsonReader reader, Type type)
        {
            // A JSON null and an empty string both yield null; any other text goes to
            // IPAddress.Parse, which throws FormatException for text that is not an address.
            if (reader.TokenType == JsonToken.Null) return null;
            string strIpAddress = (string) reader.Value;
            if (strIpAddress == "") return null;
            return IPAddress.Parse(strIpAddress);
        }
    }
}
