using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;
using Security.Exceptions;
using Security.Interfaces;
using Security.Interfaces.KeyStores;
using Security.KeyStores;
using Security.Methods.Passwords;

namespace Security
{
    /// <summary>
    /// The key stores of one kind at one location, each opened by its label: the collection's
    /// parameters (configuration, path, protection) are those of every store in it, the label is
    /// the store's own. An opened store stays loaded until it is unloaded or the collection is
    /// disposed.
    /// </summary>
    public class KeyStoreCollection : IKeyStoreManager
    {
        private readonly KeyStoreParameters _parameters;

        private readonly Dictionary<string, IKeyStoreProvider> _stores;

        public KeyStoreCollection(KeyStoreParameters parameters)
        {
            _parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
            _stores = new Dictionary<string, IKeyStoreProvider>();
        }

        public override string ToString()
        {
            return "KeyStoreCollection(" + _parameters.Configuration.Name + (_parameters.Path != null ? ", " + _parameters.Path : "") + ")";
        }

        /// <summary>
        /// Gives the loaded store of the label, else opens it from the collection's storage. A
        /// store not yet in the storage is made only when <paramref name="create"/> is set; a
        /// password protects the store's private keys (a string is derived into a key).
        /// </summary>
        public IKeyStoreProvider Lookup(string label, bool create, object password = null)
        {
            lock (_stores)
            {
                if (!_stores.TryGetValue(label, out var store))
                {
                    if (!create && !Exists(label))
                        throw new KeyStoreLabelException("E3318-21: key store " + label.Quote() + " was not found in [" + this + "].");

                    var parameters = _parameters.Clone();
                    parameters.Label = label;
                    if (password != null)
                        parameters.ProtectionFactory = password as IProtectionFactory ?? new PlainTextPasswordDerivedKey(password.ToString());

                    store = (IKeyStoreProvider)new KeyStoreFactory().CreateKeyStore(parameters);
                    _stores.Add(label, store);
                }

                return store;
            }
        }

        /// <summary>
        /// Removes a loaded store from the collection and disposes it.
        /// </summary>
        public void Unload(IKeyStoreProvider store)
        {
            lock (_stores)
            {
                var entry = _stores.FirstOrDefault(e => ReferenceEquals(e.Value, store));
                if (entry.Value == null) throw new ArgumentException("E3318-23: key store [" + store + "] is not loaded in [" + this + "].");

                _stores.Remove(entry.Key);
            }

            store.Dispose();
        }

        public void Dispose()
        {
            List<IKeyStoreProvider> stores;
            lock (_stores)
            {
                stores = _stores.Values.ToList();
                _stores.Clear();
            }

            foreach (var store in stores)
            {
                store.Dispose();
            }
        }

        /// <summary>
        /// A store of a persistent kind exists when its catalog folder (named by the label) stands
        /// at the collection's location; a temporary store exists only while loaded.
        /// </summary>
        private bool Exists(string label)
        {
            if (_parameters.Configuration.IsTemporary || _parameters.Path == null)
                return false;

            var location = Uri.TryCreate(_parameters.Path, UriKind.Absolute, out var uri) && uri.IsFile ? uri.LocalPath : _parameters.Path;
            return Directory.Exists(Path.Combine(location, label));
        }
    }
}
