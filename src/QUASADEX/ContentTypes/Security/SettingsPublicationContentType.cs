/*
 * Publication-marked settings security type identified by its MIME string alone.
 */
using QUASADEX.Attributes;

namespace QUASADEX.ContentTypes.Security
{
    [MimeType ("application/quasadex-1928")]
    public class SettingsPublicationContentType : SecurityContentType, PublicationContentType {}
}
