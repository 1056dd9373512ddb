using System;
using System.Security.Cryptography.X509Certificates;

using Common;

using BRIVOTEC.Security.Abstract;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Security
{
    /// <summary>
    /// The session as host of its authentication protocol: it keeps the certificates the protocol
    /// meets by key identifier, accepts certificates that are in their validity period, and issues
    /// the access token of a registered ticket on the responder side.
    /// </summary>
    internal partial class CubeNetAuthenticationSession
    {
        private readonly X509CertificateKeyMap _certmap = new X509CertificateKeyMap();

        bool ICertificateKeyMap.Insert(X509Certificate2 cert) => _certmap.Insert(cert);

        X509Certificate2 ICertificateKeyMap.Lookup(string keyid) => _certmap.Lookup(keyid);

        /// <summary>
        /// The responder issues a new token for the ticket; the initiator keeps the token it was
        /// given.
        /// </summary>
        AccessTokenInfo IAuthenticationProtocolHost.Register(IContingentAccessTicket ticket, AccessTokenInfo token, int options)
        {
            return IsResponder ? AccessTokenFactory.CreateAccessToken(ticket) : token;
        }

        bool IAuthenticationProtocolHost.Validate(X509Certificate2 cert, string purpose)
        {
            var now = DateTime.Now;
            var valid = cert.NotBefore <= now && now <= cert.NotAfter;
            if (valid)
                _certmap.Insert(cert);
            else
                this.Trace(true, LogSeverity.Warning, $"R5198-08: certificate {cert.Subject} for {purpose} is not valid now.");

            return valid;
        }
    }
}
