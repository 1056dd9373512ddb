/*
 * Reads a public key's algorithm OID from its encoding and, for RSA or ECDSA key objects, its key
 * size.
 */
namespace BRIVOTEC.Security
{
    using BRIVOTEC.Security.Data;
    using Serialization.BER;
    using System.Security.Cryptography;

    /// <summary>
    /// BRIVOTEC security functional extensions.
    /// </summary>
    public static class CubeNetSecurityExtensions
    {
        /// <summary>
        /// Obtains details about a public-key structure.
        /// </summary>
        /// <param name="pkinfo">public-key structure under review.</param>
        /// <returns></returns>
        public static PublicKeyDetails GetPublicKeyDetails(this CubeNetPublicKeyInfo pkinfo)
        {
            BERNode node;
            PublicKeyDetails details = new PublicKeyDetails();
            switch (pkinfo.Format)
            {
                // For a certificate, child 6 of tbsCertificate is the subject-public-key-info when
                // the explicit version field is present; other formats are parsed as that
                // structure directly.
                case CubeNetKeyFormat.X509EncodedCertificate:
                    node = BERNode.Parse(pkinfo.Encoded).Nodes[0].Nodes[6];
                    break;
                default:
                    node = BERNode.Parse(pkinfo.Encoded);
                    break;
            }
            // The OID is the first element of the AlgorithmIdentifier; KeyBitLength stays at its
            // default for other key object types.
            details.AlgorithmOID = node.Nodes[0].Nodes[0].GetObjectIdentifier().ToString();
            if (pkinfo.KeyObject is RSA rsa)
            {
                details.KeyBitLength = rsa.KeySize;
            }
            else if (pkinfo.KeyObject is ECDsa ec)
            {
                details.KeyBitLength = ec.KeySize;
            }
            return details;
        }
    }
}
