/*
 * Key-store service that describes its state as a debug string.
 */
using static Security.Interfaces.KeyStores.IKeyStoreService;

namespace Security.Interfaces.KeyStores
{
    public interface IKeyStoreDiagnostics : IKeyStoreService
    {
        string ToDebugString();
    } // IKeyStoreDiagnostics
} // Security.Interfaces.KeyStores
