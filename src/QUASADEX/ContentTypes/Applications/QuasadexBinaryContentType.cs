/*
 * Binary content type recognised by its MIME string and the .cfsm extension.
 */
using QUASADEX.Attributes;

namespace QUASADEX.ContentTypes.Applications
{
    [MimeType ("application/x-quasadex-1505")]
    [FileExtension (".cfsm")]
    public class QuasadexBinaryContentType : ContentType {}
}
