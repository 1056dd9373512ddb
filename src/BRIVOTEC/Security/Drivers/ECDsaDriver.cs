/*
 * Adapts an ECDsa key to the algorithm driver interface. Signing and verification hash with
 * SHA-256, and encryption and decryption always throw NotSupportedException.
 */
using BRIVOTEC.Security.Abstract;
using System;
using System.Security.Cryptography;

namespace BRIVOTEC.Security.Drivers
{
    internal class ECDsaDriver :
        IAlgorithmDriver
    {
        public byte[] Decrypt(
            object key,
            byte[] content)
        {
            throw new NotSupportedException("E5198-20: ECDSA does not support decryption.");
        }

        public byte[] Encrypt(
            object key,
            byte[] content)
        {
            throw new NotSupportedException("E5198-20: ECDSA does not support encryption.");
        }

        public byte[] Sign(
            object key,
            byte[] content)
        {
            // The key must be an ECDsa instance; any other object fails the cast.
            return ((ECDsa)key).SignData(content, HashAlgorithmName.SHA256);
        }

        public bool Verify(
            object key,
            byte[] content,
            byte[] signature)
        {
            return ((ECDsa)key).VerifyData(content, signature, HashAlgorithmName.SHA256);
        }
    }
}
