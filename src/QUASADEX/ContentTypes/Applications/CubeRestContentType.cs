/*
 * Content type identified by a MIME string and a serialization syntax only, with no file
 * extension.
 */
using QUASADEX.Attributes;

namespace QUASADEX.ContentTypes.Applications
{
    [MimeType ("application/x-quasadex-cube-1660")]
    [SerializationSyntax (QUASADEX.Attributes.SyntaxIdentifier.QUASADEX108Rest)]
    public class CubeRestContentType : ContentType { }
}
