/*
 * Credential that reports whether it is X.509, exports to P5191CredentialData and returns an
 * X509Certificate2.
 */
using System.Security.Cryptography.X509Certificates;

namespace Security.P5191
{
    public interface IP5191Credential
    {
        bool IsX509 { get; }
        P5191CredentialData Export();
        X509Certificate2 GetX509Certificate();
    }

    /// <summary>
    /// Same two members in the same order as CertificateFormat, so their numeric values match.
    /// </summary>
    public enum P5191CredentialFormat
    {
        X509,
        PublicKey
    }
}
