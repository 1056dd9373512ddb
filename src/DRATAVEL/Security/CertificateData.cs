/*
 * Holds an encoded certificate together with its type, key identifier and user name.
 */
namespace DRATAVEL.Security
{
    public class CertificateData
    {
        public string CertificateType;

        public byte[] Encoded;

        public string KeyIdentifier;

        public string UserName;
    }
}
