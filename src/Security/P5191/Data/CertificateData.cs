/*
 * Plain data record holding certificate bytes, their format, a network name, verifier bytes and a
 * timestamp.
 */
using System;

namespace Security.P5191.Data
{
    internal class CertificateData
    {
        public CertificateFormat CertFormat;
        public byte[] CertData;
        public string NetworkName;
        public byte[] Verifier;
        public DateTime Timestamp;
    }

    internal enum CertificateFormat
    {
        X509,
        PublicKey
    }
}
