/*
 * URL-encoded form content type, a text type marked as a syntax specification.
 */
using QUASADEX.Attributes;
using QUASADEX.ContentTypes.Text;
using Common;

namespace QUASADEX.ContentTypes.Web
{
    [MimeType ("application/x-www-form-urlencoded")]
    [SyntaxSpecification]
    public class WebFormContentType:TextContentType {}
}
