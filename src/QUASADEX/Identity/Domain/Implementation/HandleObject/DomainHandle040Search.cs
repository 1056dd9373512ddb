/*
 * Drives the search for the trust list and then the domain manifest across cache, web, superior
 * catalog and storage sources. Each search event is recorded per kind and source. Web and storage
 * lookups run on background tasks that queue a receive or failure event, and other sources go to
 * the catalog layer. ProcessSearchFailed and SearchContinueNext choose the next step from what has
 * already been tried: web first, then the superior catalog, and the Failed state once nothing for
 * the current kind is still running. Entering SearchTrust or SearchManifest queues the first
 * lookup for that phase, and Requery clears all search bookkeeping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;

using Common;

using QUASADEX.Extensions;

using QUASADEX.Exceptions;
using QUASADEX.Identity.Domain.Events;
using System.Collections.Concurrent;

using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Internal;
using QUASADEX.Interfaces.Identity;
using QUASADEX.Interfaces.Factory;

using QUASADEX.Operations.Domain;
using QUASADEX.ContentTypes.Security;

namespace QUASADEX.Identity.Domain.Implementation.HandleObject {
    /// <summary>
    /// Supports domain discovery and access functions.
    /// </summary>
    internal abstract class DomainHandle040Search : DomainHandle035Loading {
        /// <summary>
        /// Holds the sources requested since the last SearchManifest or Requery state.
        /// ProcessSearchFailed uses it to tell whether the superior catalog was already asked.
        /// </summary>
        private readonly HashSet<ManifestSource> _sourcerequested;
        /// <summary>
        /// Holds search entries keyed by kind and source, such as "TrustList:Web". It is cleared
        /// only on Requery, so entries from the trust phase stay while the manifest is searched.
        /// </summary>
        private readonly Dictionary<string, SearchEntry> _csm;

        /// <summary>
        /// Initializes a new instance of the DomainHandle class.
        /// </summary>
        /// <param name="et">Execution target.</param>
        protected DomainHandle040Search(IExecutionTarget et) : base(et) {
            _sourcerequested = new HashSet<ManifestSource>();
            _csm = new Dictionary<string, SearchEntry>();
        }

        /// <summary>
        /// Called when the handle has changed state.
        /// </summary>
        /// <param name="sold">Old state.</param>
        /// <param name="snew">New state.</param>
        protected override void OnStateChanged(DomainState sold, DomainState snew) {
            base.OnStateChanged(sold, snew);

            switch (snew) {
                case SearchTrust _: {
                    // SearchTrust begins with a cache lookup for the current kind.
                    // GetCurrentManifestKind throws if the new state is not a Search.
                    QueueEvent<ManifestCacheLookupEvent>(new ManifestCacheLookupEvent(GetCurrentManifestKind()));
                    break;
                }

                case SearchManifest s1: {
                    InitiateManifestSearch(s1);
                    break;
                }
            }

            // Bookkeeping is cleared in a second switch, after the first one has queued the
            // phase's opening search.
            switch (snew) {
                case Requery _: {
                    this._sourcerequested.Clear();
                    this._csm.Clear();
                    break;
                }

                case SearchManifest _: {
                    // Entering the manifest phase forgets which sources were requested, so the
                    // superior catalog can be asked again for the domain manifest, while _csm
                    // keeps its entries.
                    this._sourcerequested.Clear();
                    break;
                }
            }
        }

        /// <summary>
        /// Processes manifest search events.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void ProcessManifestSearch(ManifestSearchEvent e) {
            // Every search event is recorded and its kind-and-source entry marked running before
            // dispatch, including sources handled by the base classes.
            _sourcerequested.Add(e.Source);
            GetSearchStatus(e).BeginSearch();

            switch (e.Source) {
                case ManifestSource.Web: {
                    Status($"M2166-20: domain {this.Name.Quote()} searching web ...");
                    // Web searches are handled here on a task and never reach the catalog layer.
                    new Task(() => {
                        WebSearchWork(e);
                    }).Start();
                    break;
                }

                default: {
                    // Other sources go to the catalog layer. When the state is Search or
                    // StorageManifest, it throws NotSupportedException for a source outside the
                    // domain catalog.
                    base.ProcessManifestSearch(e);
                    break;
                }
            }
        }

        /// <summary>
        /// Processes manifest search failure status.
        /// </summary>
        /// <param name="e">Search failure status event.</param>
        protected sealed override void ProcessSearchFailed(ManifestSearchFailedEvent e) {
            bool handled = false;

            ReportError(e.Error);

            // A failure during validation returns the manifest state to Pending, so
            // ProcessManifestValidate accepts the next received manifest.
            if (MState is Validating) {
                SetManifestState(new Pending());
            }

            switch (State) {
                // SearchTrust and SearchManifest are matched before the general Search case, so
                // those states get their own retry rules.
                case SearchTrust _: {
                    // A failure tied to a search event advances to the next source. One without a
                    // search event first tries the superior catalog.
                    if (e.Search != null) {
                        SearchContinueNext(e.Search, e.Error);
                        handled = true;
                    }
                    else {
                        if (!_sourcerequested.Contains(ManifestSource.SuperiorCatalog)) {
                            QueueEvent<ManifestSuperiorSearchEvent>(new ManifestSuperiorSearchEvent(ManifestKind.TrustList));
                            handled = true;
                        }
                        else if (!IsCatalogIdle) {
                            handled = true;
                        }
                    }
                    break;
                }

                case SearchManifest _: {
                    // Example: in SearchManifest, the first failure queues a superior search, a
                    // second failure while that search is Searching is absorbed, and one after it
                    // has finished sets Failed.
                    if (!_sourcerequested.Contains(ManifestSource.SuperiorCatalog)) {
                        QueueEvent<ManifestSuperiorSearchEvent>(new ManifestSuperiorSearchEvent(ManifestKind.DomainManifest));
                        handled = true;
                    }
                    else if (!IsCatalogIdle) {
                        handled = true;
                    }
                    break;
                }

                case Search _:
                // Plain Search and StorageManifest states have no retry, so any failure there ends
                // in Failed.
                case StorageManifest _: {
                    handled = false;
                    break;
                }

                default: {
                    // In any other state the failure is only reported, and the state is left
                    // unchanged.
                    handled = true;
                    break;
                }
            }

            if (false == handled) {
                Warning($"W2490-26: domain {this.Name.Quote()} search error [{e}] was not handled in state [{this.DebugState}]:\n{e.Error.ToSummaryString()}");
                SetState(new Failed(e.Error, e));
            }
        }

        /// <summary>
        /// Initiates catalog search at startup.
        /// </summary>
        protected override void InitiateSearch() {
            // A search starts only from a state that allows initiation and only while there is no
            // manifest state yet. SearchTrust then queues the cache lookup through OnStateChanged.
            if (State is ICanInitiateSearch && MState == null) {
                SetState(new SearchTrust());
            }
        }

        private void InitiateManifestSearch(SearchManifest search) {
            // The origin where the trust list was accepted selects where the domain manifest is
            // looked up.
            switch (search.Origin) {
                case ManifestOrigin.Web:
                    QueueEvent<ManifestWebSearchEvent>(new ManifestWebSearchEvent(ManifestKind.DomainManifest));
                    break;

                case ManifestOrigin.Cache:
                case ManifestOrigin.Reference:
                    QueueEvent<ManifestCacheLookupEvent>(new ManifestCacheLookupEvent(ManifestKind.DomainManifest));
                    break;

                case ManifestOrigin.SuperiorCatalog:
                    // Only a trust list found through a SuperiorStorageLocator triggers a superior
                    // search for the manifest.
                    if (search.Locator is Commands.Storage.SuperiorStorageLocator) {
                        QueueEvent<ManifestSuperiorSearchEvent>(new ManifestSuperiorSearchEvent(ManifestKind.DomainManifest));
                    }
                    else {
                        // URL has already been searched.
                    }
                    break;

                default:
                    QueueEvent<SequenceErrorEvent>(new SequenceErrorEvent(new InvalidOperationException("E2143-75: TODO: manifest from origin " + search.Origin + ": " + search.Locator + ".")));
                    break;
            }
        }

        /// <summary>
        /// Advance the search to next source.
        /// </summary>
        /// <param name="e">Previous search event.</param>
        /// <param name="error">Error, if any.</param>
        protected sealed override void SearchContinueNext(ManifestSearchEvent e, Exception error) {
            // Example: a failed TrustList lookup with no "TrustList:Web" entry queues a web search
            // and starts a superior check. After the web search also fails, a missing
            // "TrustList:SuperiorCatalog" entry queues the superior search. Once both entries
            // exist and no TrustList entry is running, the state becomes Failed.
            GetSearchStatus(e).SetFailed(error);

            ManifestKind kind = GetCurrentManifestKind();

            if (!_csm.ContainsKey(MakeSearchKey(e.Kind, ManifestSource.Web))) {
                QueueEvent<ManifestWebSearchEvent>(new ManifestWebSearchEvent(kind));
                // The superior check runs on a task alongside the web search, so both sources may
                // be searched at the same time.
                new Task(() => CheckForSuperior(kind)).Start();
            }
            else if (!_csm.ContainsKey(MakeSearchKey(e.Kind, ManifestSource.SuperiorCatalog))) {
                QueueEvent<ManifestSuperiorSearchEvent>(new ManifestSuperiorSearchEvent(e.Kind));
            }
            else if (!_csm.Values.Any(u => u.Kind == kind && u.State == SearchState.running)) {
                Warning($"W2505-14: domain {this.Name.Quote()} {kind} was not found.");
                SetState(new Failed(error, e));
            }
        }

        private void CheckForSuperior(ManifestKind kind) {
            try {
                // A domain that is itself superior never queues a superior search, and errors
                // while checking are only logged.
                if (!IsSuperior) {
                    QueueEvent<ManifestSuperiorSearchEvent>(new ManifestSuperiorSearchEvent(kind));
                }
            }
            catch (Exception e) {
                Warning($"W2537-11: QUASADEX domain {Name.Quote()} superior check error:\n{e.ToSummaryString()}");
            }
        }

        private object ToDebugString(SearchEntry entry) {
            return "- [" + entry.State.ToString().PadRight(12) + "] " + entry.Kind.ToString() + " " + entry.Source;
        }

        /// <summary>
        /// Starts the storage search test.
        /// </summary>
        protected override void StorageSearchStart() {
            // Storage is read once on the calling thread and handed to the task.
            ICubeStorage storage = Storage;
            new Task(() => StorageSearchWork(storage)).Start();
        }

        private void WebSearchWork(ManifestSearchEvent e) {
            IReadOnlyPublicationRecord result = null;

            List<Exception> errors = new List<Exception>();

            try {
                IEnumerable<Uri> addresses = GetTrustListURLs(e.Kind);

                // URLs are tried in order. A response whose content type is not the domain
                // manifest protocol leaves result null without recording an error, and the next
                // URL is tried.
                foreach (Uri u in addresses) {
                    IWebClient w = global::Common.ObjectFactory.CreateInstance<IExecutionTargetWebClient>(this.Target);
                    w.Timeout = 8;
                    try {
                        using (Stream s = w.OpenRead(u)) {
                            ContentType ct = Target.GetContentTypeByMimeType(w.ResponseContentType);

                            if (ct is DomainManifestProtocolContentType) {
                                result = Target.LoadPublication(s, null);
                            }
                        }
                    }
                    catch (Exception a) {
                        errors.Add(new DomainManifestWebSearchException($"M2267-07: domain {this.Name.Quote()} web search at {u.ToString().Quote()} failed.", a));
                    }
                    if (result != null) {
                        // The first loaded manifest is queued with the URL as its locator, and the
                        // loop ends.
                        QueueEvent<ManifestReceiveEvent>(new ManifestReceiveEvent(ManifestOrigin.Web, result, u.ToString(), u));
                        break;
                    }
                }

                if (result == null) {
                    // When no URL produced a manifest, the per-URL errors are combined. An empty
                    // address list also lands here, with no inner errors.
                    throw new AggregateException($"E2143-39: domain manifest kind {e.Kind} was not found in {addresses.ToSeparatorList()}.", errors);
                }
            }
            catch (Exception ex) {
                // Failures, including those raised while getting the URLs, are queued together
                // with the original search event.
                this.QueueEvent<ManifestSearchFailedEvent>(new ManifestSearchFailedEvent(e, ex, ManifestOrigin.Web));
            }
        }

        private void StorageSearchWork(ICubeStorage storage) {
            try {
                IReadOnlyPublicationRecord result;

                using (IExecutionContext c = CreateDomainHandleContext()) { 
                    result = new DomainManifestSearchOperation(c, null).WithTrust(this.Trust).WithSource(storage).WithSpecifier(this.Specifier).Search();
                }

                // A null search result is turned into an exception, so not-found and errors share
                // one failure path.
                if (result == null) {
                    throw new DomainManifestNotFoundException($"E2116-07: domain {this.Name.Quote()} manifest not found in storage [{storage}].");
                }
                // The storage must implement IObjectWithURI to supply the locator. If it does not,
                // the cast throws and is reported like any other failure.
                QueueEvent<ManifestReceiveEvent>(new ManifestReceiveEvent(ManifestOrigin.Storage, result, ((IObjectWithURI) storage).URI, storage));
            }
            catch (Exception e) {
                Warning($"W2143-29: domain {this.Name.Quote()} storage [{storage}] manifest unavailable [{e.GetType().Name}]:\n{e.ToSummaryString()}");
                QueueEvent<ManifestSearchFailedEvent>(new ManifestSearchFailedEvent(e, ManifestOrigin.Storage));
            }
        }

        private ManifestKind GetCurrentManifestKind() {
            if (!(State is Search searching)) {
                throw new InvalidOperationException("E2505-11: search kind unavailable state [" + State + "].");
            }
            return searching.Kind;
        }

        /// <summary>
        /// Example: ManifestKind.TrustList with ManifestSource.Web gives the key "TrustList:Web".
        /// </summary>
        private string MakeSearchKey(ManifestKind kind, ManifestSource source) => kind + ":" + source;

        private SearchEntry GetSearchStatus(ManifestSearchEvent e) {
            string key = MakeSearchKey(e.Kind, e.Source);

            // The first event for a kind and source creates the entry and keeps that event, and
            // later events for the same pair reuse it.
            if (!_csm.TryGetValue(key, out SearchEntry entry)) {
                entry = new SearchEntry(this, e);
                _csm.Add(key, entry);
            }
            return entry;
        }

        private enum SearchState {
            initial,
            running,
            successful,
            failed
        }

        /// <summary>
        /// Tracks one kind-and-source search. A new entry starts at initial, the enum's first
        /// value.
        /// </summary>
        private class SearchEntry {
            public readonly ManifestSearchEvent E;
            public readonly DomainHandle040Search Parent;

            // properties ...
            public ManifestKind Kind => E.Kind;

            public ManifestSource Source => E.Source;

            public SearchState State { get; private set; }

            public SearchEntry(DomainHandle040Search parent, ManifestSearchEvent e) {
                this.E = e;
                this.Parent = parent;
            }

            public void SetState(SearchState snew) {
                if (State != snew) {
                    State = snew;
                }
            }

            public void BeginSearch() {
                SetState(SearchState.running);
            }

            public void SetFailed(Exception error) {
                SetState(SearchState.failed);
            }
        }
    }
}
