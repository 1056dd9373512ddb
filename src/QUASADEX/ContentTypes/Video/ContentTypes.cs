/*
 * Two video content types under VideoContentType, each mapped to one MIME string and one
 * extension.
 */
using QUASADEX.Attributes;

namespace QUASADEX.ContentTypes.Video
{
	[MimeType("video/quicktime"), FileExtension (".mov")] public class MovVideoContentType : VideoContentType { }
	[MimeType("video/mp4"), FileExtension(".mp4")] public class Mp4VideoContentType : VideoContentType { }
}
