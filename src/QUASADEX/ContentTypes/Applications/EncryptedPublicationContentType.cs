/*
 * A second publication-marked security type that differs from the encoded one only in its MIME
 * string and serialization syntax.
 */
using QUASADEX.Attributes;

namespace QUASADEX.ContentTypes.Applications
{
    [MimeType ("application/quasadex-1675"), SerializationSyntax(SyntaxIdentifier.QUASADEX138Pub)]
    public class EncryptedPublicationContentType : SecurityContentType, PublicationContentType {}
}
