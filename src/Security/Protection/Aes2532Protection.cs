using Common;
using Security.Exceptions;
using Security.Interfaces;
using System;
using System.IO;
using System.Security.Cryptography;

namespace Security.Protection
{
    /// <summary>
    /// Defines an AES-128-CBC encryption and SHA-256 message integrity code (ICV), both 128 bits wide.
    /// </summary>
    [ObjectFactory(SerializationTag.Aes2532)]
    public class Aes2532Protection :
        ProtectionBase,
        IProtocolProtection
    {
        /// <summary>
        /// A single Aes instance whose own Key is never set; the key and IV are passed to each
        /// CreateEncryptor/CreateDecryptor call.
        /// </summary>
        private readonly Aes _aes;
        private byte[] _key;
        /// <summary>
        /// This IV is used by the next Protect call only and is then cleared, so later calls draw a
        /// fresh random IV.
        /// </summary>
        private byte[] _nextiv;

        public Aes2532Protection()
        {
            _aes = Aes.Create();
            _aes.Mode = CipherMode.CBC;
            _aes.Padding = PaddingMode.PKCS7;
        }

        /// <summary>
        /// Returns the ratio of the protection method key size and one octet (byte).
        /// </summary>
        public override int KeyLength => _aes.KeySize >> 3;

        /// <summary>
        /// Returns the ratio of the protection method block size and one octet (byte).
        /// </summary>
        public override int BlockSize => _aes.BlockSize >> 3;

        /// <summary>
        /// Only the first 16 bytes of the 32-byte HMAC-SHA256 output are written and checked.
        /// </summary>
        public int TagSize => this.BlockSize;

        /// <summary>
        /// Sets the protection symmetric key.
        /// </summary>
        /// <param name="key">
        /// The protection key material as either a byte array or a key interface object.
        /// </param>
        public void SetKey(object key)
        {
            var bytes = this.GetKeyFromArgument(key);

            // derive 16 bytes key for AES-128
            //
            if (16 < bytes.Length)
            {
                // Keys longer than 16 bytes are cut to their first 16 bytes. Shorter keys are kept
                // as is, and the cipher decides whether their length is accepted.
                bytes = bytes.Extract(0, 16);
            }
            _key = bytes;
        }

        /// <summary>
        /// Sets an additional symmetric IV value.
        /// </summary>
        /// <param name="iv">
        /// A byte array containing an IV definition.
        /// </param>
        public void SetIV(byte[] iv)
        {
            _nextiv = iv;
        }

        /// <summary>
        /// Encrypts a single block (counter).
        /// </summary>
        /// <param name="counter">
        /// The plain block to encrypt.
        /// </param>
        /// <returns>
        /// The encrypted block.
        /// </returns>
        public byte[] EncryptBlock(byte[] counter)
        {
            if (counter.Length < this.BlockSize)
            {
                throw new ArgumentException("E2533-03: block size mismatch.");
            }
            var result = new byte[this.BlockSize];

            // With a zero IV and one block, CBC gives the plain block encryption. Bytes of counter
            // beyond BlockSize are ignored.
            using (var enc = _aes.CreateEncryptor(_key, new byte[this.BlockSize]))
            {
                enc.TransformBlock(counter, 0, this.BlockSize, result, 0);
            }
            return result;
        }

        public byte[] Protect(byte[] plain)
        {
            byte[] result;

            // The output layout is IV(16) | ciphertext | tag(16). For example, a 20-byte plaintext
            // pads to 32 bytes, giving 64 bytes in all.
            this._nextiv = this._nextiv ?? this.GenerateRandomIV();

            using (var stor = new MemoryStream() as Stream)
            {
                using (var enc = _aes.CreateEncryptor(_key, _nextiv))
                using (var hmac = new HMACSHA256(_key))
                {
                    // produce header fields:
                    // E(KEY,Nonce)
                    stor.Write(_nextiv);

                    // produce encrypted payload
                    stor.Write(enc.TransformFinalBlock(plain, 0, plain.Length));

                    // compute authentication tag & writeback
                    stor.Position = 0;
                    // The position is rewound so the tag covers both the IV and the ciphertext.
                    // Hashing leaves the stream at its end, so the tag is appended.
                    var ctag = hmac.ComputeHash(stor);

                    stor.Write(ctag, 0, this.TagSize);

                    result = (stor as MemoryStream).ToArray();
                }
            }
            this._nextiv = null;
            return result;
        }

        public byte[] UnProtect(byte[] enciphered)
        {
            byte[] result;

            // get IV and decryptor...
            var ciphiv = enciphered.Extract(0, this.BlockSize);

            using (var dec = _aes.CreateDecryptor(_key, ciphiv))
            using (var hmac = new HMACSHA256(_key))
            {
                // validate cryptogram...
                var valPayLoad = hmac.ComputeHash(enciphered, 0, enciphered.Length - this.TagSize);
                this.ValidateTag(enciphered, valPayLoad);

                // The ciphertext is the span between the leading 16-byte IV and the trailing
                // 16-byte tag.
                result = dec.TransformFinalBlock(enciphered, this.BlockSize, enciphered.Length - this.BlockSize - this.TagSize);
            }
            return result;
        }

        private void ValidateTag(byte[] buffer, byte[] ctag)
        {
            int offset;
            bool equal = true;
            int diff = 0;

            offset = buffer.Length - this.TagSize;

            // All tag bytes are always compared, so the loop length does not depend on where a
            // mismatch occurs.
            for (int index = 0; index < this.TagSize; index++)
            {
                diff |= buffer[offset + index] ^ ctag[index];
            }
            equal = diff == 0;

            if (!equal)
            {
                throw new ProtectionException("E2533-04: A2532 authentication tag error.");
            }
        }
    }
}
