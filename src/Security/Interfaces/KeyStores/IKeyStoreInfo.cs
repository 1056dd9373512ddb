/*
 * Key-store service listing key information for all keys or one key, and finding keys that carry a
 * given attribute.
 */
using static Security.Interfaces.KeyStores.IKeyStoreService;

namespace Security.Interfaces.KeyStores
{
    public interface IKeyStoreInfo : IKeyStoreService
    {
        KeyInfo[] GetKeyInfos();
        KeyInfo GetKeyInfo(Key key);
        Key[] GetKeysWithAttribute(KeyAttribute attr);
    } // IKeyStoreInfo
} // Security.Interfaces.KeyStores
