/*
 * Writes Text as the content of a single "text" element and reads it back from that element's
 * content.
 */
using System;
using System.Xml;

namespace DORLERIA.Content.Attributes
{
    public class TextContent : StructuredContent
    {
        public const string TagName = "text";
        public String Text;

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(TagName);
            // Null or empty Text writes an empty element, which reads back as an empty string.
            if (!String.IsNullOrEmpty(this.Text))
            {
                writer.WriteString(this.Text);
            }
            writer.WriteEndElement();
        }
        public override void ReadXml(XmlReader reader)
        {
            this.Text = reader.ReadElementContentAsString();
        }
    }
}
