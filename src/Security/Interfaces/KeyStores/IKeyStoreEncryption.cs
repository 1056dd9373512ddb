/*
 * Key-store service that encrypts one key under another into two byte arrays and recovers a key
 * from such arrays.
 */
using System;
using static Security.Interfaces.KeyStores.IKeyStoreService;

namespace Security.Interfaces.KeyStores
{
    public interface IKeyStoreEncryption : IKeyStoreService
    {
        void EncryptKey(Key x, Key a, out Byte[] r, out Byte[] c);
        Key DecryptKey(Key a, Byte[] r, Byte[] c);
    } // IKeyStoreEncryption
} // Security.Interfaces.KeyStores
