using System;
using System.IO;
using System.Xml;
using MisaZo;
using MisaZo.Xml;

/// <summary>
/// Extension methods for <see cref="IXmlDeserializer"/>.
/// </summary>
public static class _IXmlDeserializer_Extensions
{
    /// <summary>
    /// Reads data from a Stream.
    /// </summary>
    /// <param name="This">The <see cref="XmlDeserializer"/> instance that this method extends.</param>
    /// <param name="stream">A stream containing the data to be read.</param>
    /// <param name="type">An optional type to be used as the target type of which deserializeded properties are expected.</param>
    /// <returns>An object containing the deserialized data.</returns>
    public static object Deserialize(this XmlDeserializer This, Stream stream, Type type)
    {
        // CloseInput = false leaves the caller's stream open after the reader is disposed, so the
        // caller keeps ownership of it.
        using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { CloseInput = false }))
        {
            return This.Deserialize(reader, type);
        }
    }

    /// <summary>
    /// Reads data from an existing file.
    /// </summary>
    /// <param name="This">The <see cref="XmlDeserializer"/> instance that this method extends.</param>
    /// <param name="filePath">File name of the existing file to read.</param>
    /// <param name="type">An optional type to be used as the target type of which deserializeded properties are expected.</param>
    /// <returns>An object containing the deserialized data.</returns>
    public static object Deserialize(this XmlDeserializer This, string filePath, Type type)
    {
        // FileMode.Open throws if the file does not exist, and FileShare.Read lets other readers
        // open the file but keeps writers out meanwhile.
        using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            return This.Deserialize(fs, type);
        }
    }
}
