/*
 * Builds a catalog search through chained With calls and runs it across one or more catalogs,
 * stopping at the first catalog whose formatted result holds any item. For each catalog, Execute
 * creates a fresh elementary operation chosen from the search method. It hands that operation the
 * actor, source, parameters, qualifier and pagination gathered by the With calls, then passes the
 * returned items through a formatter chosen from the requested format. Each catalog's container
 * links to the previous one through Predecessor, and each catalog gets its own journal bracket.
 * The format must be set before the first Execute, because the formatter is resolved once on first
 * use and then cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common;
using Cube;

using QUASADEX.Catalog.Abstract;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Commands.Database.Parameters;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Storage;
using QUASADEX.Diagnostics;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;

namespace QUASADEX.Catalog.Operations
{
    internal class CatalogSearchDispatchOperation : CatalogCompositeSearchOperation
    {
        #region Properties

        /// <summary>
        /// Resolved once by ValidateFormat on first access; a later WithFormat call changes _format
        /// but not the formatter already cached.
        /// </summary>
        protected OutputFormatter Formatter => this._formatter.Value;

        /// <summary>
        /// Falls back to the provider method when none was given, and stores that default in
        /// _method so later reads see the same instance.
        /// </summary>
        protected object Method => this.ValidateMethod();

        /// <summary>
        /// The argument exactly as passed to WithArgument, before translation to a qualifier; the
        /// attachment method uses it as its reference.
        /// </summary>
        protected object OriginalArgument => this._originalargument;

        /// <summary>
        /// Inverted from _nodefaultidentity, so the default identity stays in use unless
        /// WithNoDefaultIdentity(true) is called.
        /// </summary>
        public override bool UseDefaultIdentity => !this._nodefaultidentity;

        /// <summary>
        /// Also turns verbose output on when class tracing is enabled for CatalogSearchTraceFlag,
        /// even if the base setting is off.
        /// </summary>
        protected override bool ShowVerbose => base.ShowVerbose || ClassTrace.IsTraceEnabled(typeof(CatalogSearchTraceFlag));

        protected override bool UseDefaultPagination => false;

        #endregion

        #region Constructors

        /// <summary>
        /// The formatter is wrapped in a Lazy so ValidateFormat runs on first use, after WithFormat
        /// has had a chance to set _format.
        /// </summary>
        public CatalogSearchDispatchOperation(IExecutionContext ec, QUASADEX.Operations.OperationJournalWriter journal = null)
          : base(ec, journal) => _formatter = new Lazy<OutputFormatter>(ValidateFormat);

        #endregion

        #region Methods

        /// <summary>
        /// Adds each argument in order through WithCatalog, so the rules for nulls, specifier
        /// collections and the default locator apply to each item.
        /// </summary>
        public CatalogSearchDispatchOperation WithCatalogs(IEnumerable<object> arguments)
        {
            foreach (var item in arguments)
                this.WithCatalog(item);

            return this;
        }

        public CatalogSearchDispatchOperation WithCatalog(object argument)
        {
            // A DefaultStorageLocator is rejected only when no default storage is configured;
            // otherwise it falls through to the general case and is converted like any other
            // argument. A specifier collection becomes one catalog per specifier, and null adds
            // nothing.
            switch (argument)
            {
                case DefaultStorageLocator item when !Target.IsDefaultStorageConfigured():
                    throw new CatalogStorageUnavailableException("E2027-03: default catalog is unavailable.");

                case CatalogSpecifierCollection item:
                    foreach (var specifier in item.Specifiers)
                        AddCatalog(StorageConverter.ConvertToStorageHandle(EC, specifier));
                    break;

                case { }:
                    this.AddCatalog(StorageConverter.ConvertToStorageHandle(EC, argument));
                    break;

                case null:
                default:
                    break;
            }

            return this;
        }

        public CatalogSearchDispatchOperation WithActor(object argument)
        {
            this.SetActor(argument);

            return this;
        }

        public CatalogSearchDispatchOperation WithMethod(object argument)
        {
            // A null argument keeps the method already set instead of clearing it.
            this._method = argument ?? this._method;

            return this;
        }

        public CatalogSearchDispatchOperation WithArgument(object argument)
        {
            // The translated qualifier drives the search, while the raw argument is kept for the
            // attachment method.
            this.SetQualifier(QualifierConverter.TranslateToQualifier(EC, argument));
            this._originalargument = argument;
            return this;
        }

        public CatalogSearchDispatchOperation WithFormat(object argument)
        {
            this._format = argument;
            return this;
        }

        public CatalogSearchDispatchOperation WithContentType(object argument)
        {
            // Null is ignored, so the content types already gathered are kept.
            if (argument != null)
                Parameters.AddContentType(argument);

            return this;
        }

        public CatalogSearchDispatchOperation WithAcceptSigners(IEnumerable<object> arguments)
        {
            this.SetAcceptSigners(arguments);
            return this;
        }

        public CatalogSearchDispatchOperation WithSearchManager(ICatalogSearchManager searchmanager)
        {
            this.SetSearchManager(searchmanager);
            return this;
        }

        public CatalogSearchDispatchOperation WithNoDefaultIdentity(bool argument)
        {
            this._nodefaultidentity = argument;
            return this;
        }

        public CatalogSearchDispatchOperation WithResultCache(ICatalogResultCache resultcache)
        {
            this.SetResultCache(resultcache);
            return this;
        }

        public CatalogSearchDispatchOperation WithNotBefore(object argument)
        {
            this.SetNotBefore(argument);
            return this;
        }

        public CatalogSearchDispatchOperation WithNotAfter(object argument)
        {
            this.SetNotAfter(argument);
            return this;
        }

        public CatalogSearchDispatchOperation WithDeferContent(bool defer)
        {
            this._defercontent = defer;
            return this;
        }

        public CatalogSearchDispatchOperation WithResultSkipOffset(object argument)
        {
            this.SetResultSkipOffset(argument);
            return this;
        }

        public CatalogSearchDispatchOperation WithResultCountLimit(object argument)
        {
            this.SetResultCountLimit(argument);
            return this;
        }

        public CatalogSearchDispatchOperation WithDirection(object argument)
        {
            this.SetSearchDirection(argument);
            return this;
        }

        public CatalogSearchDispatchOperation WithPagination(object argument)
        {
            // Only RecordSetPaginationParameters are accepted; any other non-null value throws,
            // and null leaves the current pagination unchanged.
            switch (argument)
            {
                case RecordSetPaginationParameters item:
                    this.SetPagination(item);
                    break;

                case { }:
                    throw new ArgumentException($"E3419-01: catalog search pagination argument [{argument}] was not accepted.");

                case null:
                default:
                    break;
            }

            return this;
        }

        /// <summary>
        /// Returns the container from the last catalog searched. That is the first catalog that
        /// yielded items, or the last catalog in the list when none did, and earlier containers
        /// hang off its Predecessor chain. Example: with catalogs A and B, where A gives 0 items
        /// and B gives 2, the result is B's container with Predecessor set to A's.
        /// </summary>
        public CatalogResultContainer Execute()
        {
            var elementary = (IElementaryCatalogSearchOperation)null;
            var total = 0;
            // Captured up front so the same verbosity is used when EndJournal runs in the finally
            // block.
            var xverb = this.ShowVerbose;

            var xmsg = Log.CreateDebug().WithHeader("M2207-14: catalog search dispatch ...");

            this.CreateJournal();
            // Cleared so a repeated Execute does not chain onto containers from an earlier run.
            this._result = null;

            try
            {
                // Adds the default catalog when nothing was added and a default storage is
                // configured; otherwise the catalog list may stay empty and the total check below
                // throws.
                this.ValidateStorage();

                foreach (var catalog in this.GetCatalogs())
                {
                    // Each catalog gets its own journal bracket recording its URI and runtime type
                    // name.
                    using (this.Journal.CreateBracket("Catalog", a =>
                    {
                        a.WriteAttributeString("URI", catalog.URI);
                        a.WriteAttributeString("Type", catalog.GetType().Name);
                    }))
                    {
                        this.Journal.Write("Actor", catalog.Actor);

                        // A new elementary operation is built for every catalog, so each catalog
                        // is searched with fresh operation state.
                        elementary = this.SelectElementaryOperation();
                        elementary.SetActor(this.Actor ?? catalog.Actor);       // Actor should overwrite by using WithActor method.
                        elementary.SetSource(catalog);
                        elementary.SetParameters(this.Parameters);
                        elementary.SetQualifier(this.Qualifier);
                        elementary.SetPagination(this.Pagination);

                        var items = elementary.Execute();
                        // Only CatalogResultItem entries go to the formatter; the pagination
                        // result travels in the same sequence and is picked out separately on the
                        // next line.
                        var result = this.Formatter(items.OfType<CatalogResultItem>());
                        result.Pagination = items.OfType<Commands.Database.Results.RecordSetPaginationResult>().FirstOrDefault();
                        result.CatalogURI = catalog.URI;
                        // Links to the container from the previous catalog, building a chain from
                        // the last catalog searched back to the first.
                        result.Predecessor = this._result;
                        this._result       = result;
                    }

                    // Counts catalogs actually searched; it stays 0 only when the catalog list was
                    // empty.
                    total += 1;

                    // Exit when enough results are collected.
                    if (0 < this._result.Items.Count)
                        break;
                }

                xmsg = xmsg.WithHeader($"M2207-14: catalog search {this.Qualifier.ToDisplayName().Quote()} found {_result?.Items?.Count.ToString()} item(s) on {_result?.CatalogURI?.Quote() ?? "(no catalog)"} [{elementary?.GetType()?.Name}].");
            }
            catch (Exception ex)
            {
                // The error is recorded on the message that the finally block writes, then the
                // original exception is rethrown unchanged.
                xmsg = xmsg.WithHeader($"E2207-15: catalog search dispatch error [{ex.GetType().Name}]:").WithExceptionData(ex).WithSeverity(LogSeverity.Error);
                throw;
            }
            finally
            {
                // Runs on success and failure alike, closing the journal with either the summary
                // or the error message.
                base.EndJournal(xmsg, xverb);
            }

            // These checks run after the journal is closed, so their exceptions are not recorded
            // in the journal message.
            if (total == 0)
                throw new CatalogUnavailableException("E2078-01: no storage catalog to search.");

            if (this._result is null)
                throw new CatalogSearchException("E2062-03: no search results.");

            return this._result;
        }

        private object ValidateMethod()
        {
            return this._method = (this._method ?? new CatalogSearchProviderMethod());
        }

        private void ValidateStorage()
        {
            // Only an empty catalog list triggers the fallback; explicitly added catalogs are
            // never joined by the default one.
            if (!this.Storages.Any())
            {
                if (this.Target.IsDefaultStorageConfigured())
                    this.AddCatalog(this.StorageConverter.ConvertToStorageHandle(this.EC, new DefaultStorageLocator()));
            }
        }

        private OutputFormatter ValidateFormat()
        {
            // An unset format means the default format, which keeps header items without
            // converting them.
            this._format = this._format ?? new CatalogSearchDefaultResultFormat();

            if (this._format is CatalogSearchDefaultResultFormat)
                return this.DefaultResultFormatter;

            if (this._format is CatalogSearchHtmlFormat)
                return this.HtmlResultFormatter;

            if (this._format is CatalogSearchSessionUriFormat)
                return this.SessionUriFormatter;

            // Any other format object is rejected, and this exception surfaces on the first
            // Formatter access inside Execute.
            throw new ArgumentException($"E2228-01: catalog result format [{this._format}] is not supported.");
        }

        private CatalogResultContainer SessionUriFormatter(IEnumerable<CatalogResultItem> items)
        {
            // Relies on the result cache set through WithResultCache to turn the items into a URI
            // collection.
            return this.ResultCache.ConvertToResultUriCollection(EC, items);
        }

        private CatalogResultContainer HtmlResultFormatter(IEnumerable<CatalogResultItem> items)
        {
            // Converts items to HTML and keeps only the converted entries that are
            // CatalogResultItemHeader.
            return new CatalogHtmlResultCollection()
            {
                Items = this.CatalogResultConverter.ConvertToHtml(EC, items).OfType<CatalogResultItemHeader>().ToList()
            };
        }

        private CatalogResultContainer DefaultResultFormatter(IEnumerable<CatalogResultItem> items)
        {
            // Items that are not CatalogResultItemHeader are dropped by OfType.
            return new CatalogResultCollection()
            {
                Items = items.OfType<CatalogResultItemHeader>().ToList()
            };
        }

        /// <summary>
        /// Maps the search method to an elementary operation sharing this journal. Each branch
        /// passes the one setting that operation needs: the search manager, the defer-content flag
        /// or the raw argument.
        /// </summary>
        private IElementaryCatalogSearchOperation SelectElementaryOperation()
        {
            IElementaryCatalogSearchOperation elementary = null;

            if (this.Method is CatalogSearchKeywordMethod)
            {
                elementary = new CatalogSearchKeywordsOperation(EC, this.Journal)
                             .WithSearchManager(this.SearchManager);
            }
            else if (this.Method is CatalogSearchProviderMethod)
            {
                elementary = new CatalogProviderSearchOperation(EC, this.Journal)
                             .WithDeferContent(this._defercontent);
            }
            else if (this.Method is CatalogSearchAttachmentMethod)
            {
                elementary = new CatalogSearchAttachmentOperation(EC, this.Journal)
                             .WithReference(this.OriginalArgument);
            }
            else
            {
                // Reached at the first catalog, so an unknown method fails before any catalog is
                // searched.
                throw new NotSupportedException($"E2105-11: unsupported search method [{this._method}].");
            }

            this.Journal.Write("Elementary", elementary.GetType().Name);
            return elementary;
        }

        #endregion

        #region Delegates and events

        /// <summary>
        /// Signature shared by the three formatters so ValidateFormat can return whichever one the
        /// format selects.
        /// </summary>
        protected delegate CatalogResultContainer OutputFormatter(IEnumerable<CatalogResultItem> items);

        #endregion

        #region Fields

        private object                               _method;
        private object                               _format;
        private bool                                 _defercontent;
        private readonly Lazy<OutputFormatter>       _formatter;
        private object                               _originalargument;
        /// <summary>
        /// Container from the most recent catalog searched; head of the Predecessor chain.
        /// </summary>
        private CatalogResultContainer               _result;
        private bool                                 _nodefaultidentity;

        #endregion
    }
}
