/*
 * Key-store service that reads and writes a key's attributes as raw byte arrays.
 */
using System;
using static Security.Interfaces.KeyStores.IKeyStoreService;

namespace Security.Interfaces.KeyStores
{
    public interface IKeyStoreAttributes : IKeyStoreService
    {
        Byte[] GetKeyAttribute(Key key, KeyAttribute attr);
        void SetKeyAttribute(Key key, KeyAttribute attr, Byte[] value);
    }
}
