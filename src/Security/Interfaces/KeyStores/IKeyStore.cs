using System;

namespace Security.Interfaces.KeyStores
{
    /// <summary>
    /// A key store as its users hold it: it creates, loads and exports keys, calculates secrets,
    /// keeps key attributes and offers its further services through GetService.
    /// </summary>
    public interface IKeyStore : IServiceProvider, IDisposable, IKeyStoreSecret, IKeyStoreLoad, IKeyStoreAttributes, IKeyStoreInfo
    {
        /// <summary>
        /// Exports the public part of the key in the store's own encoding.
        /// </summary>
        byte[] Export(Key key);
    }
}
