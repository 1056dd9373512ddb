/*
 * Implements the catalog's operations as handlers on the state machine. A first read opens the
 * stream for reading and loads it on a background task; readers wait until the load finishes and
 * then get a list copy of the records, or the load error. Updates and deletes change the in-memory
 * sorted list and move the catalog to CatalogModified; a commit in that state opens a write stream
 * and saves on a background task. Requests arriving while a stream is open are parked with the
 * commit waiters and queued again as events once the stream closes.
 */
using Common;
using Security.Exceptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Linq;
using static System.StringComparison;
using Security.Interfaces.Catalogs;
using static Security.Catalogs.Implementation.Compact.CompactCatalog00;

using Exception = System.Exception;
using IComparer = System.Collections.IComparer;
using StringComparer = System.StringComparer;

namespace Security.Catalogs.Implementation.Compact
{
    // CompactCatalog02Records: - actual catalog implementation

    internal abstract class CompactCatalog02Records : CompactCatalog01State
    {
        /// <summary>
        /// Readers waiting for the first load; completed on the move to CatalogIdle or
        /// CatalogFailed.
        /// </summary>
        private readonly WaitableEventQueue<ReadEvent> _readers;
        /// <summary>
        /// Commits, plus updates or deletes that arrived while a stream was open.
        /// </summary>
        private readonly WaitableEventQueue<CatalogWaitableEvent> _commitwaiters;
        /// <summary>
        /// Not created here; it must exist before readers complete or records change. With byte[]
        /// keys it needs a comparer given at construction, because arrays have no default ordering.
        /// </summary>
        protected SortedList<byte[], CatalogKeyRecord> _records;

        public CompactCatalog02Records()
        {
            this._readers = new WaitableEventQueue<ReadEvent>();
            this._commitwaiters = new WaitableEventQueue<CatalogWaitableEvent>();

            // Load and save completion come back as events through the same machine as caller
            // requests, and every SetState call in this class is made from one of these handlers.
            AddHandler<ReadEvent>(this.ProcessRead);
            AddHandler<UpdateEvent>(this.ProcessUpdate);
            AddHandler<DeleteEvent>(this.ProcessDelete);
            AddHandler<CommitEvent>(this.ProcessCommit);
            AddHandler<LoadCompleteEvent>(this.ProcessLoadCompleted);
            AddHandler<SaveCompleteEvent>(this.ProcessSaveCompleted);
        }

        protected override void OnStateChanged(CatalogState sold, CatalogState snew)
        {
            base.OnStateChanged(sold, snew);

            bool wasOpen = sold is CompactOpen;
            bool isOpen = snew is CompactOpen;

            // The stream is closed first, then parked commits, updates and deletes are queued
            // again so their handlers see the new state; after a successful save the state is
            // CatalogIdle and a requeued commit completes with no error.
            if (wasOpen && !isOpen)
            {
                CloseStream();

                _commitwaiters.Requeue(e => QueueEvent(e));
            }

            if (snew is CompactFirstLoading loading)
            {
                // The load runs off the handler; its outcome returns as a LoadCompleteEvent.
                Task.Run(() => this.Load(loading));
                return;
            }

            if (snew is CompactSave saving)
            {
                Task.Run(() => this.Save(saving));
            }

            if (snew is CatalogIdle)
            {
                _readers.Complete(null, r => r.Results = _records.Values.ToList());
            }
            else if(snew is CatalogFailed failed)
            {
                // On failure, waiters still held in either queue complete with the load or save
                // error.
                _commitwaiters.Complete(failed.Error, null);
                _readers.Complete(failed.Error, null);
            }
        }

        /// <summary>
        /// Only CatalogEmpty and CompactFirstLoading accept a read; in any other state, CatalogIdle
        /// included, the reader is completed at once with E3506-09.
        /// </summary>
        private void ProcessRead(ReadEvent e)
        {
            bool queued = false;
            Exception completer = null;

            try
            {
                // Hvis kataloget er i CatalogEmpty, åbner vi det og sætter
                // indlæsningen i gang, så læserne kan besvares.

                if (this.State is CatalogEmpty)
                {
                    // OpenStream runs before the state change, so if it throws the catalog stays
                    // in CatalogEmpty and the reader completes with that exception.
                    this.SetState(new CompactFirstLoading(this.OpenStream(false)));
                    this._readers.Enqueue(e);
                    queued = true;
                }
                else if (State is CompactFirstLoading)
                {
                    // indlæsning er i gang; læseren venter på at den afsluttes...
                    this._readers.Enqueue(e);
                    queued = true;
                }
                else
                {
                    throw new InvalidOperationException("E3506-09: catalog could not be read in state [" + State?.ToString() + "].");
                }
            }
            catch (Exception firstex)
            {
                completer = firstex;
            }

            // complete immediately if the reader was not queued
            if (!queued)
            {
                e.Complete(completer);
            }
        }

        private void ProcessLoadCompleted(LoadCompleteEvent e)
        {
            // Indlæsningen er afsluttet; ventende læsere behandles ved tilstandsskiftet.

            if (this.State is CompactOpen)
            {
                if (e.Error == null)
                {
                    this.SetState(new CatalogIdle());
                }
                else
                {
                    this.SetState(new CatalogFailed(e.Error));
                }
            }
            else
            {
                this.ReportUnhandledEvent(e);
            }
        }

        private void ProcessSaveCompleted(SaveCompleteEvent e)
        {
            // Gemningen er afsluttet; ventende behandles ved tilstandsskiftet.

            if (this.State is CompactSave)
            {
                if (e.Error == null)
                {
                    this.SetState(new CatalogIdle());
                }
                else
                {
                    this.SetState(new CatalogFailed(e.Error));
                }
            }
            else
            {
                this.ReportUnhandledEvent(e);
            }
        }

        /// <summary>
        /// If the catalog is busy with a stream, the update is parked with the commit waiters. It
        /// is completed when the requeued update is handled.
        /// </summary>
        private void ProcessUpdate(UpdateEvent e)
        {
            bool queued = false;
            Exception completer = null;

            try
            {
                if (this.BeginModify(e))
                {
                    this.Update(e);
                }
                else
                {
                    // BeginModify has parked the event; completing it now would release the caller
                    // before the change is made.
                    queued = true;
                }
            }
            catch (Exception ex)
            {
                completer = ex;
            }
            
            if (!queued)
            {
                e.Complete(completer);
            }
        }

        private void ProcessDelete(DeleteEvent e)
        {
            bool queued = false;
            Exception completer = null;

            try
            {
                if (this.BeginModify(e))
                {
                    this.Delete(e);
                }
                else
                {
                    queued = true;
                }
            }
            catch (Exception ex)
            {
                completer = ex;
            }
            if (!queued)
            {
                e.Complete(completer);
            }
        }

        private void ProcessCommit(CommitEvent e)
        {
            bool queued = false;
            Exception completer = null;

            try
            {
                if (this.State is CatalogIdle)
                {
                    // intet nyt siden sidst...
                }
                else if (this.State is CatalogModified)
                {
                    // Enqueued first, so it is among the waiters requeued when the save ends and
                    // the stream closes.
                    this._commitwaiters.Enqueue(e);
                    this.SetState(new CompactSave(this.OpenStream(true)));
                    queued = true;
                }
                else if (this.State is CompactOpen)
                {
                    // A load or save is running; the commit waits for it and is handled again
                    // afterwards.
                    this._commitwaiters.Enqueue(e);
                    queued = true;
                }
                else
                {
                    throw new InvalidOperationException("E3506-12: catalog commit not allowed in state [" + State?.ToString() + "].");
                }
            }
            catch (Exception ex)
            {
                completer = ex;
            }
            if (!queued)
            {
                e.Complete(completer);
            }
        }

        /// <summary>
        /// Returns true when the records may change now: CatalogIdle first moves to
        /// CatalogModified, CatalogModified stays. While a stream is open the event is parked and
        /// false returned; other states, such as CatalogEmpty or CatalogFailed, throw E3506-11.
        /// </summary>
        private bool BeginModify(CatalogWaitableEvent e)
        {
            var queue = true;

            if (this.State is CatalogIdle)
            {
                this.SetState(new CatalogModified());
            }
            else if (this.State is CatalogModified)
            {
            }
            else if (this.State is CompactOpen)
            {
                this._commitwaiters.Enqueue(e);
                queue = false;
            }
            else
            {
                throw new InvalidOperationException("E3506-11: catalog update not allowed in state [" + State?.ToString() + "].");
            }

            return queue;
        }

        private void Delete(DeleteEvent e)
        {
            e.WasRemoved = this._records.Remove(e.KeyID);
        }

        /// <summary>
        /// Writes the record unless one with the same KeyID is stored and CatalogKeyRecordComparer
        /// finds the two equal; returns whether it wrote.
        /// </summary>
        private bool Update(UpdateEvent e)
        {
            bool queue = true;
            var record = e.Argument;
            CatalogKeyRecord oldrecord;

            if (this._records.TryGetValue(record.KeyID, out oldrecord))
            {
                if (CatalogKeyRecordComparer.Equals(record, oldrecord))
                {
                    queue = false;
                }
            }

            if (queue)
            {
                this._records[record.KeyID] = record;
            }

            return queue;
        }

        /// <summary>
        /// Success and exception both end in one LoadCompleteEvent, so the machine can leave
        /// CompactFirstLoading either way.
        /// </summary>
        private void Load(CompactOpen loading)
        {
            Exception ex = null;

            try
            {
                this.LoadProtected(loading.Stream);
            }
            catch (Exception lex)
            {
                ex = lex;
            }

            this.QueueEvent(new LoadCompleteEvent(ex));
        }

        private void Save(CompactSave saving)
        {
            Exception ex = null;

            try
            {
                this.SaveProtected(saving.Stream);
            }
            catch (Exception lex)
            {
                ex = lex;
            }

            this.QueueEvent(new SaveCompleteEvent(ex));
        }
    }

}
