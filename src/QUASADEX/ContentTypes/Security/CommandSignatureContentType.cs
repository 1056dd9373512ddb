/*
 * Declares an abstract legacy base, from which IGRA3CertificatePublicationContentType derives, and
 * the command signature type, a SignatureContentType with its own serialization syntax.
 */
using QUASADEX.Attributes;

namespace QUASADEX.ContentTypes.Security
{
    public abstract class Legacy1777ContentType:ContentType {}

    [SerializationSyntax(QUASADEX.Attributes.SyntaxIdentifier.QUASADEX79Command)]
    public class CommandSignatureContentType : SignatureContentType
    {
        public CommandSignatureContentType()
        {
        }
    }
}
