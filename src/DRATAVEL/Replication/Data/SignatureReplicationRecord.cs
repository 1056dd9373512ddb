/*
 * ReplicationRecord subtype carrying one signature's fields: attach and signing times, an
 * algorithm identifier, the method as an int, the signature bytes, key details and the certificate
 * type and key.
 */
namespace DRATAVEL.Replication.Data
{
    public class SignatureReplicationRecord : ReplicationRecord
    {
        public System.DateTime AttachTime;
        public System.DateTime SignatureTime;
        public string AlgorithmOID;
        public int SignatureMethod;
        public byte[] SignatureData;
        public string KeyIdentifier;
        public byte[] PublicKeyInfo;
        public int KeyBitSize;
        public string CertificateType;
        public byte[] CertificateContentKey;
    }
}
