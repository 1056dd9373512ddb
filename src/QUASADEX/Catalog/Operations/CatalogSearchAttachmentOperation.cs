/*
 * Finds catalog attachments for a single reference and returns every item the search reports.
 * WithReference turns a qualifier, a content reference or an attachment locator into the search
 * qualifier. Execute validates, runs SearchLoop, which hands each qualifying item to ItemQualify
 * where it is collected, and turns an empty result into a not-found exception.
 */
namespace QUASADEX.Catalog.Operations
{
	using System.Collections.Generic;
	using System.Linq;
	using QUASADEX.Catalog.Abstract;
	using QUASADEX.Commands.Catalog;
	using QUASADEX.Commands.Catalog.Results;
	using QUASADEX.ContentTypes;
	using QUASADEX.Exceptions;
	using QUASADEX.Extensions;
	using QUASADEX.Interfaces;
	using QUASADEX.Operations;
	using Common;

	/// <summary>
	/// Represents an operation to do catalog search for attachments directory or indirectly.
	/// </summary>

	internal class CatalogSearchAttachmentOperation : CatalogSearchOperation, IElementaryCatalogSearchOperation
	{
		/// <summary>
		/// Replaces the common default of 3, so without an explicit limit or pagination one result
		/// is asked for.
		/// </summary>
		public override int DefaultResultCountLimit => 1;

		public CatalogSearchAttachmentOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
		{
			_results = new List<CatalogResultItem>();
		}

		public CatalogSearchAttachmentOperation WithReference(object argument)
		{
			// A qualifier is used as given, a content reference also adds its content type to the
			// accepted types, and any other argument is refused.
			if (argument is IQualifier q)
			{
				SetQualifier(q);
			}
			else if (argument is AttachmentContentReference u)
			{
				_cref = u;
				SetQualifier(ContentReferenceConverter.ConvertToQualifier(EC, argument));
				SetAcceptContentType(_cref.ContentType);
			}
			else if (argument is AttachmentLocator)
			{
				SetQualifier(ContentReferenceConverter.ConvertToQualifier(EC, argument));
			}
			else throw new System.ArgumentException(
				"E2105-12: unable to use [" + argument + "] for attachment search."
			);

			return this;
		}

		public IEnumerable<object> Execute()
		{
			var m = Log.CreateDebug().WithHeader("E2639-04: attachment search ...");
			var t = true;

			CreateJournal();

			try
			{
				Validate();

				Journal.Write("Qualifier", Qualifier);

				SearchLoop(null);

				// An empty search becomes CatalogPublicationNotFoundException, so a successful
				// Execute always returns at least one item.
				if (!_results.Any())
				{
					throw new CatalogPublicationNotFoundException(
						"E2105-15: publication element " + Qualifier.ToDisplayName().Quote() +
						" was not found in catalog " + Catalog.URI.Quote() + ".");
				}

				m.WithHeader("E2639-04: catalog search attachment {0} returns {1} record(s).", Qualifier.ToDebugString(), _results.Count);
			}
			catch (System.Exception e)
			{
				m = m.WithSeverity(LogSeverity.Error).WithHeader("E2639-05: attachment content search failed:\n{0}", e.ToSummaryString()).WithExceptionData(e);
				throw;
			}
			finally
			{
				EndJournal(m, t);
			}

			// The list is never cleared, so items from an earlier Execute on the same instance
			// stay in it.
			return _results;
		}

		protected override bool ItemQualify(CatalogResultItem item)
		{
			// Records every item passed in and returns true for each.
			_results.Add(item);
			return true;
		}

		private readonly List<CatalogResultItem> _results;
		private QUASADEX.Commands.Catalog.ContentReference _cref;
    }
}
