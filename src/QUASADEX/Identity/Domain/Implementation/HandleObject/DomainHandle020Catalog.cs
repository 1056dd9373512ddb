/*
 * Tracks catalog searches for a domain manifest or trust list, keeping one status per
 * CatalogSearchIdentifier flag combination, and starts those searches. ProcessManifestSearch turns
 * a search event into an identifier and starts a search only when that identifier's status is
 * NotRequested; otherwise it just warns. A superior-catalog search runs a
 * DomainManifestCatalogSearchCommand on a background task. That task reports back by queuing a
 * CatalogSearchCompletedEvent, followed by either the receive event or the failure event. The
 * completion handler records Found or Failed, IsCatalogIdle stays false while any identifier is
 * Searching, and entering a Requery state forgets all statuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Common;

using QUASADEX.Commands.Identity;
using QUASADEX.Extensions;

using QUASADEX.Identity.Domain;
using QUASADEX.Identity.Domain.Events;
using QUASADEX.Exceptions;

using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Identity;
using QUASADEX.Interfaces.Factory;

namespace QUASADEX.Identity.Domain.Implementation.HandleObject {
    /// <summary>
    /// Supports superior catalog functions.
    /// </summary>
    internal abstract class DomainHandle020Catalog : DomainHandle013Locators {
        // fields ...
        private readonly Dictionary<CatalogSearchIdentifier, CatalogSearchStatus> _catalogstatus;
        // properties ...

        /// <summary>
        /// Gets a value indicating whether the catalog has been accessed.
        /// </summary>
        protected override bool IsCatalogIdle { 
            get => GetIsCatalogIdle();
        }

        /// <summary>
        /// Initializes the domain.
        /// </summary>
        protected DomainHandle020Catalog(IExecutionTarget et) : base(et) {
            _catalogstatus = new Dictionary<CatalogSearchIdentifier, CatalogSearchStatus>();

            // Completion arrives as a queued event, so the status dictionary is written by this
            // handler and not by the background worker.
            AddHandler<CatalogSearchCompletedEvent>(ProcessCatalogSearchCompleted);
        }

        /// <summary>
        /// Called when the handle has changed state.
        /// </summary>
        /// <param name="sold">Old state.</param>
        /// <param name="snew">New state.</param>
        protected override void OnStateChanged(DomainState sold, DomainState snew) {
            base.OnStateChanged(sold, snew);

            // Requery drops every recorded status, so each identifier can be searched again.
            if (snew is Requery) {
                _catalogstatus.Clear();
            }
        }

        /// <summary>
        /// Processes manifest search events.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void ProcessManifestSearch(ManifestSearchEvent e) {
            base.ProcessManifestSearch(e);

            // Catalog searches start only in Search or StorageManifest states. In any other state
            // the event is reported as unhandled after the base class has already processed it.
            if (State is Search || State is StorageManifest) {
                CatalogSearchIdentifier id = GetCatalogSearchIdentifier(e);
                 // An identifier not yet in the dictionary yields the enum's default value.
                 // CatalogSearchStart records Searching or Failed before returning on its superior
                 // and last branches, so a repeated event for the same identifier then takes the
                 // warning branch.
                 _catalogstatus.TryGetValue(id, out CatalogSearchStatus status);

                switch (status) {
                    case CatalogSearchStatus.NotRequested:
                        CatalogSearchStart(id);
                        break;

                    default:
                        Warning($"W2162-10: at [CatalogSearchStart] no action taken status [{status}].");
                        break;
                }
            }
            else {
                ReportUnhandledEvent(e);
            }
        }

        private class CatalogSearchCompletedEvent : DomainEvent {
            public readonly CatalogSearchIdentifier ID;
            public readonly Exception Error;

            public CatalogSearchCompletedEvent(CatalogSearchIdentifier id, Exception error) {
                this.ID = id;
                this.Error = error;
            }
        }

        private void ProcessCatalogSearchCompleted(CatalogSearchCompletedEvent e) {
            // A null error means the command completed, so the identifier becomes Found. Any
            // caught exception marks it Failed.
            SetCatalogSearchStatus(e.ID, e.Error == null ? CatalogSearchStatus.Found : CatalogSearchStatus.Failed);
        }

        private void SetCatalogSearchStatus(CatalogSearchIdentifier id, CatalogSearchStatus status) {
            _catalogstatus[id] = status;

            if (ShowState || ShowEvents) {
                Common.Log.Highlight("[{0,-30}] catal [{1,-40}] <==== [{2}]", this, id, status);
            }
        }

        private bool GetIsCatalogIdle() {
            ValidateEventProcessing(true);
            // Idle means no identifier is Searching. An empty dictionary, as right after a
            // Requery, counts as idle, and Found or Failed entries do not block idleness.
            bool result = !_catalogstatus.Any(e => e.Value == CatalogSearchStatus.Searching);
            return result;
        }

        private void CatalogSearchStart(CatalogSearchIdentifier id) {
            Status($"M2166-18: domain {this.Name.Quote()} searching catalog [{id.ToString()}] ...");

            // The TrustList flag selects the "trust-list" target; any identifier without it
            // searches "domain-manifest".
            DomainManifestCatalogSearchCommand search = new DomainManifestCatalogSearchCommand {
                Trust = this.Trust,
                Domain = this,
                What = (id & CatalogSearchIdentifier.TrustList) != 0 ? "trust-list" : "domain-manifest"
            };

            if ((id & CatalogSearchIdentifier.Superior) != 0) {
                search.Storage = new Commands.Storage.SuperiorStorageLocator();
                // Searching is recorded before the task starts, so IsCatalogIdle reports busy at
                // once and the worker's completion status is always written after this one.
                SetCatalogSearchStatus(id, CatalogSearchStatus.Searching);

                new Task(() => {
                    CatalogSearchWork(id, search);
                }).Start();
            }
            else if (State is StorageManifest) {
                StorageSearchStart();
            }
            else {
                _catalogstatus[id] = CatalogSearchStatus.Failed;
                this.QueueEvent<ManifestSearchFailedEvent>(new ManifestSearchFailedEvent(
                    new NotImplementedException($"E2143-38: TODO: implement domain catalog search!"),
                    ManifestOrigin.Unspecified
                ));
            }
        }

        private void CatalogSearchWork(CatalogSearchIdentifier id, DomainManifestCatalogSearchCommand search) {
            Exception error = null;
            IReadOnlyPublicationRecord manifest;
            object receive;

            try {
                // The command runs inside a domain handle context that is disposed as soon as the
                // extract returns or throws.
                using (IExecutionContext cnt = CreateDomainHandleContext()) {
                    this.Target.ExecuteExtract(search, out manifest);
                }
                receive = new ManifestReceiveEvent(ManifestOrigin.SuperiorCatalog, manifest, null, search.Storage);
            }
            catch (Exception e) {
                error = e;
                receive = new ManifestSearchFailedEvent(e, ManifestOrigin.SuperiorCatalog);
            }
            // The completion event is queued before the receive or failure event, so its status is
            // recorded ahead of the event that follows it.
            this.QueueEvent<CatalogSearchCompletedEvent>(new CatalogSearchCompletedEvent(id, error));
            this.QueueEvent<object>(receive);
        }

        /// <summary>
        /// Gets catalog search status indentifer.
        /// </summary>
        /// <param name="e">Search event.</param>
        /// <returns>Status idnetifer.</returns>
        protected override CatalogSearchIdentifier GetCatalogSearchIdentifier(ManifestSearchEvent e) {
            // Only sources sharing a bit with DomainCatalog are accepted; any other source throws
            // before an identifier is built.
            if ((e.Source & ManifestSource.DomainCatalog) == 0) {
                throw new NotSupportedException($"E2166-17: domain {this.Name.Quote()} manifest source argument [{e}] was not accepted.");
            }

            // For example, a TrustList search from SuperiorCatalog gives TrustList | Superior,
            // while a DomainManifest search from any other accepted catalog source gives
            // DomainManifest alone.
            CatalogSearchIdentifier id = e.Kind == ManifestKind.TrustList ? CatalogSearchIdentifier.TrustList : CatalogSearchIdentifier.DomainManifest;
            id |= e.Source == ManifestSource.SuperiorCatalog ? CatalogSearchIdentifier.Superior : 0;

            return id;
        }
    }
}
