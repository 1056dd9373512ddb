/*
 * Gathers catalog search results by queueing events. The constructor registers one search key per
 * digest and Start begins processing. AddResults queues a result batch for a search object, and
 * GetItems queues a page read and takes its result.
 */
using Common;
using QUASADEX.Catalog.Search.Implementation.Spooler;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Commands.Database.Parameters;
using QUASADEX.Interfaces;
using System.Collections.Generic;

namespace QUASADEX.Catalog.Search
{

    class CatalogResultSpooler : ResultSpooler0Z
    {
        protected override sealed ICubeStorage Catalog { get; }

        protected override sealed ICatalogSearchManager Manager { get; }

        /// <summary>
        /// Create a spooler that will extract search results out of each 
        /// digest.
        /// </summary>
        public CatalogResultSpooler(ICatalogSearchManager manager, ICubeStorage catalog, IEnumerable<byte[]> digests)
        {
            // Both dependencies are required; null throws before any search key is added.
            Manager = manager ?? throw new System.ArgumentNullException();
            Catalog = catalog ?? throw new System.ArgumentNullException();

            AddSearchKeys(digests);
        }

        public void Start()
        {
            QueueEvent(new StartEvent());
        }

        /// <summary>
        /// Add a result set corresponding to a particular search object...
        /// </summary>
        public void AddResults(ICatalogSearchObject sobj, IEnumerable<CatalogResultItem> items)
        {
            // The items sequence is wrapped in a factory, so it is enumerated when the source is
            // read, not when it is queued.
            QueueEvent(new CaptureResultsEvent(sobj, new CatalogResultItemSource(() => items)));
        }

        public IEnumerable<CatalogResultItem> GetItems(RecordSetPaginationParameters pagination)
        {
            // The caller waits on WaitAndValidate for the read event before the page is returned.
            var result = QueueEvent(new ReadResultsEvent(pagination)).WaitAndValidate();

            return result.Result;
        }

    }
}
