/*
 * Certificate publication type on the legacy base, identified by its MIME string alone.
 */
using QUASADEX.Attributes;

namespace QUASADEX.ContentTypes.Security
{
    [MimeType("x-quasadex/pub-gct37c2nc4")]
    public class IGRA3CertificatePublicationContentType: Legacy1777ContentType {}
}
