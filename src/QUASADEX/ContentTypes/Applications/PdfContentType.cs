/*
 * Maps the standard PDF MIME string and the .pdf extension to a content type.
 */
using QUASADEX.Attributes;

namespace QUASADEX.ContentTypes.Applications
{
    [MimeType ("application/pdf")]
    [FileExtension(".pdf")]
    public class PdfContentType:ContentType
    {}
}
