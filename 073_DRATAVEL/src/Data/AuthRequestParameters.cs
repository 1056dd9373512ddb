namespace DRATAVEL.Data
{
    /// <summary>
    /// The client certificate presented at authentication.
    /// </summary>
    public class AuthRequestParameters
    {
        public string ClientIP;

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
