/*
 * Removes catalog attachments for the given anchors from the source provider. Execute calls
 * ValidateProvider first. PopulateAttachments then pages through Provider.Query for each anchor
 * and fills a shared queue of attachment identifiers. EffectuateDetach drains that queue through
 * Provider.Detach and counts Delete dispositions. CatalogNoMatchingException is thrown when
 * nothing is found, when nothing is deleted, or when only some items are deleted, and the journal
 * is closed in the finally block either way.
 */
using System.Collections.Generic;
using System.Linq;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Commands;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using Cube.Interface;
using Common;

namespace QUASADEX.Catalog.Operations
{
    /// <summary>
    /// Implements the attachment removal operation.
    /// </summary>
    internal class CatalogDetachOperation : CatalogOperation
    {
        #region "lifecycle"

        /// <summary>
        /// Instantiates the operation.
        /// </summary>
        /// <param name="ec"></param>
        public CatalogDetachOperation(IExecutionContext ec, OperationJournalWriter journal = null) 
            : base (ec, journal)
        {
            // Anchors accumulate across WithAnchors calls with no de-duplication, so an anchor
            // given twice is queried twice.
            _anchors = new List<byte[]>();
            _queue = new Queue<AttachmentIdentifier>();
        }

        private readonly List<byte[]> _anchors;
        
        /// <summary>
        /// Filled by PopulateAttachments and emptied by EffectuateDetach, so the two must run in
        /// that order within one Execute.
        /// </summary>
        private readonly Queue<AttachmentIdentifier> _queue;

        /// <summary>
        /// Always return true.
        /// </summary>
        public override bool UseDefaultIdentity
        {
            get => true;
        }

        /// <summary>
        /// Effectuates the operation.
        /// </summary>
        /// <returns></returns>
        public CatalogDetachResultCollection Execute()
        {
            var verbose = this.ShowVerbose;

            base.CreateJournal();

            var header = Log.CreateDebug().WithHeader("M2327-14: catalog detach ...");

            var result = new CatalogDetachResultCollection();

            try
            {
                // step: prepare

                ValidateProvider();

                PopulateAttachments();

                base.Journal.Write("ItemsCount", _queue.Count);

                // An empty anchor list also ends here, because no query runs and the queue stays
                // empty.
                if (!_queue.Any())
                {
                    throw new CatalogNoMatchingException("E2327-15: catalog DETACH found no matching items.");
                }

                // The snapshot is taken before EffectuateDetach dequeues everything; without it
                // the result items would be empty.
                var items = _queue.ToArray();

                int count = EffectuateDetach();

                // Results are returned only when every queued item was deleted. For example, with
                // 5 queued and 3 deleted, the message reads "(3/5)".
                if (count == 0)
                {
                    throw new CatalogNoMatchingException("E2328-25: catalog DETACH did not affect any items.");
                }
                else if (count < items.Length)
                {
                    throw new CatalogNoMatchingException("E2327-17: catalog DETACH did not complete all items (" + count + "/" + items.Length + ").");
                }

                // step: return

                result.Items = items.Select(ConvertAttachmentIdentifier).ToArray();

                // step: done!

                header = header.WithHeader("M2327-14: catalog detach completed.");
            }
            catch (System.Exception error)
            {
                header = header.WithSeverity(LogSeverity.Error)
                    .WithHeader("E2327-16: catalog detach error:\n{0}", error.ToSummaryString())
                    .WithExceptionData(error);

                // The exception propagates after the error header is recorded, and the finally
                // block still writes the journal.
                throw;
            }
            finally
            {
                base.EndJournal(header, verbose);
            }

            return result;
        }

        /// <summary>
        /// Converts the cube value to the local result item.
        /// </summary>
        /// <param name="argument"></param>
        /// <returns></returns>
        private CatalogDetachResult ConvertAttachmentIdentifier(AttachmentIdentifier argument) 
            => new CatalogDetachResult
            {
                AnchorKey = new SessionIdentifier(argument.AnchorKey),
                ContentKey = new SessionIdentifier(argument.ContentKey),
                ContentType = argument.ContentType
            };

        #endregion

        #region "operation methods"

        /// <summary>
        /// Remembers the identity for the operation.
        /// </summary>
        public CatalogDetachOperation WithActor(object argument)
        {
            base.SetActor(argument);

            return this;
        }

        /// <summary>
        /// Remembers an anchor for the operation.
        /// </summary>
        /// <param name="argument"></param>
        public CatalogDetachOperation WithAnchors(object argument)
        {
            // A null argument is ignored rather than converted.
            if (argument != null)
            {
                _anchors.AddRange(base.AnchorConverter.ConvertToAnchorBytes(EC, argument));
            }

            return this;
        }

        /// <summary>
        /// Remembers the catalog for the operation.
        /// </summary>
        /// <param name="argument"></param>
        /// <returns></returns>
        public CatalogDetachOperation WithCatalog(object argument)
        {
            SetSource(argument);

            return this;
        }

        #endregion

        #region "helper methods"

        /// <summary>
        /// Gets attachments for query.
        /// </summary>
        private void PopulateAttachments()
        {
            foreach (var anchor in _anchors)
            {
                PopulateAttachments(anchor);
            }
        }

        /// <summary>
        /// Gets attachments for query.
        /// </summary>
        private void PopulateAttachments(byte[] anchor)
        {
            // create query

            var query = new AttachmentQuery();

            // records already queued whose insert time equals the current bound
            int seen = 0;

            // loop pages ...

            while (true)
            {
                // attempt query attachment record

                var recordset = base.Provider.Query(anchor, query);

                // query.NotAfter carries the insert time of the last queued record into the next
                // Query call. Records at that boundary time can come back again, and seen counts
                // how many of them are already queued.
                var bound = query.NotAfter;
                int skip = seen;
                bool added = false;

                // Paging stops when the provider returns an empty page or a page with no new records.
                if (!recordset.Any())
                {
                    break;
                }

                // populate queue

                foreach (var item in recordset)
                {
                    // Drops up to skip records whose insert time equals the bound. For example, if
                    // the previous page ended with two records at time T, then seen is 2 and the
                    // first two records at T on this page are skipped.
                    if (0 < skip && object.Equals(item.InsertTime, bound))
                    {
                        skip--;
                        continue;
                    }

                    _queue.Enqueue(new AttachmentIdentifier(item));
                    added = true;
                    // seen grows while consecutive records share one insert time and resets to 1
                    // on a new time. For example, times T1, T2, T2 give seen 1, 1, 2.
                    seen = object.Equals(item.InsertTime, query.NotAfter) ? seen + 1 : 1;

                    query.NotAfter = item.InsertTime;
                }

                // A page made up only of skipped records also ends paging, so repeated boundary
                // pages cannot loop forever.
                if (!added)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Performs the detach operation.
        /// </summary>
        /// <returns></returns>
        private int EffectuateDetach()
        {
            // The count is captured before draining, because _queue.Count reaches zero by the end
            // of the loop.
            int count = _queue.Count;
            int detached = 0;

            while (0 < _queue.Count)
            {
                var result = base.Provider.Detach(_queue.Dequeue());

                // Any disposition other than Delete counts as not detached, and the item is still
                // dequeued.
                if (result.Disposition == AttachmentDisposition.Delete)
                {
                    detached++;
                }
            }

            base.Journal.Write("ItemsDetached", detached);

            if (detached < count)
            {
                // This empty element marks a partial detach in the journal. Execute then reports
                // it as an error through the returned count.
                base.Journal.WriteEmptyElement("NotAllItemsWereDetached");
            }

            return detached;
        }

        #endregion
    }
}
