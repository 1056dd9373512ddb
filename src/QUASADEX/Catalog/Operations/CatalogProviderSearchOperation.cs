/*
 * Searches the catalog's provider for records under each anchor digest taken from the qualifier's
 * keywords, and collects converted results. Execute first copies the search parameters into the
 * query through UpdateQuery, then loops over the anchors, querying the provider and keeping items
 * newer than NotBefore until ResultCountLimit items are gathered. Every step is written to the
 * journal, and the journal is closed in all cases after it is created. No default catalog is used,
 * so SetSource must supply one before Execute.
 */
namespace QUASADEX.Catalog.Operations
{
	using System.Collections.Generic;
	using System.Linq;
	using QUASADEX.Catalog.Abstract;
	using QUASADEX.ContentTypes;
	using QUASADEX.Diagnostics;
	using QUASADEX.Operations;
	using Common;
	using Cube;
	using Cube.Exceptions;
	using Cube.Interface;
	using QUASADEX.Logging;

	/// <summary>
	/// Represents the operation to search resources from the catalog.
	/// </summary>
	///
	/// <remarks>
	/// The search operation is abstracted by the abstract base class.
	/// </remarks>

	internal class CatalogProviderSearchOperation : CatalogSearchCommonOperation, IElementaryCatalogSearchOperation
	{
		/// <summary>
		/// The verbose flag also turns on when the catalog-search trace flag is enabled, and is
		/// handed to EndJournal.
		/// </summary>
		protected override bool ShowVerbose => base.ShowVerbose || Common.ClassTrace.IsTraceEnabled(typeof(CatalogSearchTraceFlag));
		/// <summary>
		/// With this false, GetDefaultSource throws, so reading Catalog without an earlier
		/// SetSource fails.
		/// </summary>
		protected override bool UseDefaultCatalog => false;

		public CatalogProviderSearchOperation(IExecutionContext ec, OperationJournalWriter journal) : base(ec, journal)
		{
			_query = new AttachmentQuery();
		}

		public CatalogProviderSearchOperation WithDeferContent(bool defer)
		{
			// Passed to ConvertToCatalogResult for every record converted in Execute.
			_defercontent = defer;
			return this;
		}

		public IEnumerable<object> Execute()
		{
			// Collects results across anchors in order; for example, with a limit of 3, two kept
			// items from the first anchor and five records from the second give three results, the
			// last one from the second anchor.
			var results = new List<QUASADEX.Commands.Catalog.Results.CatalogResultItem>();
			var trace   = ShowVerbose;
			var m       = Common.Log.CreateDebug().WithHeader("M2639-06: catalog provider search ...");
			int n       = 0;

			IEnumerable<AttachmentRecord> records;

			// Kept outside the try, so the finally block only closes a journal that was created.
			CreateJournal();

			try
			{
				UpdateQuery();

				// Reading Qualifier, Catalog and Provider here forces their lazy resolution, so a
				// missing qualifier, catalog or provider fails inside the try and is logged.
				Journal.Write("SearchArgument", Qualifier);
				Journal.Write("Catalog", Catalog);
				Journal.Write("Provider", Provider);
				Journal.Write("Actor", Actor);

				SetQualifier(QualifierConverter.EvaluateVariables(EC, Qualifier));

				foreach (var e in QualifierConverter.TranslateKeywords(Qualifier).GetDigests())
				{
					Journal.Write("Anchor", DigestFormatter.To20String(e.Digest));

					try
					{
						records = Provider.Query(e.Digest, _query);
					}
					catch (NoMatchException)
					{
						// No match under one anchor counts as zero records, and the search goes on
						// with the next anchor.
						records = new AttachmentRecord[] { };
					}

					Journal.Write("NumberOfRecords", records.Count());

					foreach (var record in records)
					{
						var item = CatalogResultConverter.ConvertToCatalogResult(EC, record, Catalog, _defercontent);

						// Skipped items do not count toward the limit.
						if (!ValidateQueryResultItem(item)) continue;

						Journal.Write("Result", item);
						results.Add(item);

						// This break leaves the current anchor's loop; the check after it stops
						// the remaining anchors once n has reached the limit.
						if (++n >= ResultCountLimit) break;
					}

					if (n >= ResultCountLimit) break;
				}

				m = m.WithHeader("M2639-06: catalog provider search ...");
			}
			catch (System.Exception e)
			{
				m = m
					.WithSeverity(LogSeverity.Error)
					.WithHeader("E2639-07: catalog provider search failed.");

				// The failure is reported as a warning, then rethrown with its stack unchanged;
				// the finally block still closes the journal with the error message.
				this.Warning("W2228-03: catalog provider search failed:\n" + e.ToSummaryString());

				throw;
			}
			finally
			{
				EndJournal(m, trace);
			}

			return results;
		}

		private bool ValidateQueryResultItem(QUASADEX.Commands.Catalog.Results.CatalogResultItem item)
		{
			// The comparison is strict, so an item updated exactly at NotBefore is dropped.
			return (item != null && item.UpdateTime > _query.NotBefore);
		}

		private void UpdateQuery()
		{
			_query.RecordCountLimit = ResultCountLimit;
			// The provider is asked for records without their content.
			_query.WantContent = false;

			// When no content types are accepted, the query's ContentTypes is left as it was.
			if (AcceptContentTypes.Any())
			{
				_query.ContentTypes = ContentTypeConverter.ConvertToMimeList(AcceptContentTypes).ToArray();
				Journal.Write("ContentTypes", _query.ContentTypes);
			}

			// The parameters are copied at each Execute, so changes made to them afterwards are
			// not seen by this query.
			_query.NotAfter     = Parameters.NotAfter;
			_query.NotBefore    = Parameters.NotBefore;
			_query.Forward      = Parameters.Forward;

			Journal.Write("RecordCountLimit", _query.RecordCountLimit);
			Journal.Write("NotAfter", _query.NotAfter);

			if (Parameters.AcceptSignerKeyIdentifiers.Any())
			{
				_query.AcceptSigners = Parameters.AcceptSignerKeyIdentifiers.ToArray();
				Journal.Write("AcceptSigners", _query.AcceptSigners.ToSeparatorList());
			}
        }

        private readonly AttachmentQuery _query;
        private bool _defercontent;
    }
}
