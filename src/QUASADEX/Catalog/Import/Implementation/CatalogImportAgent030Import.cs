using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DORLERIA.Extensions;
using DORLERIA.Namespaces;
using QUASADEX.Commands;
using static QUASADEX.Converter.CommonConverters;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;
using Common;

namespace QUASADEX.Catalog.Import.Implementation
{
    /// <summary>
    /// Agent operation for concurrent import of content events.
    /// </summary>
    internal abstract class CatalogImportAgent030Import : CatalogImportAgent020Input
    {
        /// <summary>
        /// Carries the finished event and any failure from the background task back onto the
        /// agent's event queue.
        /// </summary>
        private class ImportTaskEvent : ImportEvent
        {
            public readonly ImportContentEvent E;
            public readonly Exception Error;
            public ImportTaskEvent(ImportContentEvent e, Exception error) : base()
            {
                this.E = e;
                this.Error = error;
            }
        }

        private readonly Queue<ImportContentEvent> _importqueue;
        private readonly HashSet<ImportContentEvent> _importtasks;

        /// <summary>
        /// Instantiates a queue-based importer.
        /// </summary>
        protected CatalogImportAgent030Import()
        {
            this._importqueue = new Queue<ImportContentEvent>();
            this._importtasks = new HashSet<ImportContentEvent>();
            this.AddHandler<ImportTaskEvent>(this.ProcessImportContentCompleted);
        }

        /// <summary>
        /// Agent content import trigger.
        /// </summary>
        /// <param name="e">Content import event.</param>
        protected override void ProcessImportContent(ImportContentEvent e)
        {
            this._importqueue.Enqueue(e);
            this.ReportProgress(ImportCounter.ImportQueue);
            // Flushing here may start the new entry at once if no task is running.
            this.FlushImportQueue();
        }

        /// <summary>
        /// Agent content import completion.
        /// </summary>
        /// <param name="e">Content import task event.</param>
        private void ProcessImportContentCompleted(ImportTaskEvent e)
        {
            // Only an event still tracked as running counts as completed, so a duplicate
            // completion does not advance progress twice.
            if (this._importtasks.Remove(e.E) == true)
            {
                this.ImportProgress.WorkCompleted(1, true, this);
                this.FlushImportQueue();
            }
        }

        /// <summary>
        /// Agent publication import trigger.
        /// </summary>
        /// <param name="e">Publication import event.</param>
        protected override void ProcessImportPublication(ImportPublicationEvent e)
        {
            try
            {
                this.ImportPublication(e);
            }
            catch (Exception exi)
            {
                this.QueueEvent(new ImportErrorEvent(e, exi));
            }
        }

        /// <summary>
        /// Activates queued import tasks, one at a time.
        /// </summary>
        private void FlushImportQueue()
        {
            this.ValidateEventProcessing(true);
            // At most one import task runs at a time because of the limit of 1.
            while (this._importqueue.Any() && (this._importtasks.Count < 1))
            {
                this.ScheduleImportTask(this._importqueue.Dequeue());
            }
            // Import is finished only when both the queue and the running set are empty, which
            // closes the milestone and lets the agent continue.
            if ((false == this._importqueue.Any()) && (false == this._importtasks.Any()))
            {
                this.ImportProgress.TaskTerminated(this);
                this.QueueEvent(new ContinueEvent());
            }
        }

        /// <summary>
        /// Schedules a content import task.
        /// </summary>
        /// <param name="e">Content import event.</param>
        private void ScheduleImportTask(ImportContentEvent e)
        {
            this._importtasks.Add(e);
            // The work runs off the event thread; all results come back as queued events instead
            // of touching agent state directly.
            new Task(() => this.ImportContentWork(e)).Start();
        }

        /// <summary>
        /// Imports a file and returns resulting publications, without mutating catalog state.
        /// </summary>
        /// <param name="e">Content import event.</param>
        private void ImportContentWork(ImportContentEvent e)
        {
            Exception workerror = null;
            DisposalContext disposables = new DisposalContext(true);
            try
            {
                this.TraceConditional(this.ShowContentImport, LogSeverity.Information, $"M3416-01: import {e.Path.Quote()} from [{e.Node.N?.ToString()}] ...");

                //  Calculate publications and attachments, not registered yet:
                //
                Stream source = StreamConverter.ConvertToStream(this.EC, e.Node);
                // The handler result is copied into a list first, so every publication is
                // enumerated before any of its events is queued.
                List<ICatalogImportPublication> publist = null;
                try
                {
                    publist = new List<ICatalogImportPublication>(e.Handler.Import(source, e.ContentType, e.Path));
                }
                finally
                {
                    // A resource publication keeps the source as its content, read when it is
                    // written; any other source is closed with this work's disposal context.
                    if (publist == null || !publist.OfType<Data.CatalogResourcePublication>().Any())
                        disposables.AddDisposal(source);
                }
                foreach (ICatalogImportPublication pub in publist)
                {
                    this.QueueEvent(new ImportPublicationEvent(e, pub));
                }
            }
            catch (Exception exi)
            {
                workerror = exi;
                Warning($"W2402-07: catalog file {e.Path.Quote()} import failed:\n{exi.ToSummaryString()}");
            }
            finally
            {
                disposables?.Dispose();
            }

            // The completion event is queued whether the import succeeded or failed, so the
            // running set is always emptied and the queue keeps draining.
            this.QueueEvent(new ImportTaskEvent(e, workerror));
        }

        /// <summary>
        /// Registers a publication result that was imported in parallel.
        /// </summary>
        private void ImportPublication(ImportPublicationEvent e)
        {
            ICatalogImportPublication pub = e.Result;
            this.ValidateEventProcessing(true);

            // A publication is only routed when AddReferenceTarget accepts it.
            if (this.AddReferenceTarget(pub))
            {
                // MicroData publications go to encoding, while original documents and resource
                // inclusions go straight to writing.
                if (pub.Kind is MicroDataPublicationKind)
                {
                    this.ReportCounterIncrement(ImportCounter.PublicationMicroData);
                    this.ScheduleEncode(pub);
                }
                else if (pub.Kind is OriginalDocumentPublicationKind)
                {
                    this.ReportCounterIncrement(ImportCounter.PublicationPrimary);
                    this.ScheduleWrite(pub);
                }
                else if (pub.Kind is ResourceInclusionKind)
                {
                    this.ReportCounterIncrement(ImportCounter.ResourceContent);
                    this.ScheduleWrite(pub);
                }
                else if (pub.Kind is ResourcePublicationKind)
                {
                }
                else
                {
                    Warning($"W2402-08: publication [{e.Result}] was ignored.");
                }
            }
        }
    }
}
