/*
 * Stores a DateTime in the "v" attribute of a "ts" element in the base-36 form produced by
 * DateTimeEncoding, and restores it on read.
 */
using Common;
using System;
using System.Diagnostics.Contracts;
using System.Xml;

namespace DORLERIA.Content.Attributes
{
    public class TimeStampContent : StructuredContent
    {
        public const string TagName = "ts";

        public DateTime Value { get; set; }

        public TimeStampContent(DateTime value)
        {
            this.Value = value;
        }

        public TimeStampContent()
        { }

        public override void ReadXml(XmlReader reader)
        {
            // The attribute is read before Skip moves the reader past the element, so this order
            // matters; Skip also consumes any child content.
            this.Value = DateTimeEncoding.DecodeBase36(reader.GetAttribute("v"));
            reader.Skip();
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(TagName);
            writer.WriteAttributeString("v", DateTimeEncoding.EncodeBase36(this.Value));
            writer.WriteEndElement();
        }
    }
}
