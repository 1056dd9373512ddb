/*
 * Registers .cfsl scripts as a source-code content type with its own MIME string, extension and
 * serialization syntax.
 */
using QUASADEX.Attributes;
using QUASADEX.ContentTypes.Text;
using Common;

namespace QUASADEX.ContentTypes.Applications
{
    [MimeType ("application/quasadex+script")]
    [FileExtension (".cfsl")]
    [SyntaxSpecification]
    [SerializationSyntax (QUASADEX.Attributes.SyntaxIdentifier.QUASADEX312Script)]
    public class CfslSourceCodeContentType : QUASADEX.ContentTypes.Text.SourceCodeContentType {}
}
