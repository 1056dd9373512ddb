namespace QUASADEX.Catalog.Operations
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using QUASADEX.Commands.Catalog;
	using QUASADEX.Commands.Catalog.Results;
	using QUASADEX.Commands.Session;
	using QUASADEX.ContentTypes.Applications;
	using QUASADEX.Extensions;
	using QUASADEX.Interfaces;
	using QUASADEX.Operations;
	using Common;

	/// <summary>
	/// CATALOG SERVICE SEARCH: finds the service locators promoted in the catalog under a
	/// keyword; with a last attachment time only those promoted since. The result's last
	/// attachment is the newest one seen, for the next search to start from.
	/// </summary>
	internal class CatalogServiceSearchOperation : CatalogSearchOperation
	{
		/// <summary>
		/// The most publications one search reads.
		/// </summary>
		public override int DefaultResultCountLimit => 100;

		private CatalogServiceSearchCommand _node;
		private readonly List<TargetLocator> _locators = new List<TargetLocator>();
		private DateTime _last;

		public CatalogServiceSearchOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
		{
			SetAcceptContentType(new EncodedPublicationContentType());
		}

		public CatalogServiceSearchOperation WithNode(CatalogServiceSearchCommand node)
		{
			_node = node;
			SetActor(node.Actor);
			SetSource(node.Catalog);
			if (node.LastAttachment != default(DateTime))
			{
				SetNotBefore(node.LastAttachment);
			}
			_last = node.LastAttachment;
			return this;
		}

		public CatalogServiceLocatorResult Execute()
		{
			var verbose = ShowVerbose;
			var l = Log.CreateDebug().WithHeader("M2154-40: catalog service search ...");

			CreateJournal();
			try
			{
				var keyword = _node.Keyword ?? throw new ArgumentException("E2154-41: catalog service search requires a keyword.");
				var qualifier = QualifierConverter.TranslateToQualifier(EC, keyword);

				Journal.Write("Qualifier", qualifier);
				SearchLoop(qualifier);

				l = l.WithHeader("M2154-40: catalog service search {0} found {1} service(s).", qualifier.ToDisplayName().Quote(), _locators.Count);
			}
			catch (Exception x)
			{
				verbose = true;
				l = l.WithSeverity(LogSeverity.Error).WithHeader("E2154-42: catalog service search failed:\n{0}", x.ToSummaryString()).WithExceptionData(x);
				throw;
			}
			finally
			{
				EndJournal(l, verbose);
			}

			return new CatalogServiceLocatorResult
			{
				Locators = _locators.ToArray(),
				LastAttachment = _last
			};
		}

		protected override bool ItemQualify(CatalogResultItem item)
		{
			var locators = item.Descriptor?.Items.OfType<TargetLocator>().ToList();

			if (locators == null || !locators.Any()) return false;

			_locators.AddRange(locators);
			if (item.UpdateTime > _last) _last = item.UpdateTime;
			return true;
		}
	}
}
