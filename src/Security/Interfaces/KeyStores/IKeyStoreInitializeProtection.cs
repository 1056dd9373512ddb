/*
 * Lets a key store be given an ISecurityProtocolProtection object.
 */
using static Security.Interfaces.KeyStores.IKeyStoreService;

namespace Security.Interfaces.KeyStores
{
    public interface IKeyStoreInitializeProtection
    {
        void SetProtection(ISecurityProtocolProtection protection);
    }
}
