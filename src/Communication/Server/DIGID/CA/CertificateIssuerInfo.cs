/*
 * Plain data about an issuing certificate: its serial, repository URIs and options, and the issuer
 * certificate itself.
 */
using System;

namespace Communication.Server.DIGID.CA
{
    using System.Security.Cryptography.X509Certificates;

    internal class CertificateIssuerInfo
    {
        public Byte[] SerialNumber;
        public String[] RepositoryURIs;
        public Int32 RepositoryOptions;
        public X509Certificate2 IssuerCertificate;
    }
}
