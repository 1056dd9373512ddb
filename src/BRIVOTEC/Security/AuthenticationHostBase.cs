using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using BRIVOTEC.Security.Abstract;
using Common;

namespace BRIVOTEC.Security
{
    /// <summary>
    ///     A mixin is required for the protocol host interface.
    /// </summary>
    public abstract class AuthenticationHostBase
        : IAuthenticationProtocolHost, ICertificateKeyMap
    {
        /// <summary>
        ///     Our certificate collection.
        /// </summary>
        public X509CertificateKeyMap CertMap { get; }

        /// <summary>
        ///     Constructs with defaulting only.
        /// </summary>
        public AuthenticationHostBase()
        {
            // default
            this.CertMap = new X509CertificateKeyMap();
        }
        /// <summary>
        /// The condition is not checked, so every call submits a log entry whatever its value.
        /// </summary>
        public static void Trace(bool condition, LogSeverity severity, string message,
            params object[] data)
        {
            Common.Log.Create(severity)
                .WithHeader(message)
                .WithData(data)
                .Submit();
        }
        #region ICertificateKeyMap

        /// <summary>
        /// These are explicit interface implementations that route through the virtual protected
        /// methods, so subclasses can change map behaviour without reimplementing the interface.
        /// </summary>
        bool ICertificateKeyMap.Insert(X509Certificate2 cert) => InsertCertMap(cert);

        X509Certificate2 ICertificateKeyMap.Lookup(String keyid) => LookupCertMap(keyid);

        /// <summary>
        ///     Registers ticket.
        /// </summary>
        public abstract Data.AccessTokenInfo Register(
            IContingentAccessTicket ticket, Data.AccessTokenInfo token, int options);

        /// <summary>
        ///     Validates cert for given role.
        /// </summary>
        public abstract bool Validate(X509Certificate2 cert, string purpose);

        #endregion

        #region protected interface

        /// <summary>
        ///     Override for alterations.
        /// </summary>
        protected virtual bool InsertCertMap(X509Certificate2 cert) => CertMap.Insert(cert);

        /// <summary>
        ///     Override for alterations.
        /// </summary>
        protected virtual X509Certificate2 LookupCertMap(string keyid) => CertMap.Lookup(keyid);

        #endregion
    }
}
