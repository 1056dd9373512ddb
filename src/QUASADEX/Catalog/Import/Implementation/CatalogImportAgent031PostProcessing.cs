using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using QUASADEX.Interfaces;

namespace QUASADEX.Catalog.Import.Implementation
{
    /// <summary>
    /// Postprocessing support for import, run after the import has terminated.
    /// </summary>
    internal abstract class CatalogImportAgent031PostProcessing : CatalogImportAgent030Import
    {
        /// <summary>
        /// Post-processing operations queued for execution after the import.
        /// </summary>
        private readonly Queue<CatalogImportPostProcessing> _postprocessingqueue;
        
        /// <summary>
        /// Instantiates a queue-based postprocessing operator.
        /// </summary>
        public CatalogImportAgent031PostProcessing()
        {
            this._postprocessingqueue = new Queue<CatalogImportPostProcessing>();
        }

        /// <summary>
        /// Enables post-processing work after the catalog import process has terminated.
        /// </summary>
        /// <param name="sold">State old value.</param>
        /// <param name="snew">State new value.</param>
        protected override void OnStateChanged(StateBase sold, StateBase snew)
        {
            base.OnStateChanged(sold, snew);
            // Post-processing starts only on entering Processing; if nothing was queued the agent
            // continues at once.
            if (snew is Processing)
            {
                if (0 < this._postprocessingqueue.Count)
                {
                    // Queued operations run on a pool thread, and a ContinueEvent follows once the
                    // work ends.
                    Task.Run(() => this.PostProcessingWork());
                }
                else
                {
                    this.QueueEvent(new ContinueEvent());
                }
            }
        }

        /// <summary>
        /// Receives completion post-processing, when available.
        /// </summary>
        /// <param name="handler">Handler requesting the post-processing.</param>
        /// <param name="pp">Post-processing operation.</param>
        public override void QueuePostProcessing(object handler, CatalogImportPostProcessing pp)
        {
            this._postprocessingqueue.Enqueue(pp);
            // This counter does not change total work in ReportProgress, so post-processing is not
            // part of the import milestone.
            this.ReportProgress(ImportCounter.PostProcessingQueue);
        }

        /// <summary>
        /// Runs the queued post-processing operations.
        /// </summary>
        private void PostProcessingWork()
        {
            try
            {
                while (this._postprocessingqueue.Any())
                {
                    CatalogImportPostProcessing pp = this._postprocessingqueue.Dequeue();
                    // The returned publications are only enumerated, which forces any lazy work in
                    // the operation to run; the items themselves are discarded.
                    foreach (ICatalogImportPublication p in pp(this))
                    {
                    }
                }
            }
            catch (Exception exi)
            {
                // The first failure stops the remaining queued operations, and the agent still
                // continues afterwards.
                this.Warning($"W2224-17: post-processing error:\n{exi.ToSummaryString()}");
            }

            this.QueueEvent(new ContinueEvent());
        }
    }
}
