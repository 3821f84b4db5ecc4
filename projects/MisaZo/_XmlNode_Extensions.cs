using System.Xml;

/// <summary>
/// Extension methods for <see cref="XmlNode"/>.
/// </summary>
public static class _XmlNode_Extensions
{	
    /// <summary>
    /// Appends an element to this <see cref="XmlNode"/>.
    /// </summary>
    /// <param name="This">The <see cref="XmlNode"/> instance that this method extends.</param>
    /// <param name="name">The name of the element being appended.</param>
    /// <param name="innerText">The inner text of the appended element.</param>
    /// <returns>An <see cref="XmlElement"/> that has just been appended.</returns>
    public static XmlElement AppendElement(this XmlNode This, string name, string innerText)
    {
        // Setting InnerText escapes markup characters rather than parsing them.
        XmlElement serializerElement = This.AppendElement(name);
        serializerElement.InnerText = innerText;
        return serializerElement;
    }
	
    /// <summary>
    /// Appends an element to this <see cref="XmlNode"/>.
    /// </summary>
    /// <param name="This">The <see cref="XmlNode"/> instance that this method extends.</param>
    /// <param name="name">The name of the element being appended.</param>
    /// <returns>An <see cref="XmlElement"/> that has just been appended.</returns>
    public static XmlElement AppendElement(this XmlNode This, string name)
    {
        // An XmlDocument has no OwnerDocument, so the document itself creates the element; nodes
        // must come from the owning document to be appended.
        XmlElement el = (This is XmlDocument ? (XmlDocument)This : This.OwnerDocument).CreateElement(name);
        This.AppendChild(el);
        return el;
    }

    /// <summary>
    /// Appends a deep clone of an exsiting element to this <see cref="XmlNode"/>.
    /// </summary>
    /// <param name="This">The <see cref="XmlNode"/> instance that this method extends.</param>
    /// <param name="source">An existing element to be cloned and appended.</param>
    /// <returns>An <see cref="XmlElement"/> that has just been appended.</returns>
    public static XmlElement AppendClone(this XmlNode This, XmlElement source)
    {
        // The copy is rebuilt by name, inner XML and attributes, so source may belong to another
        // document.
        XmlElement el = This.AppendElement(source.Name);
        el.InnerXml = source.InnerXml;

        foreach (XmlAttribute s in source.Attributes)
        {
            // Attributes are recreated in this document because attribute nodes from another
            // document cannot be appended directly.
            XmlAttribute attr = el.OwnerDocument.CreateAttribute(s.Name);
            attr.Value = s.Value;
            el.Attributes.Append(attr);
        }

        return el;
    }
	
    /// <summary>
    /// Appends an <see cref="XmlAttribute"/> to this <see cref="XmlNode"/>.
    /// </summary>
    /// <param name="This">The <see cref="XmlNode"/> instance that this method extends.</param>
    /// <param name="name">Name of the attribute being appended.</param>
    /// <param name="value">Value of the attribute being appended.</param>
    /// <returns>An <see cref="XmlAttribute"/> that has just been appended.</returns>
    public static XmlAttribute AppendAttribute(this XmlNode This, string name, string value)
    {
        // The same document choice as in AppendElement decides which document creates the
        // attribute.
        XmlAttribute attr = (This is XmlDocument ? (XmlDocument)This : This.OwnerDocument).CreateAttribute(name);
        attr.Value = value;
        // Append replaces an existing attribute of the same name.
        This.Attributes.Append(attr);
        return attr;
    }
}
