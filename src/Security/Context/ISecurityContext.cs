/*
 * Defines what a security context exposes: identity strings, certificate flags, the end
 * certificate, a format-selected certificate lookup and a key/value attribute store.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Security.Context
{
    public interface ISecurityContext : IServiceProvider
    {
        String UserName { get; }
        String DeviceProtectionMethod { get; }
        String KeyIdentifier { get; }
        String CertificateIdentifier { get; }
        String CommonName { get; }
        Boolean HasPrivateKey { get; }
        Boolean IsExportable { get; }
        Boolean IsSelfSigned { get; }
        /// <summary>
        /// GetSignerReference uses this flag: when true it copies UserName and KeyIdentifier as
        /// they are, otherwise it parses UserName as a qualified name.
        /// </summary>
        Boolean IsTrustedName { get; }
        X509Certificate2 EndCertificate { get; }

        Object GetCertificate(String format);

        void SetAttribute(String key, Object value);
        Object GetAttribute(String key);
    }
}
