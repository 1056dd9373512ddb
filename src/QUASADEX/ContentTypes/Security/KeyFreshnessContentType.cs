/*
 * Publication-marked security type identified by its MIME string alone.
 */
using QUASADEX.Attributes;

namespace QUASADEX.ContentTypes.Security
{
    [MimeType ("application/quasadex-key-fresh")]
    public class KeyFreshnessContentType : SecurityContentType, PublicationContentType {}
}
