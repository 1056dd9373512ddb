/*
 * Tracks change-set stores by string key in _stores; each binding creates its store lazily and
 * maps path strings to synchronizers. A ConnectStoreEvent creates at most one synchronizer per
 * store and path, and starts its collection. Store bindings come from direct registration or from
 * interchanges.
 */
namespace DORLERIA.Namespaces.Implementation
{
    using DORLERIA.Extensions;
    using Changes;
    using Common;
    using Interfaces;
    using Namespaces;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public abstract class Namespace12ChangeStores : Namespace11Synchronizers, INamespaceChangeSetStores
    {
        public Namespace12ChangeStores()
        {
            _stores = new Dictionary<System.String, ChangeSetStoreBinding>();

            AddHandler<ConnectStoreEvent>(ProcessConnectStore);
        }

        public void AddChangeSetStore(IChangeSetStore store)
        {
            GetStoreBinding(store);
        }

        protected bool IsStoreSynchronized(string key, IEnumerable<string> path)
        {
            lock (_stores)
            {
                if (_stores.TryGetValue(key, out var bind))
                {
                    // The path is matched through the same ToPath string used as the Synchronizers
                    // key.
                    return bind.Synchronizers.ContainsKey(path.ToPath());
                }
                else
                {
                    return false;
                }
            }
        }

        private void ProcessConnectStore(ConnectStoreEvent e)
        {
            // Connection is accepted only in states that accept attributes, and an Initial
            // namespace first moves to Loading. In any other state the event is reported as
            // unhandled.
            if (State is IAcceptAttributes)
            {
                if (State is Initial) SetState(new Loading());

                ConnectStoreSynchronous(e);
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ConnectStoreSynchronous(ConnectStoreEvent e)
        {
            ValidateEventProcessing(true);

            try
            {
                var storeb = GetStoreBinding(e.Store);
                var lp = e.Path.ToPath();

                // An existing synchronizer for this store and path means the event is ignored, so
                // repeated connect events for the same pair are harmless.
                if (!storeb.Synchronizers.TryGetValue(lp, out var c))
                {
                    c = CreateSynchronizer(e.Path, e.Store, e.Interchange, e.Name);
                    storeb.Synchronizers.Add(lp, c);
                    Trace(ShowSynchronization, "M3584-25: binding " + storeb.Store.Location.Quote() + " synchronizer " + (lp.Any() ? lp.Quote() : "root") + " starting ...");
                    c.Collection.Start();
                }
            }
            catch (System.Exception ex)
            {
                // Any failure while binding or starting is queued as an ErrorEvent instead of
                // escaping the handler.
                QueueEvent(new ErrorEvent(ex));
            }
        }

        /// <summary>
        /// Returns the binding for a key, creating it under the lock on first use. A later call
        /// with the same key ignores its factory: a different store that shares a Location keeps
        /// the first store.
        /// </summary>
        protected ChangeSetStoreBinding GetStoreBinding(string key, Func<IChangeSetStore> factory)
        {
            var f = false;

            ChangeSetStoreBinding binding;

            lock (_stores)
            {
                if (!_stores.TryGetValue(key, out binding))
                {
                    binding = new ChangeSetStoreBinding(factory);

                    // The message is built whether tracing is shown or not, so reading
                    // binding.Store here runs the factory while _stores is locked.
                    Trace(ShowSynchronization, "M3584-24: binding " + binding.Store.Location.Quote() + " created.");

                    _stores.Add(key, binding);

                    f = true;
                }
            }

            if (f)
            {
                // Reported outside the lock, and only for a newly created binding.
                ReportChangeSetStoreCreated(binding.Store);
            }

            return binding;
        }

        protected ChangeSetStoreBinding GetStoreBinding(IChangeSetStore store)
        {
            var key = store.Location;
            return GetStoreBinding(key, () => store);
        }

        private void ReportChangeSetStoreCreated(IChangeSetStore store)
        {
        }

        /// <summary>
        /// Pairs one lazily created store with the synchronizers attached to it, keyed by path
        /// string.
        /// </summary>
        protected class ChangeSetStoreBinding
        {
            public Dictionary<String, ISynchronizer> Synchronizers { get; }
            public IChangeSetStore Store { get => _store.Value; }

            private readonly Lazy<IChangeSetStore> _store;

            public ChangeSetStoreBinding(Func<IChangeSetStore> factory)
            {
                _store = new Lazy<IChangeSetStore>(factory);
                Synchronizers = new Dictionary<String, ISynchronizer>();
            }
        }

        /// <summary>
        /// Keys are a store's Location or, for interchanges, its location plus the base-32 anchor.
        /// </summary>
        private readonly Dictionary<String, ChangeSetStoreBinding> _stores;
    }
}
