/*
 * Plain data holders for the certificate authority: a certificate request, revocation entries and
 * lists, a status answer and the key for a status lookup.
 */
namespace Communication.Server.DIGID.Commands
{
    using System;
    using System.Collections.Generic;

    public class CertificateRequestParameters
    {
        public String RequestedName;
        public String[] ServiceNames;
        public String[] RepositoryLocations;
        public Byte[] PublicKey;
        public String AccessToken;
        public String[] EnhancedKeyUsage;
        public String[] DnsNames;
        public Boolean IsRepository;
    }

    public class CertificateRevocation
    {
        /// <summary>
        /// The serial appears twice, as an int here and as raw bytes below, and nothing in this
        /// class ties the two together.
        /// </summary>
        public int SerialNumber;
        public Byte[] SerialNumberBytes;
        public DateTime RevocationTime;
    }

    public class CertificateRevocationList
    {
        public byte[] IssuerName;
        public byte[] IssuerKeyHash;
        public List<CertificateRevocation> Revocations;
        public DateTime ThisUpdate;
        public DateTime NextUpdate;
    }

    public class CertificateStatusInfo
    {
        public String Status;
        public CertificateStatusCode Code;
        public DateTime NotBefore;
        public DateTime NotAfter;
        public DateTime RevocationTime;
        public int RevocationReason;
    }

    public class CertificateStatusParameters
    {
        /// <summary>
        /// Identifies a certificate the way an OCSP CertID does, with SHA-1 hashes of the issuer
        /// name and issuer key plus the serial; the encoded issuer name is kept alongside.
        /// </summary>
        public byte[] IssuerNameEncoded;
        public byte[] IssuerNameHashSHA1;
        public byte[] IssuerKeyHashSHA1;
        public byte[] SerialNumber;
    }
}
