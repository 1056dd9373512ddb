namespace DRATAVEL.Data
{
    /// <summary>
    /// A certificate to register.
    /// </summary>
    public class CertificateParameters
    {
        public string UserName;

        public string KeyIdentifier;

        public byte[] CertificateContentKey;

        public byte[] CertificateContent;

        public string CertificateType;

        public byte[] PublicKeyInfo;

        public string AlgorithmOID;

        public int KeyBitSize;

        public bool IsTrustedName;
    }
}
