/*
 * Caches one information entry per key for a single principal handle and answers inquiries against
 * those entries. An inquiry on a fresh entry completes at once. On an expired entry it waits in
 * that entry's queue, and only the first waiter queues a catalog request on the event machine,
 * which hands the query to the scheduler at lowest priority. Waiters are released when the entry
 * raises OnCompleted, and the query outcome returns as a response event that only logs failures.
 * Invalidation marks cached entries stale and re-queries common-name entries synchronously.
 */
using QUASADEX.Extensions;
using QUASADEX.Identity.Abstract;
using QUASADEX.Identity.Information;
using QUASADEX.Interfaces;
using Common;
using Scheduling;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace QUASADEX.Identity
{
    internal class IdentityInformationManager
    {
        /// <summary>
        /// Empty object passed to the event machine as its starting state.
        /// </summary>
        protected class Initial
        {
        };

        private class CatalogRequestEvent
        {
            public readonly CacheItem Item;

            public CatalogRequestEvent(CacheItem item)
            {
                Item = item;
            }
        }

        private class CatalogResponseEvent
        {
            public readonly CatalogRequestEvent Request;
            public readonly Exception Error;

            public CatalogResponseEvent(CatalogRequestEvent request, Exception error)
            {
                Request = request;
                Error = error;
            }
        }

        /// <summary>
        /// Pairs one cached entry with the inquiries waiting for it to refresh; the waiting queue
        /// is guarded by locking on itself.
        /// </summary>
        private class CacheItem
        {
            public InformationEntry Entry { get; }
            private readonly Queue<InformationInquiryEvent> _queue;

            public CacheItem(InformationEntry entry)
            {
                Entry = entry ?? throw new ArgumentNullException();

                _queue = new Queue<InformationInquiryEvent>();

                // Subscribing here is what releases every queued inquiry once the entry reports
                // completion.
                Entry.OnCompleted += OnEntryCompleted;
            }

            public bool Enqueue(InformationInquiryEvent e)
            {
                bool ff; // first time in the queue

                bool done = false;

                lock (_queue)
                {
                    if (Entry.IsExpired)
                    {
                        // ff is true only if the queue was empty before this add. With three
                        // inquiries on one expired entry, the first returns true and triggers one
                        // catalog request, while the other two return false and share the same
                        // refresh.
                        ff = _queue.Count == 0;

                        _queue.Enqueue(e);

                        done = true;
                    }
                    else
                    {
                        ff = false;
                    }
                }

                // Completion happens after the lock is released, so an inquiry's continuation
                // never runs while _queue is held.
                if (!done)
                {
                    // if the entry is not expired that means the entry
                    // was not requeried so we can answer the inquiry
                    // here.
                    Complete(e);
                }

                return ff;
            }

            private void OnEntryCompleted(object sender, EventArgs args)
            {
                InformationInquiryEvent[] evs;

                // Copying and clearing under the lock means inquiries arriving after this point
                // start a new batch, and their first member triggers a new request.
                lock (_queue)
                {
                    evs = _queue.ToArray();

                    _queue.Clear();
                }

                if (evs.Any())
                {
                    foreach (var e in evs)
                    {
                        Complete(e);
                    }
                }
            }

            private void Complete(InformationInquiryEvent e)
            {
                // Every inquiry receives the same shared entry object as its result.
                e.Result = Entry;
                e.Complete();
            }
        }

        //---------------------------------------------------------------------
        private readonly Dictionary<InformationKey,CacheItem> _infomap;
        private readonly Machine _machine;

        /// <summary>
        /// Forwards the event to the state machine and hands back the same instance so callers can
        /// keep it.
        /// </summary>
        protected E QueueEvent<E>(E e)
        {
            _machine.QueueEvent(e);
            return e;
        }

        protected void AddHandler<E>(Action<E> a)
        {
            _machine.AddHandler(a);
        }

        public IEnumerable<IInformationEntry> Entries { get { return GetEntries(); } }

        protected IPrincipalHandle Owner { get; set; }
        protected IExecutionTarget Target { get { return Owner.Target; } }

        //---------------------------------------------------------------------
        public IdentityInformationManager(IPrincipalHandle owner)
        {
            Owner = owner ?? throw new ArgumentNullException("owner");

            _infomap = new Dictionary<InformationKey, CacheItem>();

            _machine = new Machine(this);

            this.AddHandler<CatalogRequestEvent>(ProcessCatalogRequest);
            this.AddHandler<CatalogResponseEvent>(ProcessCatalogResponse);
        }

        //---------------------------------------------------------------------
        protected bool Verbose { get { return ClassTrace.IsTraceEnabled(GetType()); } }

        public override string ToString() => $"PIIM({Owner.ID.ToString()})";

        /// <summary>
        /// The Conditional attribute removes calls and their argument evaluation from non-DEBUG
        /// builds. In DEBUG builds, output still depends on tracing being enabled for the runtime
        /// type.
        /// </summary>
        [Conditional("DEBUG")]
        protected void Trace(string message, params object[] data)
        {
            if (!Verbose) return;

            Log.CreateDebug()
                .WithHeader("[{0,-30}] {1}", this, message)
                .WithData(data)
                .Submit();
        }

        protected void Warning(string message, params object[] data)
        {
            Log.CreateWarning()
                .WithHeader(message)
                .WithData(data)
                .Submit();
        }

        //---------------------------------------------------------------------
        private void ProcessCatalogRequest(CatalogRequestEvent e)
        {
            // Moves the catalog query off the machine's handler onto the scheduler at lowest
            // priority.
            Scheduler.QueueWork(() => CatalogQueryWork(e), Priority.Lowest);
        }

        private void ProcessCatalogResponse(CatalogResponseEvent e)
        {
            var error = e.Error;

            if (error != null)
            {
                Warning($"W3605-05: catalog inquiry error [{error.GetType().Name}].", error);
            }
        }

        private void CatalogQueryWork(CatalogRequestEvent e)
        {
            Exception error = null;

            // Each query gets its own context from the owner's target, and that context is
            // disposed when the query ends.
            using (var ec = Owner.Target.CreateContext())
            {
                try
                {
                    // The owner is passed as the callback only if it implements
                    // IInformationManagerCallback; otherwise null is passed. Exceptions are
                    // caught, so a response event is always queued.
                    bool r = new InformationCatalogQuery(ec, Owner, e.Item.Entry)
                        .WithCallback(Owner as IInformationManagerCallback)
                        .Execute();

                    Trace($"M4087-18: query [{e.Item.Entry.Key}] succeeded.");
                }
                catch (Exception x)
                {
                    Warning($"W4087-19: query [{e.Item.Entry.Key}] failed [{x.GetType().Name}]:", x);

                    error = x;
                }
            }

            // Queued on success and failure alike; the response handler only logs when Error is
            // set.
            QueueEvent(new CatalogResponseEvent(e, error));
        }

        //---------------------------------------------------------------------
        public InformationInquiryEvent BeginQuery(InformationInquiryEvent e)
        {
            // Passing true creates the item on first inquiry for a key, with its entry built by
            // InformationEntryFactory.
            CacheItem ce = GetEntry(e.Key, true);

            if (ce.Enqueue(e))
            {
                Trace($"M3606-17: query [{ce.Entry.Key}] ...");
                QueueEvent(new CatalogRequestEvent(ce));
            }

            return e;
        }

        public void InvalidateInformation(params object[] identifiers)
        {
            // Keys are built lazily as the loop runs, using a new factory for each identifier.
            var keys = identifiers
                .Select(e => new InformationKeyFactory().WithIdentifier(e).Result);

            foreach (var key in keys)
            {
                // Passing false means unknown keys are not created; GetEntry returns null for them
                // and they are skipped.
                var item = GetEntry(key, false);
                if (item != null)
                {
                    if (item.Entry.Invalidate())
                    {
                        Trace($"M3607-04: entry [{item.Entry}] invalidated.");

                        // Only when Invalidate reports a change and the key's class is or derives
                        // from PersonaCommonNameInformation is the entry re-queried at once, which
                        // blocks this call until the refresh completes.
                        if (typeof(StereoTypes.Information.PersonaCommonNameInformation).IsAssignableFrom( key.Class))
                        {
                            SynchronizeEntry(key);
                        }
                    }
                }
            }
        }

        //---------------------------------------------------------------------
        private CacheItem GetEntry(InformationKey key, bool create)
        {
            CacheItem result;

            lock (_infomap)
            {
                // With create false, a missing key leaves result null.
                if (!_infomap.TryGetValue(key, out result))
                {
                    if (create)
                    {
                        result = new CacheItem(InformationEntryFactory.Create(key));
                        _infomap.Add(key, result);
                    }
                }
            }

            return result;
        }

        //---------------------------------------------------------------------
        private void SynchronizeEntry(InformationKey key)
        {
            // Blocks the caller in WaitAndValidate until the inquiry completes.
            BeginQuery(new InformationInquiryEvent(key))
                .WaitAndValidate();
        }

        private IEnumerable<IInformationEntry> GetEntries()
        {
            lock (_infomap)
            {
                // Entries are copied into a list under the lock, so callers enumerate a snapshot
                // without holding _infomap.
                var coll = _infomap.Values.Select(e => e.Entry).ToList();
                return coll;
            }
        }

        /// <summary>
        /// The event machine starts in an Initial state; handlers are registered through AddHandler
        /// and events are queued through QueueEvent.
        /// </summary>
        private class Machine : EventStateMachine<object,object>
        {
            private IdentityInformationManager Parent { get; }

            public Machine(IdentityInformationManager parent) : base(new Initial())
            {
                Parent = parent;
            }
        }
    }
}
