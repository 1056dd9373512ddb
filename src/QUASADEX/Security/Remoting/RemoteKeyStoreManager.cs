namespace QUASADEX.Security.Remoting
{
    using QUASADEX.Commands.Security.Remoting;
    using QUASADEX.Exceptions;
    using QUASADEX.Extensions;
    using Common;
    using global::Security;
    using System;
    using System.Linq;
    using System.Collections.Generic;

    /// <summary>
    /// Creates a provider from a remote reference on demand, either from the container or directly.
    /// </summary>
    /// <remarks>
    /// This functions mostly as a caching mechanism.  It accepts the generic interface in order to
    /// be compatible with other providers, such as the ProviderManager in local execution tests.
    /// </remarks>
    internal class RemoteKeyStoreManager : IKeyStoreManager
    {
        /// <summary>
        /// The execution target that handles remoting.
        /// </summary>
        private readonly IExecutionTarget _remote;

        /// <summary>
        /// The container that holds the remote key-stores.
        /// </summary>
        private readonly string _container;

        /// <summary>
        /// A lookup table for remote key-store references which is used to open the key-store when it is first required.
        /// </summary>
        private readonly Dictionary<string, Entry> _cache;

        /// <summary>
        /// Gets the execution target that represents the key-store manager's remote endpoint.
        /// </summary>
        protected IExecutionTarget Remote => _remote;

        /// <summary>
        /// The initializing constructor.
        /// </summary>
        /// <param name="remote">
        /// The remote execution target that provides access to key-stores.
        /// </param>
        /// <param name="container">
        /// The container that holds the remote key-stores.
        /// </param>
        public RemoteKeyStoreManager(IExecutionTarget remote, string container)
        {
            _remote = remote;
            _container = container;
            _cache = new Dictionary<string, Entry>();
        }

        /// <summary>
        /// Converts this object into a partial string.
        /// </summary>
        /// <returns>
        /// Returns the result of this object as a string.
        /// </returns>
        public override string ToString()
        {
            return "RKSM(" + _container + ")";
        }

        /// <summary>
        /// Disposes the remote key-store provider.
        /// </summary>
        public void Dispose()
        {
            // Collect the handles under the lock but close them outside it, so the remote close
            // call never runs while other callers are blocked on the cache.
            List<RemoteKeyStoreReference> handles;
            lock (_cache)
            {
                // Only entries whose lazy provider was created have a provider to ask for a
                // handle; reading KeyStore on an uncreated entry would open a store just to close
                // it.
                handles = _cache.Values
                    .Where(e => e.WasCreated)
                    .Select(e => e.KeyStore.Handle)
                    .ToList();
                _cache.Clear();
            }
            // A failed close is logged as a warning rather than thrown, so Dispose completes even
            // when the remote endpoint cannot be reached.
            try
            {
                Disconnect(handles);
            }
            catch (Exception ex)
            {
                Log.CreateWarning()
                    .WithHeader("E2173-41: RKS manager failed to close handles [" + ex.GetType().Name + "]:")
                    .WithExceptionData(ex)
                    .Submit();
            }
        }

        /// <summary>
        /// Queries the remote store for a handle which should correspond to the label.
        /// </summary>
        /// <param name="label">
        /// The key-store label.
        /// </param>
        /// <param name="create">
        /// True to create the key-store if it doesn't exist.
        /// </param>
        /// <param name="password">
        /// The password for the key-store, or null to specify no such thing.
        /// </param>
        /// <returns>
        /// The key-store for the label.
        /// </returns>
        public IKeyStoreProvider Lookup(string label, bool create, object password = null)
        {
            IKeyStoreProvider keystore;
            Entry entry;
            lock (_cache)
            {
                // The first call for a label fixes its create flag; later lookups for the same
                // label reuse the entry and their create flag is not consulted.
                if (!_cache.TryGetValue(label, out entry))
                {
                    // The entry only holds a factory, so no provider is built while the cache lock
                    // is held.
                    entry = new Entry(() => Connect(label, create));
                    _cache.Add(label, entry);
                }
            }

            // Touching KeyStore outside the lock runs the factory once per entry, as Lazy defaults
            // to thread-safe execution-and-publication mode.
            keystore = entry.KeyStore;
            return keystore;
        }

        /// <summary>
        /// Removes a key-store from the key-store manager.
        /// </summary>
        /// <param name="store">
        /// The key-store to remove.
        /// </param>
        /// <remarks>
        /// This should never be used for a proxy pointing to a remote handle since the manager is
        /// responsible for resource management on remote endpoint.
        /// </remarks>
        public void Unload(IKeyStoreProvider store)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Attempts to acquire a remote handle to a key-store.
        /// </summary>
        /// <returns>
        /// The key-store handle.
        /// </returns>
        public RemoteKeyStoreReference AcquireHandle(string label, bool create)
        {
            var open = new RemoteKeyStoreOpenCommand();
            open.Label = label;
            open.CreateIf = create;
            open.Container = _container;
            // A null result is turned into an exception below, so callers always get a usable
            // handle or a RemoteKeyStoreException.
            _remote.ExecuteExtract<RemoteKeyStoreReference>(out var result, open);

            if (result == null)
            {
                throw new RemoteKeyStoreException("E2958-14: remote key store handle was not acquired.");
            }
            return result;
        }

        /// <summary>
        /// Creates the remote key-store for the label.
        /// </summary>
        /// <param name="label">
        /// The label of the key-store to open.
        /// </param>
        /// <param name="create">
        /// Whether to create the key-store if it does not already exist.
        /// </param>
        /// <returns>
        /// Returns the remote key-store as a provider.
        /// </returns>
        private RemoteKeyStoreProvider Connect(string label, bool create)
        {
            var keystore = new RemoteKeyStoreProvider(this, _remote, label, create);
            return keystore;
        }

        /// <summary>
        /// Closes the handles contained in the collection.
        /// </summary>
        /// <param name="handles">
        /// The handles to close.
        /// </param>
        private void Disconnect(IEnumerable<RemoteKeyStoreReference> handles)
        {
            // All handles go out in one close command, so a single failure is reported once for
            // the whole batch.
            _remote.Execute(
                new RemoteKeyStoreCloseCommand
                {
                    Handles = handles.ToArray()
                });
        }

        /// <summary>
        /// Stores the information about a key-store.
        /// </summary>
        private class Entry
        {
            /// <summary>
            /// The lazy store that invokes the factory.
            /// </summary>
            private readonly Lazy<RemoteKeyStoreProvider> _lazy;

            /// <summary>
            /// Gets the key-store provider wrapper.
            /// </summary>
            public RemoteKeyStoreProvider KeyStore => _lazy.Value;

            /// <summary>
            /// Whether the store was created as informed by the lazy member.
            /// </summary>
            public bool WasCreated => _lazy.IsValueCreated;

            /// <summary>
            /// The initializing constructor.
            /// </summary>
            /// <param name="factory">
            /// The value factory.
            /// </param>
            public Entry(Func<RemoteKeyStoreProvider> factory)
            {
                // The default Lazy constructor makes initialization thread-safe, so concurrent
                // lookups for one label share a single provider.
                _lazy = new Lazy<RemoteKeyStoreProvider>(factory);
            }
        }
    }
}
