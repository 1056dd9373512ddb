/*
 * Security content types for certificates, signatures and key exchange, arranged under two
 * abstract bases, so an inheritance check on either base covers its whole family.
 */
using QUASADEX.Attributes;

namespace QUASADEX.ContentTypes.Security
{
    /// <summary>
    /// Abstract; the ECI, X.509 and PFX certificate types in this file all derive from it.
    /// </summary>
    public abstract class CertificateContentType : SecurityContentType {}

    [MimeType("application/quasadex-ecic")]
    [SerializationSyntax(QUASADEX.Attributes.SyntaxIdentifier.QUASADEX86Certificate)]
    public class ECICertificateContentType : CertificateContentType {}

    [FileExtension (".cer")]
    public class X509CertificateContentType : CertificateContentType {}

    public class SignatureContentType : SecurityContentType
    {
    }

    /// <summary>
    /// Abstract base of both key exchange types; one carries a serialization syntax, while the
    /// container type has only a MIME string.
    /// </summary>
    public abstract class KeyExchangeContentType : SecurityContentType {}

    [MimeType("application/quasadex-kec-1675")]
    [SerializationSyntax (QUASADEX.Attributes.SyntaxIdentifier.Quasadex179Kec)]
    public class KeyExchange1675ContentType : KeyExchangeContentType {}

    [MimeType("application/quasadex-1891")]
    public class KeyExchangeContainerContentType : KeyExchangeContentType {}

    [FileExtension (".pfx")]
    public class PfxContentType : CertificateContentType {}
}
