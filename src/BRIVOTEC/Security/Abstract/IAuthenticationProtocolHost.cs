using System.Security.Cryptography.X509Certificates;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Security.Abstract
{
    /// <summary>
    ///     Represents a host for protocols.
    /// </summary>
    public interface IAuthenticationProtocolHost
        : BRIVOTEC.Security.Abstract.ICertificateKeyMap
    {
        /// <summary>
        ///     Authenticates a given key and checks it against the access list.
        ///     If the authentication is successful, the user is authorized and
        ///     a ticket is provided for the certificate.
        /// </summary>
        AccessTokenInfo Register(IContingentAccessTicket ticket, AccessTokenInfo token, int options);

        /// <summary>
        ///     Validates the certificate, establishing its relationship to the security
        ///     information managed by this host.
        /// </summary>
        bool Validate(System.Security.Cryptography.X509Certificates.X509Certificate2 cert, string purpose);
    }
}
