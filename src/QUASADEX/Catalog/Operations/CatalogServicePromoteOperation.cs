namespace QUASADEX.Catalog.Operations
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using QUASADEX.Commands;
	using QUASADEX.Commands.Catalog;
	using QUASADEX.Commands.Catalog.Results;
	using QUASADEX.Commands.Publication;
	using QUASADEX.Commands.Publication.Elements;
	using QUASADEX.Commands.Session;
	using QUASADEX.ContentTypes.Applications;
	using QUASADEX.Exceptions;
	using QUASADEX.Extensions;
	using QUASADEX.Interfaces;
	using QUASADEX.Operations;
	using Common;
	using Cube.Interface;

	/// <summary>
	/// CATALOG SERVICE PROMOTE: publishes the locator of a service target in the catalog under
	/// the given keywords, with the service identifier and types, so CATALOG SERVICE SEARCH finds
	/// it. A publication of an earlier promotion that is passed along is withdrawn once the new
	/// one stands.
	/// </summary>
	internal class CatalogServicePromoteOperation : CatalogOperation
	{
		public override bool UseDefaultIdentity => true;

		protected CatalogServicePromoteCommand Node { get; private set; }

		public CatalogServicePromoteOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
		{
		}

		public CatalogServicePromoteOperation WithNode(CatalogServicePromoteCommand node)
		{
			Node = node;
			SetActor(node.Actor);
			SetSource(node.Catalog);
			return this;
		}

		public CatalogServiceLocatorResult Execute()
		{
			var verbose = ShowVerbose;
			var l = Log.CreateDebug().WithHeader("M2154-30: catalog service promote ...");
			CatalogServiceLocatorResult result;

			CreateJournal();
			try
			{
				var catalog = Catalog ?? throw new CatalogUnavailableException("E2154-31: catalog [" + Source + "] unavailable.");
				var locator = ValidateLocator();
				var keywords = ValidateKeywords();

				locator.PublicationKeywords.AddRange(keywords);
				if (Node.ServiceIdentifier != null) locator.ServiceIdentifier = ExpressionConverter.ConvertToString(EC, Node.ServiceIdentifier);
				if (Node.ServiceTypes != null) locator.ServiceTypes = Node.ServiceTypes.ToList();

				Journal.Write("Locator", locator);

				var create = new PublicationCreateCommand();
				foreach (var keyword in keywords)
				{
					create.Items.Add(QualifierConverter.TranslateToQualifier(EC, keyword));
				}
				if (Node.PublicationKey != null)
				{
					create.Items.Add(new PublicationKeyElement { Identifier = Node.PublicationKey });
				}
				create.Items.Add(locator);
				Target.ExecuteExtract(out IReadOnlyPublicationRecord record, create);

				Target.ExecuteExtract(out CatalogPublishResult published, new CatalogPublishCommand
				{
					Signer = ActorRequired,
					Destination = catalog,
					Source = record,
					ACL = Node.Permissions
				});

				if (Node.ExistingPublication is CatalogPublishResult existing)
				{
					Withdraw(existing);
				}

				result = new CatalogServiceLocatorResult
				{
					Locators = new[] { locator },
					Published = new[] { published },
					LastAttachment = DateTime.UtcNow
				};
				l = l.WithHeader("M2154-30: catalog service {0} promoted on {1}.", locator, catalog.URI.Quote());
			}
			catch (Exception x)
			{
				verbose = true;
				l = l.WithSeverity(LogSeverity.Error).WithHeader("E2154-32: catalog service promote failed:\n{0}", x.ToSummaryString()).WithExceptionData(x);
				throw;
			}
			finally
			{
				EndJournal(l, verbose);
			}
			return result;
		}

		/// <summary>
		/// A locator is promoted as given, an execution target (no argument: this target) by its
		/// identifier.
		/// </summary>
		private TargetLocator ValidateLocator()
		{
			switch (Node.Argument)
			{
				case TargetLocator locator: return locator;
				case IExecutionTarget target: return new TargetLocator(target.TargetIdentifier);
				case null: return new TargetLocator(Target.TargetIdentifier);
				default: throw new ArgumentException("E2154-33: catalog service promote cannot use [" + Node.Argument + "] as a service.");
			}
		}

		private List<object> ValidateKeywords()
		{
			var keywords = Node.Keywords is IEnumerable<object> list && !(Node.Keywords is string) ? list.ToList() : new List<object> { Node.Keywords };
			keywords.RemoveAll(k => k == null);

			if (!keywords.Any())
			{
				throw new ArgumentException("E2154-34: catalog service promote requires a keyword.");
			}
			return keywords;
		}

		/// <summary>
		/// Detaches the earlier publication from each of its anchors.
		/// </summary>
		private void Withdraw(CatalogPublishResult existing)
		{
			var contenttype = new EncodedPublicationContentType().GetMimeType();

			foreach (var anchor in existing.Anchors ?? Enumerable.Empty<BinaryIdentifier>())
			{
				var r = Provider.Detach(new AttachmentIdentifier { AnchorKey = anchor.Data, ContentKey = existing.ContentKey.Data, ContentType = contenttype });
				Journal.Write("Withdrawn", r.Disposition);
			}
		}
	}
}
