/*
 * Catalog content type identified only by its MIME string.
 */
using QUASADEX.Attributes;

namespace QUASADEX.ContentTypes.Catalog
{
    [MimeType("application/x-quasadex-2322")]
    public class AnchorReferenceContentType:ContentType
    {}
}
