/*
 * Audio content type for MP3, matched by the audio/mpeg MIME string or the .mp3 extension.
 */
using QUASADEX.Attributes;

namespace QUASADEX.ContentTypes.Audio
{
	[MimeType("audio/mpeg"), FileExtension (".mp3")] public class Mp3ContentType: AudioContentType {}
}
