/*
 * Contract for a certificate authority that holds a root certificate, a CA certificate and
 * per-domain authorities. It issues certificates by purpose, exports and imports keys under a
 * password handle, and signs to-be-signed bytes with a chosen hash. It also keeps revocation lists
 * per domain and answers certificate requests, status queries and selections.
 */
using Communication.Server.DIGID.Commands;
using System.Security.Cryptography.X509Certificates;
using QUASADEX;
using Common;
using System.Security.Cryptography;
using Security.Passwords;
using Security.Interfaces.Passwords;

namespace Communication.Server.DIGID.Abstract
{
    public interface IP4671CertificateAuthority
    {
		X509Certificate2 RootCertificate { get; }
		X509Certificate2 CACertificate { get; }
		X509Certificate2 GetCertificate(CertificatePurpose purpose, string domainname = null, bool wantkey = false, bool nothrow = false);
		/// <summary>
		/// CRLs are passed as raw byte arrays keyed by domain name, so GetCRL and SetCRL read and
		/// write the same per-domain entry.
		/// </summary>
		byte[] GetCRL(string domainname);
		void SetCRL(string domainname, byte[] crlbytes);

		byte[] CAExportCertificate();
		byte[] CAExportKey(IPasswordHandle password);
		void CAImportKey(object argument);
		byte[] CASign(object context, byte[] tbs, HashAlgorithmName hashalg);
		CertificateRevocationList CARevocations();
		byte[] GetAuthorityCertificate(string domainname, bool createif = false, bool nothrow = false);
		byte[] DomainExportKey(string domainname, IPasswordHandle password);
		void DomainImportKey(string domainname, object argument);
		CertificateRevocationList DomainRevocations(string domainname);
		byte[] DomainSign(object context, string domainname, byte[] tbs, HashAlgorithmName hashalg);
		void DomainRenew(string domainname);

		byte[] CertificateRequest(CertificateRequestParameters request);
		CertificateStatusInfo CertificateStatus(CertificateStatusParameters query);
		X509Certificate2Collection CertificateSelect(string purpose, CertificateStatusParameters query);
    }
}
