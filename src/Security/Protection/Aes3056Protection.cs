using Common;
using Security.Exceptions;
using Security.Interfaces;
using System;
using System.IO;
using System.Security.Cryptography;

namespace Security.Protection
{
    /// <summary>
    /// Provides an AES-128-CBC / AES-128-ECB symmetric cipher variant.
    /// </summary>
    public class Aes3056Protection :
        ProtectionBase,
        IProtocolProtection
    {
        private byte[] _iv;
        private byte[] _key;
        private Lazy<Aes> _ecb;
        private Lazy<Aes> _cbc;

        #region Property interface...

        /// <summary>
        /// Returns the ratio of the protection method block size and one octet (byte).
        /// </summary>
        public override int BlockSize => 0x10;

        /// <summary>
        /// Returns the ratio of the protection method key size and one octet (byte).
        /// </summary>
        public override int KeyLength => 0x10;

        protected Aes ECB => _ecb.Value;

        protected Aes CBC => _cbc.Value;

        #endregion Property interface...

        #region Virtual Constructors & Destructors...

        /// <summary>
        /// Initializes a new instance of the Aes3056Protection class.
        /// </summary>
        public Aes3056Protection()
        {
            this.Reset();
        }

        #endregion Virtual Constructors & Destructors...

        #region Methods - overrides

        /// <summary>
        /// Supports debugging at runtime providing descriptive information about protocol.
        /// </summary>
        /// <returns>
        /// The string that identifies the protection type and its key.
        /// </returns>
        public override string ToString()
        {
            return $"{GetType().Name}({DigestFormatter.To7String(_key)})";
        }

        #endregion Methods - overrides

        #region Methods

        private void Trace(string message)
        {
            Log.Debug("[{0,-30}] {1}", this, message);
        }

        private void Reset()
        {
            _ecb = new Lazy<Aes>(CreateECB);
            _cbc = new Lazy<Aes>(CreateCBC);
        }

        private void EnsureKey()
        {
            if (_key == null)
            {
                throw new ProtectionException($"E3056-02: protection [{this}] key required.");
            }
        }

        public void SetIV(byte[] iv)
        {
            _iv = iv;
        }

        public void SetKey(object key)
        {
            var bytes = this.GetKeyFromArgument(key);

            // derive 16 bytes key for AES-128
            //
            if (16 < bytes.Length)
            {
                bytes = bytes.Extract(0, 16);
            }

            if (_key != null)
            {
                Log.Restraint("R3224-16: [{0}] key is being replaced!", this);
            }

            _key = bytes;

            this.Reset();
        }

        private Aes CreateCBC()
        {
            this.EnsureKey();

            Aes aes = Aes.Create();

            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            return aes;
        }

        private Aes CreateECB()
        {
            this.EnsureKey();

            Aes aes = Aes.Create();

            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.None;
            aes.Key = _key;

            return aes;
        }

        /// <summary>
        /// Encrypts a 128bit counter (plain).
        /// </summary>
        /// <param name="counter">
        /// The plain payload to protect.
        /// </param>
        /// <returns>
        /// The transformed (or wrapped) byte array.
        /// </returns>
        public byte[] EncryptBlock(byte[] counter)
        {
            using (var enc = this.ECB.CreateEncryptor())
            {
                return enc.TransformFinalBlock(counter, 0, counter.Length);
            }
        }

        public byte[] DecryptBlock(byte[] counter)
        {
            using (var enc = this.ECB.CreateDecryptor())
            {
                return enc.TransformFinalBlock(counter, 0, counter.Length);
            }
        }

        public byte[] Protect(byte[] plain)
        {
            byte[] result;
            var iv = _iv ?? this.GenerateRandomIV();

            var sha = this.ComputeAuthenticationTag(this.DeriveSecretIV(iv), plain);

            using (var stor = new MemoryStream() as Stream)
            {
                using (var enc = this.CBC.CreateEncryptor(_key, iv))
                using (var crs = new CryptoStream(stor as Stream, enc, CryptoStreamMode.Write))
                {
                    // produce header fields:
                    // E(KEY,Nonce)
                    stor.Write(iv);

                    // produce encrypted payload
                    crs.Write(plain, 0, plain.Length);

                    // produce encrypted hash
                    crs.Write(sha);
                }

                result = (stor as MemoryStream).ToArray();
            }
            _iv = null;

            return result;
        }

        public byte[] UnProtect(byte[] enciphered)
        {
            // 1. validate cryptogram
            var iv = enciphered.Extract(0, 0x10);
            var secret = DeriveSecretIV(iv);
            byte[] result;

            using (var stor = new MemoryStream() as Stream)
            using (var dec = CBC.CreateDecryptor(_key, iv))
            using (var crs = new CryptoStream(stor, dec, CryptoStreamMode.Write))
            {
                // produce decrypted payload
                crs.Write(enciphered, 16, enciphered.Length - 16);
                crs.FlushFinalBlock();

                // read hash block
                var cta = new byte[0x10];

                (stor as MemoryStream).Position = stor.Length - 16;
                (stor as MemoryStream).Read(cta, 0, 16);

                (stor as MemoryStream).SetLength(stor.Length - 16);
                result = (stor as MemoryStream).ToArray();

                // validate hash
                if (ByteArrayComparer.CompareS(ComputeAuthenticationTag(secret, result), cta) != 0)
                {
                    throw new ProtectionException("E3056-01: protection authentication-tag mismatch.");
                }
            }

            return result;
        }

        private byte[] DeriveSecretIV(byte[] iv0)
        {
            return EncryptBlock(iv0);
        }

        private byte[] ComputeAuthenticationTag(byte[] secret, byte[] plain)
        {
            // keyed hash of the payload under E(KEY,IV), so a changed payload changes the tag
            using (var hmac = new HMACSHA256(secret))
            {
                return hmac.ComputeHash(plain).Extract(0, 0x10);
            }
        }

        #endregion Methods
    }
}
