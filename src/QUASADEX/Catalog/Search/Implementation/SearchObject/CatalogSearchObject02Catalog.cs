/*
 * Runs the catalog query when the search object enters Searching. OnStateChanged starts a
 * background task that builds a CatalogSearchCommand from the anchor, the accepted content types,
 * the catalog and the result limit, and executes it through the manager's target. The task then
 * queues either a SearchCompletedEvent with the results or a SearchFailedEvent with the exception.
 * The accepted types, encoded publications and keyword indexes, are shared by all instances.
 */
using System;
using System.Threading.Tasks;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Interfaces;
using Common;
using QUASADEX.ContentTypes;
using QUASADEX.ContentTypes.Applications;
using QUASADEX.Extensions;

namespace QUASADEX.Catalog.Search.Implementation.SearchObject
{
	internal abstract class CatalogSearchObject02Catalog : CatalogSearchObject01State
	{
		public CatalogSearchObject02Catalog()
		{
		}

		private void RunQueryWork()
		{
			// This runs on the task, outside event processing, so the results reach the state
			// machine only through queued events.
			ValidateEventProcessing(false);
			
			try
			{
				var command = new CatalogSearchCommand
				{
					Method = new CatalogSearchProviderMethod(),
					Argument = Anchor,
					ContentType = AcceptContentTypes,
					Sources = {Catalog},
					MaximumCount = ResultCountLimit,
				};
				
				Manager.Target.ExecuteExtract(command, out CatalogResultCollection results);
				TraceSearchResult("found " + results.Items.Count + " item(s) ...");
				QueueEvent(new SearchCompletedEvent(results));
			}
			catch (Exception error)
			{
				QueueEvent(new SearchFailedEvent(error));
			}
		}

		protected override ContentTypeSet AcceptContentTypes => _accepttypeset.Value;

		private static ContentType[] _accepttypes =
		{
			new EncodedPublicationContentType(),
			new KeywordIndexContentType(),
		};

		private static readonly Lazy<ContentTypeSet> _accepttypeset = new Lazy<ContentTypeSet>(() => new ContentTypeSet(_accepttypes));

		protected override void OnStateChanged(SearchObjectState sold, SearchObjectState snew)
		{
			base.OnStateChanged(sold, snew);
			
			if (snew is Searching)
			{
				// The task is started and not awaited. Any exception inside RunQueryWork is turned
				// into a SearchFailedEvent.
				new Task(RunQueryWork).Start();
			}
		}
	}
}
