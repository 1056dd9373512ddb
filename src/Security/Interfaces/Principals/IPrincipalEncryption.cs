/*
 * Key operations for a principal. Creating, wrapping, unwrapping and duplicating keys each carry
 * the key as an r/c byte pair, and signing and verifying a message use an r/s pair.
 */
using Security.Authentication;

namespace Security.Interfaces.Principals
{
    public interface IPrincipalEncryption
    {
        /// <summary>
        /// Crea una nueva clave simétrica
        /// </summary>
        void CreateSymmetricKey(out byte[] r, out byte[] c, out byte[] keycheck);

        /// <summary>
        /// Crea una nueva clave de firma
        /// </summary>
        void CreateSignatureKey(out byte[] r, out byte[] c, out byte[] publickey);

        byte[] CreateKeyCryptogram(Key tobencrypted, Key recipient, out byte[] r, out byte[] c);

        Key DecryptEncryptionContextSecret(byte[] r, byte[] c, out byte[] keycheck, out byte[] enckey);

        void DuplicateSymmetricKey(Key secret, Key recipientkey, out byte[] r, out byte[] c);

        void CalculateSignature(Key secret, Key signer, byte[] m, out byte[] r, out byte[] s);

        /// <summary>
        /// Takes the r and s that CalculateSignature produced for the same secret, signer and
        /// message.
        /// </summary>
        bool VerifySignature(Key secret, Key signer, byte[] m, byte[] r, byte[] s);
    }
}
