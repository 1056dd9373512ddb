/*
 * Adapts an RSA key to the algorithm driver interface, using PKCS#1 v1.5 padding both for
 * encryption and for SHA-256 signatures.
 */
using BRIVOTEC.Security.Abstract;
using System.Security.Cryptography;

namespace BRIVOTEC.Security.Drivers
{
    internal class RSADriver :
        IAlgorithmDriver
    {
        public byte[] Decrypt(
            object key,
            byte[] content)
        {
            // The key must be an RSA instance. Decryption needs its private part, while encryption
            // needs only the public one.
            return ((RSA)key).Decrypt(content, RSAEncryptionPadding.Pkcs1);
        }

        public byte[] Encrypt(
            object key,
            byte[] content)
        {
            return ((RSA)key).Encrypt(content, RSAEncryptionPadding.Pkcs1);
        }

        public byte[] Sign(
            object key,
            byte[] content)
        {
            return ((RSA)key).SignData(content, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        public bool Verify(
            object key,
            byte[] content,
            byte[] signature)
        {
            return ((RSA)key).VerifyData(content, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
    }
}
