/*
 * Wraps symmetric key material for a collection, either freshly generated or loaded from a
 * cryptogram or raw bytes, and exposes it through two interfaces. Every instance comes from a
 * static factory that hands a CryptogramContent to the private constructor, and all members then
 * read key bytes from that one object.
 */
using DORLERIA.Publications;
using DORLERIA.Security.Data;
using Common;
using Security.Interfaces;
using System;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography;
using System.Text;

namespace DORLERIA.Security.Collections
{
    class CollectionProtectionKey : ICollectionProtectionKey, ISymmetricKeyHandle
    {
        private CollectionProtectionKey(CryptogramContent cryptogram)
        {
            // A null cryptogram is rejected, but null key material inside it is not checked.
            _cryptogram = cryptogram ?? throw new ArgumentNullException("cryptogram");
        }
        
        public static CollectionProtectionKey
                        CreateNew()
        {
            CryptogramContent
                        cryptogram = new CryptogramContent() { Algorithm = DefaultProtectionAlgorithm,
                                                               KeyMaterial = new byte[32] };

                // Fills the 32-byte array in place, so a new key is 256 random bits.
                RandomNumberGenerator.Create().GetBytes(cryptogram.KeyMaterial);

            return new CollectionProtectionKey(cryptogram);
        }

        public static CollectionProtectionKey 
                        Load(CryptogramContent cryptogram)
        {
            return new CollectionProtectionKey(cryptogram);
        }
        public static CollectionProtectionKey 
                        Load(byte[] keymaterial)
        {
            // Algorithm stays null here; ProtectionAlgorithm reports the default name whatever the
            // cryptogram holds.
            return new CollectionProtectionKey(new CryptogramContent() { KeyMaterial = keymaterial });
        }
        private readonly CryptogramContent
                        _cryptogram;

        byte[]          ISymmetricKeyHandle.GetKey() => GetKeyMaterial();

        public string   ProtectionAlgorithm         => DefaultProtectionAlgorithm;
        
        public DateTime PublicationTime             { get; }

        /// <summary>
        /// Computed afresh on every access from the current key bytes; nothing is cached.
        /// </summary>
        public string   KeyIdentifier               => _keymaterial.ToSHA256().ToSHA1().ToBase32();

        #region Statics
        public static string
                        DefaultProtectionAlgorithm  => "Aes3424Protection";
        #endregion
        #region Utilities
        /// <summary>
        /// Returns the cryptogram's own array, not a copy, so a caller that writes to it changes
        /// this key and its identifier.
        /// </summary>
        internal byte[] GetKeyMaterial()            => _keymaterial;

        private byte[]  _keymaterial                => _cryptogram.KeyMaterial;

        #endregion
    }
}
