/*
 * Publishes a publication record into a catalog storage as an attachment anchored by the record's
 * keywords. The fluent With methods only store raw arguments on Node; lazy fields convert them on
 * first read, and Attach reads them to fill a CatalogAttachWriteCommand that the execution
 * context's target runs. Because the lazy holders are built once, all With calls must come before
 * Execute, since later changes to Node are not seen after a value has been read. Execute turns
 * failures that are not IGeneralException into CatalogPublicationException.
 */
namespace QUASADEX.Catalog.Operations
{
	using System;
	using System.Linq;
	using QUASADEX.Commands;
	using QUASADEX.Commands.Catalog;
	using QUASADEX.Commands.Content.Specifiers;
	using QUASADEX.Commands.Publication;
	using QUASADEX.Commands.Security;
	using QUASADEX.Commands.Storage;
	using QUASADEX.ContentTypes.Applications;
	using QUASADEX.Exceptions;
	using QUASADEX.Extensions;
	using QUASADEX.Interfaces;
	using QUASADEX.Operations;
	using QUASADEX.Serialization;

	/// <summary>
	/// Represents the publishing operation in the catalog storage.
	/// </summary>

	public class CatalogPublishOperation : StandardOperation
	{
		public override bool UseDefaultIdentity => true;

		protected AccessControlSpecifier ACL => _acl.Value;
		protected ICubeStorage Catalog => _catalog.Value;
		protected ContentSpecifier EncodedRecord => _encodedrecord.Value;
		protected CatalogPublishCommand Node { get; private set; }
		protected KeywordCollection Keywords => _keywords.Value;
		protected IPublicationRecord Publication => _pr.Value;

		public CatalogPublishOperation(IExecutionContext ec, QUASADEX.Operations.OperationJournalWriter journal = null) : base(ec, journal)
		{
			// The encoded record and the keywords both read Publication, so the source is
			// converted once and shared by both.
			_catalog        = new Lazy<ICubeStorage>(ValidateCatalog);
			_encodedrecord  = new Lazy<ContentSpecifier>(ValidateContent);
			_pr             = new Lazy<IPublicationRecord>(ValidateSource);
			_acl            = new Lazy<AccessControlSpecifier>(ValidateAccessControl);
			_keywords       = new Lazy<KeywordCollection>(ValidateKeywords);

			Node = new CatalogPublishCommand();
		}

		public CatalogPublishOperation WithActor(object argument)
		{
			SetActor(argument);
			return this;
		}

		public CatalogPublishOperation WithSource(object argument)
		{
			Node.Source = argument;
			return this;
		}

		public CatalogPublishOperation WithStorage(object argument)
		{
			Node.Destination = argument;
			return this;
		}

		public CatalogPublishOperation WithAccessControl(object argument)
		{
			Node.ACL = argument;
			return this;
		}
		
		private ICubeStorage ValidateCatalog()
		{
			// Without a destination the default storage locator is used.
			var i = Node.Destination ?? new DefaultStorageLocator();
			var c = StorageConverter.ConvertToCubeStorage(EC, i, Actor);

			return c;
		}

		private IPublicationRecord ValidateSource()
		{
			var e = Node.Source ?? throw new ArgumentException(
				"E2170-05: publication source required."
			);

			var p = PublicationConverter.ConvertToPublicationRecord(EC, e, null);

			return p;
		}

		private AccessControlSpecifier ValidateAccessControl()
		{
			return AccessControlConverter.ConvertToAccessControl(EC, Node.ACL, false);
		}

		private KeywordCollection ValidateKeywords()
		{
			var q = PublicationConverter.ExtractKeywords(EC, Publication);

			// An empty keyword set is refused because the keywords become the attachment's anchor
			// in Attach.
			if (!q.Elements.Any())
			{
				throw new ArgumentException(
					"E2490-08: keywords required for catalog publication."
				);
			}

			return q;
		}

		private ContentSpecifier ValidateContent()
		{
			var r = Publication.GetPublicationDescriptor();
			// Each descriptor item is converted on its own, and the new descriptor is serialized
			// to bytes that are stored as encoded publication content.
			var p = new PublicationDescriptor(r.Items.Select(
				e => PublicationConverter.ConvertToPublicationItem(EC, e)
			));
            var c = new BinaryContentSpecifier();

			c.ContentType   = new EncodedPublicationContentType();
            c.Data          = EC.Target.CreateSerializer().SerializeToByteArray(p, true);

			return c;
		}

		public CatalogPublishResult Execute()
		{
			try
			{
				return Attach();
			}
			catch (System.Exception e)
			{
				// Exceptions implementing IGeneralException pass unchanged; any other is wrapped
				// with the original kept as the inner exception.
				if (e is IGeneralException) throw;

				throw new CatalogPublicationException(
					"E2170-07: catalog publication failed.", e
				);
			}
		}

		private CatalogPublishResult Attach()
		{
			var c = new CatalogAttachWriteCommand();

			// Reading the properties in this order resolves the catalog first, then the content,
			// keywords and access control, so their validation errors surface in that order.
			c.Storage = Catalog;
			c.Actor   = Actor;
			c.Content = EncodedRecord;
			c.Anchor  = Keywords;
			c.ACL     = ACL;

			// The attach result is handed back through the out variable a, which supplies the
			// locator, anchors, items and key below.
			EC.Target.ExecuteExtract<CatalogAttachResult>(c, out var a);

			var result = new CatalogPublishResult();

			result.Record            = Publication;
			result.ContentLocator    = a.ContentLocator;
			result.StorageLocator    = Catalog.Locator;
			result.Anchors           = a.Anchors;
			result.Items             = a.Items;
			result.ContentKey        = a.ContentKey;
			// The Lazy returns its cached value, so this is the same content instance that was
			// written to the catalog.
			result.EncodedPublication = EncodedRecord;

			return result;
		}

		private Lazy<AccessControlSpecifier> _acl;
		private Lazy<ICubeStorage> _catalog;
		private Lazy<ContentSpecifier> _encodedrecord;
		private Lazy<KeywordCollection> _keywords;
		private Lazy<IPublicationRecord> _pr;
	}
}
