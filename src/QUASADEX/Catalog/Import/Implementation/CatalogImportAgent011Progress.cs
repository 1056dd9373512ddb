using System;
using DORLERIA.Extensions;
using DORLERIA.Namespaces;
using QUASADEX.Commands;
using QUASADEX.Commands.Content;
using QUASADEX.Extensions;
using Common;
using QUASADEX.Interfaces;

namespace QUASADEX.Catalog.Import.Implementation
{
    /// <summary>
    /// Milestone progress reporting for catalog imports, coupled to the central execution target task monitor.
    /// </summary>
    internal abstract class CatalogImportAgent011Progress : CatalogImportAgent010State
    {
        private readonly Lazy<IProgressReporter> _importprogress;
        private readonly Lazy<IProgressReporter> _encodingprogress;
        private readonly Lazy<IProgressReporter> _writeprogress;

        /// <summary>
        /// Main concurrent import phase progress.
        /// </summary>
        protected IProgressReporter ImportProgress
        {
            get => this._importprogress.Value;
        }

        /// <summary>
        /// Publication MicroData encoding phase progress.
        /// </summary>
        protected IProgressReporter EncodingProgress
        {
            get => this._encodingprogress.Value;
        }

        /// <summary>
        /// Publication content writing phase progress.
        /// </summary>
        protected IProgressReporter WriteProgress
        {
            get => this._writeprogress.Value;
        }

        /// <summary>
        /// Instantiates an import milestone progress reporter.
        /// </summary>
        public CatalogImportAgent011Progress()
        {
            // The reporters are created on first use rather than here, so the factory and Target
            // are only touched once a phase actually reports.
            this._importprogress = new Lazy<IProgressReporter>(CreateImportProgressReporter);
            this._encodingprogress = new Lazy<IProgressReporter>(CreateEncodingProgressReporter);
            this._writeprogress = new Lazy<IProgressReporter>(CreateWriteProgressReporter);
        }

        /// <summary>
        /// Creates the main import progress reporter.
        /// </summary>
        /// <returns>Progress reporter.</returns>
        private IProgressReporter CreateImportProgressReporter()
        {
            // The hash suffix gives each agent instance its own reporter key, so concurrent
            // imports on the same target do not share a milestone.
            return ObjectFactory.CreateInstance<IProgressReporterFactory>().CreateProgressReporter(this.Target, this, "quasadex:catalog-import:2406-07:" + this.GetHashCode().ToString("X"), "M2406-07: catalog content import");
        }

        /// <summary>
        /// Creates the Encoding progress reporter.
        /// </summary>
        /// <returns>Progress reporter.</returns>
        private IProgressReporter CreateEncodingProgressReporter()
        {
            // Same keying as the import reporter, with a distinct phase code so encoding progress
            // is tracked separately.
            return ObjectFactory.CreateInstance<IProgressReporterFactory>().CreateProgressReporter(this.Target, this, "quasadex:catalog-import:2406-11:" + this.GetHashCode().ToString("X"), "M2406-11: publication encoding");
        }

        /// <summary>
        /// Creates the write progress reporter.
        /// </summary>
        /// <returns>Progress reporter.</returns>
        private IProgressReporter CreateWriteProgressReporter()
        {
            // Same keying, with its own phase code for the write phase.
            return ObjectFactory.CreateInstance<IProgressReporterFactory>().CreateProgressReporter(this.Target, this, "quasadex:catalog-import:2406-14:" + this.GetHashCode().ToString("X"), "M2406-14: content update");
        }

        /// <summary>
        /// Updates the import progress with another phase increment.
        /// </summary>
        /// <param name="counter">Counter that was incremented.</param>
        protected void ReportProgress(ImportCounter counter)
        {
            // Only the import queue counter affects total work here; every other counter is
            // accepted and ignored.
            switch (counter)
            {
                case ImportCounter.ImportQueue:
                    // Each queued file adds one unit of total work, matched by one WorkCompleted
                    // when its task finishes.
                    this.ImportProgress.SetTotalWork(1, true, this);
                    break;
                default:
                    break;
            }
        }
    }
}
