/*
 * Concrete image content types, each a subclass of ImageContentType, mapped by attributes to one
 * MIME string and one or two file extensions.
 */
using QUASADEX.Attributes;
using QUASADEX.ContentTypes.Abstract;

namespace QUASADEX.ContentTypes.Image
{
   [MimeType("image/png"), FileExtension(".png")] public class PngImageContentType : ImageContentType {}
   [MimeType("image/jpeg"), FileExtension (".jpg"), FileExtension (".jpeg")] public class JpegImageContentType : ImageContentType {}
   /// <summary>
   /// Also marked IVectorImageContentType, the only vector-marked type in this file.
   /// </summary>
   [MimeType("image/svg+xml"), FileExtension(".svg")] public class SvgImageContentType : ImageContentType, IVectorImageContentType {}
   [MimeType("image/gif"), FileExtension(".gif")] public class GifImageContentType : ImageContentType {}
   [MimeType("image/eps"), FileExtension(".eps")] public class EpsImageContentType : ImageContentType {}
   [MimeType("image/x-icon"), FileExtension(".ico")] public class IconImageContentType : ImageContentType  {}
}
