/*
 * Lets a key store be given a remote location as a URI string.
 */
using static Security.Interfaces.KeyStores.IKeyStoreService;

namespace Security.Interfaces.KeyStores
{
    public interface IKeyStoreInitializeRemoteLocation
    {
        void SetRemoteLocation(string uri);
    } // IKeyStoreInitializeRemoteLocation
}
