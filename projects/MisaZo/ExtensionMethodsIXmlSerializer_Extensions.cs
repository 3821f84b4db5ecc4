using System;
using System.IO;
using System.Xml;
using MisaZo.Xml;

/// <summary>
/// Extension methods for <see cref="IXmlSerializer"/>.
/// </summary>
public static class _IXmlSerializer_Extensions
{
    /// <summary>
    /// Serializes data to an existing stream.
    /// </summary>
    /// <param name="This">The <see cref="XmlSerializer"/> instance that this method extends.</param>
    /// <param name="stream">An existing stream.</param>
    /// <param name="o">The data to be serialized.</param>
    /// <param name="baseType">An optional base type of the serialized data specified in order to use attributes in subclasses.</param>
    /// <param name="xmlWriterSettings">Optional <see cref="XmlWriterSettings"/> specifying the format of the <see cref="XmlWriter"/>.</param>
    public static void Serialize(this XmlSerializer This, Stream stream, object o, Type baseType = null, XmlWriterSettings xmlWriterSettings = null)
    {
        // Without explicit settings the writer emits UTF-8 and otherwise uses the
        // XmlWriterSettings defaults.
        if (xmlWriterSettings == null)
        {
            xmlWriterSettings = new XmlWriterSettings { Encoding = System.Text.Encoding.UTF8 };
        }

        XmlWriter writer = XmlWriter.Create(stream, xmlWriterSettings);
        This.Serialize(writer, o, baseType);
        // Flushing pushes buffered output into the stream before returning; the writer is not
        // disposed and the stream is left open for the caller.
        writer.Flush();
    }

    /// <summary>
    /// Serializes data to an existing file.
    /// </summary>
    /// <param name="This">The <see cref="XmlSerializer"/> instance that this method extends.</param>
    /// <param name="fileName">File name to the existing file to write.</param>
    /// <param name="o">The data to be serialized.</param>
    /// <param name="baseType">An optional base type of the serialized data specified in order to use attributes in subclasses.</param>
    /// <param name="xmlWriterSettings">Optional <see cref="XmlWriterSettings"/> specifying the format of the <see cref="XmlWriter"/>.</param>
    public static void Serialize(this XmlSerializer This, string fileName, object o, Type baseType = null, XmlWriterSettings xmlWriterSettings = null)
    {
        // FileMode.Create makes a new file or truncates an existing one, and FileShare.None keeps
        // other handles out until writing finishes.
        using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
        {
            This.Serialize(fs, o, baseType, xmlWriterSettings);
        }
    }
}
