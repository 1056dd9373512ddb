using System;
using System.Collections.Generic;
using System.Linq;

namespace QUASADEX.Identity.Domain.Implementation.HandleObject
{
    using QUASADEX.Interfaces;
    using QUASADEX.Identity.Domain;
    using QUASADEX.Identity.Domain.Implementation;
    using QUASADEX.Identity.Domain.Events;
    using Common;

    /// <summary>
    /// Storage-binding layer of the domain handle. Storage requests are handled as queued events
    /// that follow the domain state; none are answered on the caller's thread.
    /// </summary>
    internal abstract class DomainHandle080Storage : DomainHandle070Trust, IObjectWithStorageBinding
    {
        /// <summary>
        /// External locators in arrival order. Each open event takes at most one of them off the
        /// queue.
        /// </summary>
        private readonly Queue<StorageLocatorEvent> _locators;
        private ICubeStorage _storage;
        private bool _storagefromparent;
        /// <summary>
        /// Acquire requests waiting for the state to settle. It is a set, so queuing the same event
        /// object twice keeps only one entry.
        /// </summary>
        private HashSet<StorageAcquireEvent> _storagewaiters;
        /// <summary>
        /// Set when an acquire arrives while storage is not closed. A later move into StorageClosed
        /// then queues an open event on its own.
        /// </summary>
        private bool  _storageacquirepending;

        // ---------------------------
        // PROTECTED PROPERTIES
        // ---------------------------
    
        protected override ICubeStorage Storage
        {
            get { return _storage; }
        }

        protected override bool StorageFromParent
        {
            get { return _storagefromparent; }
        }

        #region IObjectWithStorageBinding Members
        
        public bool HasStorage
        {
            get { return _storage != null; }
        }
    
        #endregion
    
        protected DomainHandle080Storage(IExecutionTarget et)
            : base(et)
        {
            _locators = new Queue<StorageLocatorEvent>();
            _storagewaiters = new HashSet<StorageAcquireEvent>();

            AddHandler<StorageLocatorEvent>(ProcessStorageLocator);
            AddHandler<StorageAcquireEvent>(ProcessStorageAcquire);
            AddHandler<StorageOpenEvent>(ProcessStorageOpen);
        }

        // ---------------------------
        // STORAGE LOCATORS EVENTS
        // ---------------------------

        private void ProcessStorageLocator(StorageLocatorEvent e)
        {
            // Locators can be added when the domain is starting, when not open, or not searching. In all other conditions an
            // external locator part of the namespace does not make sense.
            if (State is Initial || State is SearchCompleted)
                SetState(new StorageClosed());

		    // Initial and SearchCompleted were moved to StorageClosed just above, so locators
		    // arriving in those states are queued too.
		    if (State is StorageClosed || State is Search)
                _locators.Enqueue(e);
            else
                ReportUnhandledEvent(e);
        }

        private void ProcessStorageOpen(StorageOpenEvent e)
        {
            if (State is Initial)
            {
                // The open event is queued by default anytime storage is accessed before storage was confirmed.
                // This can generally happen during the identity manager startup sequence, in which case we
                // need to ignore the open event.
            }
            else if (State is StorageClosed || State is Search)
            {
                // Only one locator is tried per open event. If it fails to connect, another open
                // event is needed before the next locator is tried.
                if (_locators.Any())
                    QueueEvent(new StorageConnectLocatorEvent(_locators.Dequeue()));

                else if (State is StorageClosed)
                    QueueEvent(new StorageFailedEvent(new InvalidOperationException("E2489-29: domain " + Name.Quote() + " storage locator unavailable.")));

                else
                {
                    // When in the Search state reaching the end of the locator queue only indicates we have consumed all the locators that were
                    // in the queue at this point.
                    // Note however that this does NOT mean that we have concluded that the data cannot be located.
                }
            }
            else
                ReportUnhandledEvent(e);
        }

        // -------------------------
        // ACQUISITION
        // -------------------------

        private void ProcessStorageAcquire(StorageAcquireEvent e)
        {
            // Any exception from the state checks below is caught here and passed to the request
            // through Complete.
            Exception error = null;
            // True only when the request is shelved. A shelved request must not be completed here,
            // because it is re-dispatched later.
            bool stored = false;

            try
            {
                // If we do not have a storage binding yet, and not in the process of entering trust, it would be time
                // to request one. Something requires storage now. For this we shift ourselves to an open event.
                if (State is StorageClosed)
                    QueueEvent(new StorageOpenEvent());

                else if (!_storageacquirepending)
                    _storageacquirepending = true;

                // If storage is already resolved, we can simply complete the request right away.
                if (State is Ready)
                    e.Result = _storage;

                else if (State is Failed failure)
                    throw failure.Error;

                else if (State is Final)
                    throw new InvalidOperationException("E2490-10: domain terminated.");

                // Otherwise, shelve the request and it will be completed once the corresponding event arrives.
                else
                {
                    _storagewaiters.Add(e);
                    stored = true;
                }
            }
            catch (Exception ex)
            { error = ex; }

            // Reached on Ready (error is null), on Failed (the failure's error), or when a check
            // threw.
            if (!stored)
                e.Complete(error);
        }

        protected override void OnStateChanged(DomainState sold, DomainState snew)
        {
            // The base handling runs first, so the lower layers see the transition before waiters
            // are re-dispatched.
            base.OnStateChanged(sold, snew);

            // An acquire seen outside StorageClosed is remembered, so reaching the closed state
            // starts an open attempt.
            if (snew is StorageClosed && _storageacquirepending)
                QueueEvent(new StorageOpenEvent());

            // Waiters are released only on Ready, Failed or Final; every other transition leaves
            // them shelved.
            if (snew is Ready)
                CompleteStorageWaiters(null);
            else if (snew is Failed failure)
                CompleteStorageWaiters(failure.Error);
            else if (snew is Final)
                CompleteStorageWaiters(new InvalidOperationException("E2490-10: domain terminated."));
        }

        /// <summary>
        /// Waiters are re-queued instead of completed here, so each one passes through
        /// ProcessStorageAcquire again and reads the current Result or Failed error there.
        /// </summary>
        private void CompleteStorageWaiters(Exception error)
        {
            // Simply re-dispatch all the available waiters and let them acquire the result through the standard logic.
            foreach (var waiter in _storagewaiters)
                QueueEvent(waiter);

            // Cleared after re-queuing, so requests that are shelved again form a new set.
            _storagewaiters.Clear();
        }

        protected override void OnManifestStateChanged(ManifestState sold, ManifestState snew)
        {
            base.OnManifestStateChanged(sold, snew);

            // If we are activating manifest, we need to establish the storage accessor for it.
            // This is simply a query into storage at this point directed to the namespace extract
            // zone, as confirmation we have the actual data source.

            if (snew is Pending)
                QueueEvent(new StorageOpenEvent());
        }

        // ----------------------------
        // INTERNALS
        // ----------------------------

        protected override void SetStorage(ICubeStorage storage)
        {
            _storage = storage;
            // Captured at assignment time. A later state change does not update this flag.
            _storagefromparent = State is DomainExtract;

            if (_storage != null)
                Status("M2503-01: domain " + Name.Quote() + " storage [" + _storage + "] assigned.");
        }

        // -----------------------------
        // IObjectWithStorageBinding
        // -----------------------------

        /// <summary>
        /// Gets the storage binding and waits for the request to complete.
        /// </summary>
        public IStorageHandle GetStorage()
        {
            // Blocking form: the request goes through the event queue like any other, and the
            // caller waits for it to complete.
            var e = new StorageAcquireEvent();

            QueueEvent(e);
            e.WaitAndValidate();

            return e.Result;
        }
    
        /// <summary>
        /// Gets the storage binding asynchronously and then calls the routine to complete the call.
        /// </summary>
        public void GetStorage(Action<ICubeStorage, Exception> completion)
        {
            // The callback receives both Result and Error when the event completes, which may be
            // on a different thread from the caller.
            var e = new StorageAcquireEvent(); e.OnComplete += (sender, args) => completion(e.Result,e.Error);

            QueueEvent(e);
        }
    }
}
