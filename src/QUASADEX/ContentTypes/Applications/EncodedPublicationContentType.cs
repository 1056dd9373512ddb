/*
 * Security content type that is also marked as a publication, with its own MIME string and
 * serialization syntax.
 */
using QUASADEX.Attributes;

namespace QUASADEX.ContentTypes.Applications
{
    [MimeType ("application/quasadex-1597"), SerializationSyntax (SyntaxIdentifier.QUASADEX200Publication)]
    public class EncodedPublicationContentType : SecurityContentType, PublicationContentType
    {}
}
