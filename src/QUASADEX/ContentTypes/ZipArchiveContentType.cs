/*
 * Declares the zip archive compressed content type with its MIME type and extension.
 */
using Common;
using QUASADEX.Attributes;

namespace QUASADEX.ContentTypes
{
    [MimeType( "application/zip" )]
    [FileExtension(".zip")]
    public class ZipArchiveContentType : CompressedContentType
    {
    }
}
