/*
 * Keeps a tree of synchronizer collections keyed by name path, guarded by _lockobj, and handles
 * the start, stop, load, push and termination events they raise. Synchronizers that have been
 * asked to stop stay in _unloading until they report terminated, and unloading is refused while
 * any remain. When a change set completes, SynchronizerFiltration splits it: each collection whose
 * path matches a change receives that change's children, and the stripped remainder is frozen and
 * pushed to the root collection. All pushes go through queued CollectionPushEvents rather than
 * being made inline.
 */
namespace DORLERIA.Namespaces.Implementation
{
    using DORLERIA.Extensions;
    using DORLERIA.Interfaces;
    using Changes;
    using Common;
    using Namespaces;
    using Synchronizers;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public abstract class Namespace11Synchronizers : Namespace10, ISynchronizerHost
    {
        /// <summary>
        /// Returns a list snapshot taken under the lock, so callers can enumerate it without
        /// holding _lockobj.
        /// </summary>
        public sealed override IEnumerable<ISynchronizerCollection> Synchronizers
        {
            get
            {
                lock (_lockobj)
                    return _synchronizertree.All(null).ToList();
            }
        }

        /// <summary>
        /// Collections keyed by name path; the empty path holds the root collection.
        /// </summary>
        private readonly Common.Tree<ISynchronizerCollection> _synchronizertree;
        /// <summary>
        /// Synchronizers asked to stop and not yet reported terminated; while it is non-empty,
        /// OnCanUnload reports false.
        /// </summary>
        private readonly HashSet<ISynchronizer> _unloading;
        private readonly Object _lockobj = new Object();

        public Namespace11Synchronizers()
        {
            _synchronizertree = new Common.Tree<ISynchronizerCollection>();
            _unloading = new HashSet<ISynchronizer>();

            // Binds each event type to its handler; termination events feed back into _unloading.
            AddHandler<SynchronizerStartEvent>(ProcessSynchronizerStart);
            AddHandler<SynchronizerStopEvent>(ProcessSynchronizerStop);
            AddHandler<SynchronizerLoadedEvent>(ProcessSynchronizerLoaded);
            AddHandler<CollectionLoadedEvent>(ProcessCollectionLoaded);
            AddHandler<CollectionPushEvent>(ProcessCollectionPush);
            AddHandler<SynchronizerTerminatedEvent>(ProcessSynchronizerTerminated);
        }

        private void ProcessSynchronizerStart(SynchronizerStartEvent e)
        {
            e.SY.Start();
        }

        private void ProcessSynchronizerLoaded(SynchronizerLoadedEvent e)
        {
            e.SY.Collection.Validate();
        }

        private void ProcessCollectionLoaded(CollectionLoadedEvent e)
        {
            // Only the root collection, with an empty path, triggers the readiness hook. A failure
            // in the hook is queued as an ErrorEvent instead of escaping the handler.
            if (e.C.Path.Length == 0)
            {
                try
                {
                    OnRootSynchronizerCollectionLoaded();
                }
                catch (System.Exception ex)
                {
                    QueueEvent(new ErrorEvent(ex));
                }
            }
        }

        private void ProcessCollectionPush(CollectionPushEvent e)
        {
            e.C.Push(e.CS);
        }

        private void ProcessSynchronizerStop(SynchronizerStopEvent e)
        {
            // HashSet.Add returns false for a synchronizer that is already stopping, so repeated
            // stop requests call Stop once.
            if (_unloading.Add(e.SY))
            {
                e.SY.Stop();
            }
        }

        private void ProcessSynchronizerTerminated(SynchronizerTerminatedEvent e)
        {
            // Terminations of synchronizers that were not tracked are ignored. When the last
            // tracked one terminates, a ValidateUnloadEvent is queued so the unload check runs
            // again.
            if (_unloading.Remove(e.SY))
            {
                if (!_unloading.Any())
                    QueueEvent(new ValidateUnloadEvent());
            }
        }

        void ISynchronizerHost.ReportSynchronizerStopping(ISynchronizer argument)
        {
            // Applies the same once-only stop rule as ProcessSynchronizerStop, for a synchronizer
            // that reports on its own that it is stopping.
            ValidateEventProcessing(true);

            if (_unloading.Add(argument))
            {
                argument.Stop();
            }
        }

        protected override void OnClose()
        {
            base.OnClose();

            ValidateEventProcessing(true);

            // Asks every collection to stop after the base close logic has run.
            StopSynchronizers();
        }

        protected override bool OnCanUnload(List<String> reasons)
        {
            var f = base.OnCanUnload(reasons);

            if (_unloading.Any())
            {
                // The reason text lists the synchronizers that are still stopping.
                reasons.Add("Unloading(" + _unloading.ToSeparatorList() + ")");
                f = false;
            }

            return f;
        }

        protected ISynchronizerCollection TryGetCollection(IEnumerable<String> path)
        {
            // Looks the collection up without creating one.
            lock (_lockobj)
                return _synchronizertree.Get(path);
        }

        protected override ISynchronizerCollection GetSynchronizerCollection(IEnumerable<String> path, Boolean createif)
        {
            // A null path is treated as the root path.
            path = path ?? new String[0];

            ISynchronizerCollection bc;

            lock (_lockobj)
            {
                bc = _synchronizertree.Get(path);

                // The single & still yields true only when nothing was found and creation was
                // requested. Lookup and insertion share one lock, so two callers cannot create two
                // collections for the same path.
                if (bc == null & createif)
                {
                    bc = new SynchronizerCollection(this, path);
                    _synchronizertree.Set(path, bc);
                }
            }

            return bc;
        }

        /// <summary>
        /// Ensures a collection exists at the path, then creates a ControlledSynchronizer bound to
        /// it and adds it. Nothing is started here; ConnectStoreSynchronous starts the collection
        /// afterwards.
        /// </summary>
        protected ISynchronizer CreateSynchronizer(
            IEnumerable<String> path,
            IChangeSetStore store,
            IInterchange interchange,
            AttributeName name)
        {
            ISynchronizer newy;

            var c = GetSynchronizerCollection(path, true);
            newy = new ControlledSynchronizer(c, store, interchange, name);

            c.Add(newy);

            return newy;
        }

        private void StopSynchronizers()
        {
            IEnumerable<ISynchronizerCollection> cs;

            // Snapshots the collections under the lock and calls Stop outside it, so the lock is
            // not held during Stop calls.
            lock (_lockobj)
                cs = _synchronizertree.All(null).ToList();

            foreach (var c in cs)
                c.Stop();
        }

        private ChangeSet ValidateOutgoingChangeSet(ChangeSet cset) => cset.Freeze();

        protected override void OnChangeSetCompleted(ChangeSet cset)
        {
            if (ShowChangeSet)
            {
                Log.CreateDebug()
                    .WithHeader("M2444-01: namespace [{0}] change {1} applying {2} change(s) ...", this, cset.ID.To20String(), cset.TotalCount())
                    .WithData(cset.ToDebugString())
                    .WithData(cset.ToXml())
                    .Submit();
            }

            // The inserted-change hook may replace the set before it is split.
            cset = OnChangeSetInserted(cset);

            var pf = new SynchronizerFiltration(this);

            // Example: with a collection at ["a"], suppose change a has a plain child x and a
            // child y whose content is an IInterchange. The set for "a" receives x and y, while
            // the copy keeps a with only y.
            cset = pf.Copy(cset);
            // Freezing the copy must happen after filtration, which still adds elements to it.
            cset = ValidateOutgoingChangeSet(cset);

            foreach (var kvp in pf.Changes)
            {
                var c = kvp.Key;
                var bset = kvp.Value;

                QueueEvent(new CollectionPushEvent(c, bset));
            }

            // The root collection, when present, gets the whole stripped copy, after the
            // per-collection pushes have been queued.
            var c0 = TryGetCollection(null);

            if (c0 != null)
            {
                QueueEvent(new CollectionPushEvent(c0, cset));
            }
        }

        /// <summary>
        /// A lazy iterator that yields the Repository of each synchronizer in the last collection
        /// AllAlongPresent returns for the transfer path. The counter i makes it fall back to the
        /// base destinations when no collection matched or that collection had no synchronizers.
        /// </summary>
        protected override IEnumerable<Object> QueryTransferDestinations(StreamContentTransfer transfer)
        {
            var i = 0;

            var c = _synchronizertree.AllAlongPresent(transfer.Path).LastOrDefault();

            if (c != null)
            {
                foreach (var f in c.Synchronizers.Select(e => e.Repository))
                {
                    ++i;
                    yield return f;
                }
            }

            if (i == 0)
            {
                foreach (var e in base.QueryTransferDestinations(transfer))
                    yield return e;
            }
        }

        void ISynchronizerHost.QueueEvent(SynchronizerHostEvent e)
        {
            QueueEvent(e);
        }

        private class CollectionPushEvent : NamespaceEvent
        {
            public readonly ISynchronizerCollection C;
            public readonly ChangeSet CS;

            public CollectionPushEvent(ISynchronizerCollection c, ChangeSet cs)
            {
                // Both the target collection and the change set are required.
                C = c ?? throw new ArgumentNullException();
                CS = cs ?? throw new ArgumentNullException();
            }

            public override string ToString() => base.ToString() + "(" + CS.ID.To7String() + ")";
        }

        private class SynchronizerFiltration : ChangeFiltration
        {
            private readonly Namespace11Synchronizers _parent;
            private readonly Dictionary<ISynchronizerCollection, ChangeSet> _changes;

            public IDictionary<ISynchronizerCollection, ChangeSet> Changes => _changes;

            public SynchronizerFiltration(Namespace11Synchronizers parent)
            {
                _parent = parent;
                _changes = new Dictionary<ISynchronizerCollection, ChangeSet>();
            }

            /// <summary>
            /// Called once per non-root change after its children are rebuilt. When a collection
            /// exists at the change's path, each child goes into that collection's set, created
            /// lazily from the input set's header. Only children with IInterchange content stay on
            /// the copy that continues to the parent.
            /// </summary>
            protected override bool TriggerFilterAfter(ChangeSetFilterArgs e)
            {
                var bcol = _parent.TryGetCollection(e.Path);

                if (bcol != null)
                {
                    ChangeSet bset;
                    Change oc;

                    oc = e.Change;

                    if (!_changes.TryGetValue(bcol, out bset))
                    {
                        bset = e.ChangeSet.CloneHeader();
                        _changes.Add(bcol, bset);
                    }

                    // The rebuilt change is re-cloned and refilled, so only the children selected
                    // below remain on it. The same child objects are shared between the
                    // collection's set and this copy.
                    e.Change = oc.Clone(null);

                    foreach (var ef in oc.Elements)
                    {
                        if (ShouldIncludeChild(ef))
                        {
                            bset.AddElement(ef);
                        }

                        if (ShouldIncludeParent(ef))
                        {
                            e.Change.AddElement(ef);
                        }
                    }
                }

                return true;
            }

            /// <summary>
            /// Keeps interchange children in the main copy, so the root still receives them after
            /// they are also given to a collection.
            /// </summary>
            private Boolean ShouldIncludeParent(Change c) => c.Content is IInterchange;

            private Boolean ShouldIncludeChild(Change c) => true;
        }
    }
}
