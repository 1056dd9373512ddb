/*
 * PERFORMS RSA ENCRYPTION, DECRYPTION, SIGNING AND VERIFICATION. EACH METHOD CASTS THE KEY OBJECT
 * TO RSA, SO ANY OTHER KEY TYPE FAILS WITH AN INVALID CAST. ALL FOUR USE PKCS#1 V1.5 PADDING, AND
 * SIGNING AND VERIFYING HASH WITH SHA-256.
 */
namespace BRIVOTEC.Security.Drivers {
    using System.Security.Cryptography;
    using Abstract;

    class RSADriver :
        IAlgorithmDriver {
        public byte[] Decrypt(object key, byte[] content) {
            return ((RSA)key).Decrypt(content, RSAEncryptionPadding.Pkcs1);
        }

        public byte[] Encrypt(object key, byte[] content) {
            return ((RSA)key).Encrypt(content, RSAEncryptionPadding.Pkcs1);
        }

        public byte[] Sign(object key, byte[] content) {
            return ((RSA) key).SignData(
                content,
                HashAlgorithmName.SHA256,
                RSASignaturePadding.Pkcs1);
        }

        /// <summary>
        /// A SIGNATURE THAT DOES NOT MATCH MAKES THIS RETURN FALSE RATHER THAN THROW.
        /// </summary>
        public bool Verify(object key, byte[] content, byte[] signature) {
            return ((RSA) key).VerifyData(
                content,
                signature,
                HashAlgorithmName.SHA256,
                RSASignaturePadding.Pkcs1);
        }
    }
}
