/*
 * One requested certificate: its hash fields for the status lookup, plus the CertID node echoed in
 * responses.
 */
using Serialization.BER;

namespace Communication.Server.DIGID.OCSP
{
    internal class Request
    {
        public string HashAlgorithm;
        public byte[] IssuerNameHash;
        public byte[] IssuerKeyHash;
        public byte[] SerialNumber;
        public BERNode CertIDNode;
    }
}
