/*
 * Runs one catalog search, identified by its anchor bytes, as a state machine driven by queued
 * events. A requery moves an initial object to searching, or a completed one back to searching
 * once its last completion is more than 5 seconds old. Completion accumulates the results and
 * always ends in Completed, even on failure, which releases result requests queued earlier. Each
 * of them is answered on its own Task with a source that reads publications from this object.
 * Requests arriving after completion are answered at once.
 */
using QUASADEX.Catalog.Search.Implementation.SearchObject;
using QUASADEX.Interfaces;
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace QUASADEX.Catalog.Search
{
    /// <summary>
    /// Manages a search object.
    /// </summary>
    class CatalogSearchObject : CatalogSearchObject0Z
    {
        #region Society

        public CatalogSearchObject(CatalogSearchManager manager, ICubeStorage catalog, byte[] anchor)
        {
            Manager = manager ?? throw new ArgumentNullException();
            Catalog = catalog ?? throw new ArgumentNullException();

            _anchor = new SessionIdentifier(anchor, false);
            
            _resultwaiters = new Queue<GetResultsEvent>();
        }
        #endregion

        #region CatalogSearchObject0Z

        protected override sealed SessionIdentifier Anchor { get => _anchor; }

        protected override sealed ICubeStorage Catalog { get; }

        protected override sealed CatalogSearchManager Manager { get; }

        protected sealed override void ProcessCompleted(SearchCompletedEvent e)
        {
            Exception error = null;

            try
            {
                AccumulateResults(e.Results);

                // Recorded only on success, so the 5-second window is measured from the last
                // successful completion.
                _lastcompleted = System.DateTime.UtcNow;
            }
            catch (Exception x)
            {
                Warning("W2227-05: failed to process search-results [" + x.GetType().Name + "]:", x);
                error = x;
            }

            // This runs after both paths, so a failure still leaves the object Completed and
            // releases the waiting handlers.
            SetCompleted(error);
        }

        protected override void ProcessRequery(RequeryEvent e)
        {
            if (State is Initial)
            {
                SetState(new Searching());
            }
            else if (State is Completed)
            {
                // Example: completed at t=0s, a requery at t=3s is ignored and one at t=6s starts
                // a new search. A requery while searching does nothing.
                if (_lastcompleted.AddSeconds(5) < System.DateTime.UtcNow)
                {
                    SetState(new Implementation.SearchObject.CatalogSearchObject00Abstract.Searching());
                }
            }
        }

        protected override void ProcessGetResults(GetResultsEvent e)
        {
            if (State is Completed)
            {
                e.Handler(new CatalogResultItemSource(() => new Implementation.SearchObject.CatalogSearchObject00Abstract.PublicationReader(this)));
            }
            else
            {
                // Held until OnStateChanged sees a switch to Completed.
                _resultwaiters.Enqueue(e);
            }
        }

        #endregion

        #region ICatalogResult

        public override void BeginGetResultItems(System.Action<CatalogResultItemSource> handler, object context)
        {
            QueueEvent(new GetResultsEvent(handler, context));
        }

        #endregion

        /// <summary>
        /// When the search key is already present and the operation does not have to happen, this call triggers the requery operation.
        /// </summary>
        public void Requery()
        {
            QueueEvent(new RequeryEvent());
        }

        public override int ResultCountLimit { get => 32; }

        public sealed override byte[] SearchKey => Anchor.Data;

        protected override void OnStateChanged(SearchObjectState sold, SearchObjectState snew)
        {
            base.OnStateChanged(sold, snew);

            if (snew is Completed)
                FlushWaiters();
        }

        private void FlushWaiters()
        {
            while (_resultwaiters.Any())
            {
                var waiter = _resultwaiters.Dequeue();
                // Each handler is started on a new Task, so handlers are not run inline in the
                // state-change call or one after another.
                new Task(() => TriggerWaitingHandler(waiter)).Start();
            }
        }

        private void TriggerWaitingHandler(GetResultsEvent waiter)
        {
            waiter.Handler(new CatalogResultItemSource(() => new Implementation.SearchObject.CatalogSearchObject00Abstract.PublicationReader(this)));
        }
        
        private void SetCompleted(Exception error)
        {
            SetState(new Completed());
        }

        private readonly SessionIdentifier _anchor;

        private readonly Queue<GetResultsEvent> _resultwaiters;

        System.DateTime _lastcompleted;
    }
}
