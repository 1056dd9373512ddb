using System;
using System.Xml;

namespace DORLERIA.Content.Attributes
{
    /// <summary>
    /// Binds a folder to a repository: the repository's location, as XML element "repository".
    /// </summary>
    public class RepositoryBindingContent : StructuredContent
    {
        public const string TagName = "repository";
        public String Location;

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString(TagName, this.Location ?? String.Empty);
        }

        public override void ReadXml(XmlReader reader)
        {
            this.Location = reader.ReadElementContentAsString();
        }
    }
}
