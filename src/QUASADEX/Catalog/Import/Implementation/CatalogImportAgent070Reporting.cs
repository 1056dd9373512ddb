/*
 * Adds attachment event counting and a lazily created progress reporter to the import agent chain.
 * The constructor registers handlers for attachment update and error events. Updates add to a
 * private count exposed as AttachmentUpdateCount, while errors are logged as warnings and counted
 * through ReportCounterIncrement as AttachmentError. The reporter is built through a factory on
 * the first read of ProgressReporter.
 */
using Common;
using System;
using QUASADEX.Interfaces;

namespace QUASADEX.Catalog.Import.Implementation
{
	//=============================================================================
	internal abstract class CatalogImportAgent070Reporting : CatalogImportAgent060References
	{
		private int _attachmentupdatecount;
		private readonly Lazy<IProgressReporter> _progressreporter;
		
		//=====================================================================
		public override int AttachmentUpdateCount => _attachmentupdatecount;
		protected override IProgressReporter ProgressReporter => _progressreporter.Value;
		
		//=====================================================================
		protected CatalogImportAgent070Reporting()
		{
			_progressreporter = new Lazy<IProgressReporter>(CreateProgressReporter);
			AddHandler<AttachmentUpdateReportEvent>(ProcessAttachmentReport);
			AddHandler<AttachmentErrorEvent>(ProcessAttachmentError);
		}
		
		//=====================================================================
		private void ProcessAttachmentReport(AttachmentUpdateReportEvent e)
		{
			// Adds one per update event. No code here resets it.
			_attachmentupdatecount += 1;
		}

		private void ProcessAttachmentError(AttachmentErrorEvent e)
		{
			this.Warning($"W2265-14: import attachment error [{e.Previous.P}]:\n{e.Error.ToSummaryString()}");
			ReportCounterIncrement(ImportCounter.AttachmentError);
		}

		private IProgressReporter CreateProgressReporter()
		{
			var factory = ObjectFactory.CreateInstance<IProgressReporterFactory>();
			// Passes the agent's Target and the agent itself to the factory, together with the
			// reporter key and the display title.
			return factory.CreateProgressReporter(Target, this, "catalogimport", "M2277-03: catalog import");
		}
	}
}
