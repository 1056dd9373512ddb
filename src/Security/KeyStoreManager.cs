using Common;
using Security.Interfaces;
using Security.Interfaces.KeyStores;
using System;

namespace Security
{
    public interface IKeyStoreManager : IDisposable
    {
        /// <summary>
        /// Finds a store by label. The create flag and the optional password govern opening a store
        /// that does not yet exist.
        /// </summary>
        IKeyStoreProvider Lookup(string label, bool create, object password = null);
        void Unload(IKeyStoreProvider store);
    }

    /// <summary>
    /// A store exposes its capabilities as services through IServiceProvider.
    /// </summary>
    public interface IKeyStoreProvider : IServiceProvider, IDisposable
    {
        string Label { get; }
    }

    /// <summary>
    /// Abstract interface for a static encryption key source.
    /// </summary>
    public interface ISecurityKeySource
    {
        /// <summary>
        /// Grants key for encryption to the given principal through the given principal's associated access method.
        /// </summary>
        /// <param name="principal"></param>
        /// <param name="method"></param>
        void GrantEncryptionKey(ISecurityPrincipal principal, AccessMethod method);
    } // ISecurityKeySource

    /// <summary>
    /// Attributed so the factory can be obtained through the object factory mechanism.
    /// </summary>
    [ObjectFactory]
    public interface ISecurityKeySourceFactory
    {
        ISecurityKeySource CreateStaticEncryptionKeySource(ISecurityPrincipal principal, System.IO.Stream content);
    }
}
