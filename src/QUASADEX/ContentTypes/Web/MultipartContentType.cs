/*
 * Multipart and MIME message content types, all of them text content types; the mixed and
 * alternative types share an abstract multipart base.
 */
using QUASADEX.Attributes;

namespace QUASADEX.ContentTypes.Web
{
    public abstract class MultipartContentType:TextContentType {}

    /// <summary>
    /// Derives from TextContentType, not MultipartContentType, so a check against the multipart
    /// base does not match form data.
    /// </summary>
    [MimeType("multipart/form-data")]
    public class MultipartFormDataContentType:TextContentType {}

    [MimeType ("multipart/mixed")]
    public class MixedMultipartContentType : MultipartContentType { }

    [MimeType ("multipart/alternative")]
    public class AlternativeMultipartContentType : MultipartContentType { }

    [FileExtension (".eml")]
    [FileExtension (".mime")]
    public class MimeMessageContentType : TextContentType { }

    public class MimeHeadersContentType : TextContentType { }
}
