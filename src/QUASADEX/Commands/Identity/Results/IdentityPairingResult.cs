using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Identity.Results
{
    /// <summary>
    /// Abstract result of an identity pairing
    /// </summary>
    public abstract class IdentityPairingResult
    {
    }

    /// <summary>
    /// Result of a pairing handshake
    /// </summary>
    public class IdentityPairingHandshakeResult : IdentityPairingResult
    {
        /// <summary>
        /// Authentication data
        /// </summary>
        public object AuthenticationData;

        /// <summary>
        /// Authentication handle
        /// </summary>
        public IAuthenticationHandle AuthenticationHandle;

        /// <summary>
        /// Identity that was authenticated
        /// </summary>
        public object AuthenticatedIdentity;

        /// <summary>
        /// Identity of the service
        /// </summary>
        public object ServiceIdentity;

        /// <summary>
        /// Local identity
        /// </summary>
        public object LocalIdentity;
    }

    /// <summary>
    /// Result of a pairing session
    /// </summary>
    public class IdentityPairingSessionResult : IdentityPairingResult
    {
        /// <summary>
        /// Session token
        /// </summary>
        public string Token;

        /// <summary>
        /// Session key
        /// </summary>
        public byte[] SessionKey;

        /// <summary>
        /// Catalog of the session
        /// </summary>
        public object Catalog;

        /// <summary>
        /// Address of the handshake
        /// </summary>
        public string HandshakeURI;
    }
}
