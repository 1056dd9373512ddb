/*
 * Change-set content type identified by a serialization syntax and an XML namespace, with no MIME
 * string.
 */
using QUASADEX.Attributes;

namespace QUASADEX.ContentTypes.Applications
{
    [SerializationSyntax (SyntaxIdentifier.QUASADEX311ChangeSet)]
    [XmlNamespaceURI ("quasadex:dorleria")]
    public class DorleriaChangeSetContentType : ContentType {}
}
