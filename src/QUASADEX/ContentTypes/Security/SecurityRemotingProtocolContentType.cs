/*
 * Protocol-related content types: two public ones derive from SecurityContentType directly, two
 * internal ones derive from an internal abstract base, and a remoting type derives from plain
 * ContentType with a serialization syntax.
 */
using QUASADEX.Attributes;
using Common;

namespace QUASADEX.ContentTypes.Security
{
    /// <summary>
    /// Because it is internal, any class deriving from it must also be non-public, as the two below
    /// are.
    /// </summary>
    internal abstract class SecurityProtocolContentType:SecurityContentType {}

    [MimeType("application/quasadex-1780")]
    [SyntaxSpecification]
    public class DomainManifestProtocolContentType : SecurityContentType {}

    [MimeType("application/quasadex-ecic-ca-1741")]
    class CertificateAuthorityProtocolContentType : SecurityProtocolContentType {}

    [MimeType("application/x-quasadex-auth-1495")]
    [SyntaxSpecification]
    public class AuthenticationProtocolContentType : SecurityContentType {}

    [MimeType ("application/quasadex-rmp-1741")]
    class RemotePrincipalProtocolContentType : SecurityProtocolContentType {}

    [MimeType ("application/x-quasadex-2173"), SerializationSyntax (QUASADEX.Attributes.SyntaxIdentifier.QUASADEX228Protocol)]
    public class SecurityRemotingProtocolContentType : ContentType {}
}
