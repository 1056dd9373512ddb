/*
 * Compressed change-set content type, identified by a MIME string and a binary-schema
 * serialization syntax.
 */
using QUASADEX.Attributes;

namespace QUASADEX.ContentTypes.Applications
{
    [MimeType("application/x-quasadex-aoncs-2982"), SerializationSyntax (QUASADEX.Attributes.SyntaxIdentifier.QUASADEX302BinarySchema)]
    public class DorleriaCompressedChangeSetContentType : ContentType {}
}
