/*
 * Maps each catalog command to an operation object or a manifest-cache call and returns its
 * result. Initialize creates lazy holders for the search manager, the result cache and the
 * manifest cache, and registers import handlers for HTML, XML, resource and keyword-index content.
 * The manifest cache is taken from the parent target when one exists, otherwise a local cache is
 * created. Search and manifest-cache commands need Initialize to have run first, because they read
 * those Lazy fields; the other commands build fresh operations from the execution context.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Common;
using Cube;

using QUASADEX.Catalog.Abstract;
using QUASADEX.Catalog.Cache;
using QUASADEX.Catalog.Import;
using QUASADEX.Catalog.Import.Handlers;
using QUASADEX.Catalog.Operations;
using QUASADEX.Catalog.Search;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog.Cache;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Commands.Content;
using QUASADEX.Commands.Namespace;
using QUASADEX.ContentTypes;
using QUASADEX.ContentTypes.Text;
using static QUASADEX.Converter.CommonConverters;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;
using QUASADEX.Interfaces.Factory;
using QUASADEX.StereoTypes;

namespace QUASADEX.Catalog
{
	/// <summary>
	/// Defines a component for performing catalog operations in
	/// response to  a catalog command.
	/// </summary>
	public class CatalogController : ICatalogController
	{
		/// <summary>
		/// These three stay null until Initialize, and each object is built only on first use.
		/// </summary>
		private Lazy<CatalogSearchManager> _searchmanager;
		private Lazy<CatalogResultCache> _resultcache;
		private Lazy<IManifestCache> _manifestcache;

		/// <summary>
		/// Like the other converter properties, this one resolves from ObjectFactory on every
		/// access.
		/// </summary>
		protected IContentConverter ContentConverter
		{
			get
			{
				return (ObjectFactory.GetService<QUASADEX.Interfaces.Converter.IContentConverter>());
			}
		}
		protected INamespaceResolver NamespaceResolver
		{
			get
			{
				return (ObjectFactory.GetService<QUASADEX.Interfaces.Converter.INamespaceResolver>());
			}
		}
		protected IStorageConverter StorageConverter
		{
			get
			{
				return (ObjectFactory.GetService<QUASADEX.Interfaces.Converter.IStorageConverter>());
			}
		}
		protected IAnchorConverter AnchorConverter
		{
			get
			{
				return (ObjectFactory.GetService<QUASADEX.Interfaces.Converter.IAnchorConverter>());
			}
		}
		protected ICatalogResultConverter CatalogResultConverter
		{
			get
			{
				return (ObjectFactory.GetService<ICatalogResultConverter>());
			}
		}
		protected IStreamConverter StreamConverter
		{
			get
			{
				return (ObjectFactory.GetService<QUASADEX.Interfaces.Converter.IStreamConverter>());
			}
		}
		public IEnumerable<Type> GetCommands()
		{
			return (new QUASADEX.Configuration.CommandTypeSets.CatalogCommandTypeSet().GetTypes());
		}
		public object Initialize(IExecutionTarget et)
		{
			this._searchmanager = new Lazy<CatalogSearchManager>(() => new CatalogSearchManager(et));
			this._resultcache = new Lazy<CatalogResultCache>(() => new CatalogResultCache(et));
			// The manifest cache is not chosen until first use; GetManifestCache decides then
			// between the parent's cache and a local one.
			this._manifestcache = new Lazy<IManifestCache>(() => this.GetManifestCache(et));

			// HTML and XML content each get their own import handler, while every type from
			// ResourceContentTypeSet shares ResourceImportHandler.
			et.RegisterContentType(
				typeof(HtmlContentType),
				typeof(HtmlImportHandler));
			et.RegisterContentType(
				typeof(XmlContentType),
				typeof(XmlImportHandler));

			foreach (var n in (new ResourceContentTypeSet()).GetTypes())
			{
				et.RegisterContentType(
					n,
					typeof(ResourceImportHandler));
			}
			// XML tagged with this type name is routed to KeywordIndexImportHandler; the second
			// argument is passed as null.
			et.RegisterXmlType("quasadex:documentation-1591", null, typeof(KeywordIndexImportHandler));

			return (null);
		}
		private IManifestCache GetManifestCache(IExecutionTarget et)
		{
			IExecutionTarget prt;

			// With a parent target, the cache is fetched from it through ManifestCacheGetCommand,
			// the command that ExecuteManifestCacheGet below answers. Child targets therefore use
			// the parent's cache instead of their own.
			if (et.TryGetParentTarget(out prt) == true)
			{
				return (prt.ExecuteExtract<IManifestCache>(new ManifestCacheGetCommand()));
			}
			return (new LocalManifestCache(et));
		}

		/// <summary>
		/// Gets the catalog's results cache.
		/// </summary>
		private CatalogResultCache ResultCache
		{
			get { return (_resultcache.Value); }
		}
		/// <summary>
		/// Get the catalog's search manager.
		/// </summary>
		private CatalogSearchManager SearchManager
		{
			get { return (_searchmanager.Value); }
		}
		/// <summary>
		/// Gets the catalog's manifest cache.
		/// </summary>
		private IManifestCache ManifestCache
		{
			get { return (_manifestcache.Value); }
		}
		/// <summary>
		/// Because of Conditional("VERBOSE"), calls to Trace, including the evaluation of their
		/// arguments, are left out unless VERBOSE is defined at compile time.
		/// </summary>
		[Conditional("VERBOSE")]
		private void Trace(string format, params object[] args)
		{
			Log.CreateDebug().WithEventCode(this, "Trace").
				WithHeader(format, args).Submit();
		}

		private IManifestCache ExecuteManifestCacheGet(
			IExecutionContext ec,
			ManifestCacheGetCommand node)
		{
			// Reading the property forces the Lazy, so the cache may be created by this call.
			return (this.ManifestCache);
		}

		protected virtual IQualifier ExecuteCatalogTranslateKeywords(
			IExecutionContext ec,
			CatalogTranslateKeywordsCommand node)
		{
			return (QualifierConverter.ConvertToDigestCollection(ec, node.Argument));
		}
		protected virtual IQualifier ExecuteCatalogQualifierParse(
			IExecutionContext ec,
			CatalogQualifierParseCommand node)
		{
			return (QualifierConverter.TranslateToQualifier(ec, node.Argument));
		}
		protected virtual CatalogPublishResult ExecuteCatalogPublish(
			IExecutionContext ec,
			CatalogPublishCommand node)
		{
			return (new CatalogPublishOperation(ec)
				.WithActor(node.Signer)
				.WithStorage(node.Destination)
				.WithAccessControl(node.ACL)
				.WithSource(node.Source)
				.Execute());
		}
		protected virtual CatalogResultContainer ExecuteCatalogSearch(
			IExecutionContext ec,
			CatalogSearchCommand node)
		{
			// The search gets the shared search manager and result cache, so their state persists
			// across searches. Every filter, paging and format field of the command is forwarded
			// unchanged.
			return (new CatalogSearchDispatchOperation(ec)
				.WithSearchManager(this.SearchManager)
				.WithResultCache(this.ResultCache)
				.WithCatalogs(node.Sources)
				.WithNoDefaultIdentity(node.NoDefaultIdentity)
				.WithActor(node.Actor)
				.WithMethod(node.Method)
				.WithArgument(node.Argument)
				.WithFormat(node.Format)
				.WithAcceptSigners(node.AcceptSigners)
				.WithContentType(node.ContentType)
				.WithNotBefore(node.NotBefore)
				.WithNotAfter(node.NotAfter)
				.WithDeferContent(node.DeferContent)
				.WithResultSkipOffset(node.Skip)
				.WithResultCountLimit(node.MaximumCount)
				.WithDirection(node.Direction)
				.WithPagination(node.Pagination)
				.Execute());
		}
		protected virtual Stream ExecuteCatalogGetStream(
			IExecutionContext ec,
			CatalogGetStreamCommand node)
		{
			// The conversion runs inside a DisposalContext scope that ends before the stream
			// reaches the caller.
			using (new DisposalContext(true))
			{
				return (this.StreamConverter.ConvertToStream(ec, node.Locator, false));
			}
		}
		protected virtual CatalogImportResult ExecuteCatalogImport(
			IExecutionContext ec,
			CatalogImportCommand node)
		{
			return (new CatalogImportOperation(ec)
				.WithSigner(node.Signer)
				.WithSources(node.Sources)
				.WithPublicationIndex(node.PublicationIndex)
				.WithLogoResource(node.LogoResource)
				.WithForce(node.Force)
				.Execute());
		}
		protected virtual CatalogAttachResult ExecuteCatalogAttachWrite(
			IExecutionContext ec,
			CatalogAttachWriteCommand node)
		{
			return (new CatalogAttachWriteOperation(ec)
				.WithActor(node.Actor)
				.WithCatalog(node.Storage)
				.WithAnchor(node.Anchor)
				.WithSignatureType(node.SignatureType)
				.WithAccessControl(node.ACL)
				.WithContentType(node.ContentType)
				.WithContent(node.Content)
				.WithIndex(node.Index)
				.Execute());
		}
		protected virtual CatalogDetachResultCollection ExecuteCatalogDetach(
			IExecutionContext ec,
			CatalogDetachCommand node)
		{
			return (new CatalogDetachOperation(ec)
				.WithActor(node.Actor)
				.WithCatalog(node.Catalog)
				.WithAnchors(node.Anchor)
				.Execute());
		}
		protected virtual IAttachmentHandle ExecuteCatalogAttachmentOpenCommand(
			IExecutionContext ec,
			CatalogAttachOpenCommand node)
		{
			return (new CatalogAttachOpenOperation(ec)
				.WithNode(node)
				.Execute());
		}
		protected virtual object ExecuteCatalogNotifyWait(
			IExecutionContext ec,
			CatalogNotifyWaitCommand node)
		{
			return (new CatalogNotifyWaitOperation(ec)
				.WithNode(node)
				.Execute());
		}
		protected virtual CatalogAttachResult ExecuteCatalogAttachSignature(
			IExecutionContext ec,
			CatalogAttachSignatureCommand node)
		{
			return (new CatalogAttachSignatureOperation(ec)
				.WithNode(node)
				.Execute());
		}
		protected virtual ManifestCacheResult ExecuteManifestCacheLookup(
			IExecutionContext ec,
			ManifestCacheLookupCommand node)
		{
			// Lookup goes through an operation, while inject and status below call the shared
			// cache directly.
			return (new ManifestCacheLookupOperation(ec)
				.WithManifestCache(this.ManifestCache)
				.WithNode(node)
				.Execute());
		}
		protected virtual ManifestCacheResult ExecuteManifestCacheInject(
			IExecutionContext ec,
			ManifestCacheInjectCommand node)
		{
			return (ManifestCache.Inject(ec, node));
		}
		protected virtual object[] ExecuteManifestCacheStatus(
			IExecutionContext ec,
			ManifestCacheStatusCommand node)
		{
			// ToArray materializes the status sequence before it is returned.
			return (ManifestCache.GetStatus(node.Arguments).ToArray());
		}
		protected virtual CatalogServiceLocatorResult ExecuteCatalogServicePromote(
			IExecutionContext ec,
			CatalogServicePromoteCommand node)
		{
			return (new CatalogServicePromoteOperation(ec)
				.WithNode(node)
				.Execute());
		}
		protected virtual CatalogServiceLocatorResult ExecuteCatalogServiceSearch(
			IExecutionContext ec,
			CatalogServiceSearchCommand node)
		{
			return (new CatalogServiceSearchOperation(ec)
				.WithNode(node)
				.Execute());
		}
	}
}
