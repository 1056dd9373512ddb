/*
 * Opens keystores for an execution target and caches what it opens. Open checks access by keystore
 * kind, builds a colon-separated id and keeps one KeyStoreEntry per id, whose Open yields the
 * handle. CreateHandle builds handles either from a shared keystore container or from a
 * KeyStoreCollection created once per KeyStoreIdentifier. The collection cache is guarded by Lock
 * and the entry cache by a separate lock object. Dispose disposes the collections and drops them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUASADEX.Exceptions;
using Common;
using QUASADEX.Commands.Security;
using QUASADEX.Diagnostics;
using QUASADEX.Interfaces;
using QUASADEX.Extensions;
using QUASADEX.Security.Abstract;
using QUASADEX.Security.Implementation.Supervisor;
using QUASADEX.StereoTypes;
using Security;
using Security.Interfaces.KeyStores;
using KeyStoreIdentifier = QUASADEX.Security.Implementation.Supervisor.KeyStoreSupervisor00Abstract.KeyStoreIdentifier;
using KeyStoreLocator = QUASADEX.Commands.Security.KeyStoreLocator;

namespace QUASADEX.Security
{
    /// <summary>
    /// Implements a command factory supervisor for keystores.
    /// </summary>
    internal class KeyStoreSupervisor : KeyStoreSupervisor0Z, IKeyStoreSupervisor, IDisposable
    {
        /// <summary>
        /// Collection of all open keystore collections.
        /// </summary>
        private readonly Dictionary<KeyStoreIdentifier, IKeyStoreManager> _managers;

        /// <summary>
        /// Cache of all opened keystores (by name).
        /// </summary>
        private readonly Dictionary<string, KeyStoreEntry> _handles;

        // allow opens to queue...
        private object _lockobj = new object();

        public KeyStoreSupervisor(IExecutionTarget et) :
            base(et)
        {
            _managers = new Dictionary<KeyStoreIdentifier, IKeyStoreManager>();

            _handles = new Dictionary<string, KeyStoreEntry>();

            Trace("ctor");
        }


        public override StereoType GetKind() => new KeyStoreSupervisorStereoType();

        // ---------------------------------------------------------
        //  Implements IDisposable
        // ---------------------------------------------------------

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes of supervisor resources
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            lock (Lock)
            {
                // Clearing the collection cache means a later GetCollection validates and creates
                // a new collection. The entry cache is left as it is.
                foreach (var collection in _managers.Values)
                {
                    collection.Dispose();
                }

                _managers.Clear();
            }
        }

        public override IKeyStoreHandle Open(IExecutionContext ec, KeyStoreSpecifier kind, object location, string name)
        {
            // ValidateLocation turns the location into the path used in the id below.
            var path = ValidateLocation(location);

            // validate key-store access,
            // exclude Temporary and Collection:
            
            switch (kind)
            {
                // Temporary keystores need no access check. Collection keystores are checked per
                // path and name, and every other kind requires the caller to be in the
                // SupervisorAccess role.
                case TemporaryKeyStoreSpecifier _:
                    break;

                case CollectionKeyStoreSpecifier _:

                    ValidateCollectionAccess(ec, path, name);

                    break;

                default:

                    if (!ec.IsCallerInRole(typeof(SupervisorAccess)))
                    {
                        throw new CommandAccessDeniedException("E2076-05: key-store access denied.");
                    }

                    break;
            }

            // For a DeviceKeyStoreSpecifier with path p and name n, this gives
            // quasadex:DeviceKeyStoreSpecifier:p:n. Opens with equal kind, path and name therefore
            // reuse one cached entry.
            var id = new[] { "quasadex", kind.GetType().Name, path, name }.ToSeparatorList(":");

            var locator = new KeyStoreLocator()
            {
                Location = location,

                Kind = kind,

                Name = name
            };

            Trace("open " + id.Quote() + " ...");

            KeyStoreEntry entry;

            // The lock covers only the lookup and insertion. entry.Open runs outside it, so
            // waiting on one open does not keep other callers from reaching their entries.
            lock (_lockobj)
            {
                if (!_handles.TryGetValue(id, out entry))
                {
                    entry = new KeyStoreEntry(this, id, locator);

                    _handles.Add(id, entry);
                }
            }

            var handle = entry.Open();

            return handle;
        }

        /// <summary>
        /// Creates the keystore handle.
        /// </summary>
        /// <param name="locator"></param>
        /// <returns></returns>
        public IKeyStoreHandle CreateHandle(KeyStoreLocator locator)
        {
            // Collection keystores are opened through a shared container. Every other kind is
            // looked up by name in the collection for its kind and location, and ObjectFactory
            // builds the handle from the target, store and locator.
            switch (locator.Kind)
            {
                case CollectionKeyStoreSpecifier _:

                    return GetCollectionContainer(locator);

                default:

                    var store = GetCollection(new KeyStoreIdentifier(locator)).Lookup(locator.Name, true);

                    return ObjectFactory.CreateInstance<IKeyStoreHandle>(Target, store, locator);
            }
        }

        public override IKeyStoreManager GetCollection(IExecutionContext ec, KeyStoreSpecifier qualifier, object location)
        {
            // Shares the collection cache that CreateHandle uses.
            return GetCollection(new KeyStoreIdentifier(qualifier, location));
        }

        /// <summary>
        /// Obtains a collection for the specified qualifier.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private IKeyStoreManager GetCollection(KeyStoreIdentifier id)
        {
            IKeyStoreManager collection;

            lock (Lock)
            {
                // The first request for an id validates its parameters and creates the collection,
                // and later requests for that id get the same instance. If validation throws,
                // nothing is cached.
                if (!_managers.TryGetValue(id, out collection))
                {
                    var ks = ValidateKeyStoreParameters(id);

                    collection = new KeyStoreCollection(ks);

                    _managers.Add(id, collection);
                }
            }

            return collection;
        }

        /// <summary>
        /// Obtains keystore container (opens it if necessary).
        /// </summary>
        /// <param name="locator"></param>
        /// <returns></returns>
        private IKeyStoreHandle GetCollectionContainer(KeyStoreLocator locator)
        {
            var q = new KeyStoreCollectionSpecifier();

            q.Argument = locator.Location;

            // Finds the container by querying the asset sharing manager with the location as
            // argument. The first container handle found is used, and finding none raises
            // ArgumentException.
            var collection = Target.GetAssetSharingManager().QueryObject(q, Target).OfType<IKeyStoreContainerHandle>().FirstOrDefault();

            if (collection == null)
            {
                throw new ArgumentException("E2173-17: key-store container " + locator.Location + " was not found.");
            }

            return collection.OpenStore(locator.Name);
        }
    }
}
