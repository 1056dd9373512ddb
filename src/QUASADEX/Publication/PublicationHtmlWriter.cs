using QUASADEX.Interfaces;
using Common;
using Common.Xml;
using System.Xml;

namespace QUASADEX.Publication
{
    /// <summary>
    /// Specialized writer for rendering of a publication record according to argument "Publish"
    /// </summary>
    public class PublicationHtmlWriter : RewritingXmlWriter
    {
        public PublicationHtmlWriter ( XmlWriter s ) : base ( s )
        {
        }
    }
}
