using System;
using System.Xml;

namespace DORLERIA.Content.Attributes
{
    /// <summary>
    /// A retention policy's name, as XML element "policy".
    /// </summary>
    public class PolicyContent : StructuredContent
    {
        public const string TagName = "policy";
        public String PolicyName;

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString(TagName, this.PolicyName ?? String.Empty);
        }

        public override void ReadXml(XmlReader reader)
        {
            this.PolicyName = reader.ReadElementContentAsString();
        }
    }
}
