using QUASADEX.Attributes;
using Common;
using QUASADEX.Commands.Identity;

namespace QUASADEX.Commands.Security
{
    /// <summary>
    /// Information about an authority certificate and the domains using it
    /// </summary>
    [HtmlConverter("CertificateStatusToHtmlConverter")]
    [SerializationSyntax(SyntaxIdentifier.AuthorityCertificateInformation)]
    public class AuthorityCertificateInformation
    {
        /// <summary>
        /// Remote domains using the certificate
        /// </summary>
        [SerializationSyntax(1)]
        public DomainSpecifier[] Domains;

        /// <summary>
        /// Authentication certificate
        /// </summary>
        [SerializationSyntax(2)]
        public ContentSpecifier Certificate;
    }
}
