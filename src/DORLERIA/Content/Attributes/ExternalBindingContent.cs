/*
 * Writes an external binding identifier as the text of a single "x" element and reads it back from
 * that element's content.
 */
using System;
using System.Xml;

namespace DORLERIA.Content.Attributes;

public class ExternalBindingContent : StructuredContent
{
    public const string TagName = "x";
    public string Identifier;

    public ExternalBindingContent()
    {
    }

    public ExternalBindingContent(string identifier)
    {
        this.Identifier = identifier;
    }

    public override void WriteXml(XmlWriter writer)
    {
        writer.WriteStartElement(TagName);

        // A null or empty identifier writes an empty element, which reads back as an empty string,
        // not null.
        if (!String.IsNullOrEmpty(this.Identifier))
        {
            writer.WriteString(this.Identifier);
        }

        writer.WriteEndElement();
    }

    public override void ReadXml(XmlReader reader)
    {
        this.Identifier = reader.ReadElementContentAsString();
    }
}
