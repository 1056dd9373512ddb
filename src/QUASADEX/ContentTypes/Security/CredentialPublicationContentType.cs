/*
 * Two security content types marked as publications, each identified only by its MIME string.
 */
using QUASADEX.Attributes;

namespace QUASADEX.ContentTypes.Security
{
    [MimeType("application/quasadex-1927")]
    public class CredentialPublicationContentType : SecurityContentType, PublicationContentType {}

    [MimeType ("application/quasadex-2885")]
    public class CredentialXmlContainerContentType : SecurityContentType, PublicationContentType { }
}
