/*
 * Provides the shared paging loop for catalog searches that qualify items one at a time.
 * SearchLoop resets state through SearchInitiate, then calls FetchCatalog until enough items
 * qualify, a fetch accepts nothing, or the continue budget runs out. Each fetch issues a
 * provider-method CatalogSearchCommand against the current catalog, capped by the update time of
 * the last accepted item. Accepted items therefore have strictly decreasing update times. Each
 * accepted item gets its deferred content and goes to the subclass's ItemQualify, and only
 * approved items raise the count.
 */
using System;
using System.Diagnostics;
using System.Linq;

using Common;

using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Trust;
using QUASADEX.Trust.Statements;

namespace QUASADEX.Catalog.Operations
{
    public abstract class CatalogSearchOperation : CatalogSearchCommonOperation
    {
        #region Properties

        public int MaximumContinueCount { get; set; }
        public int ItemsProcessed { get; private set; }

        /// <summary>
        /// Returns false rather than throwing when validation fails: disposed and unavailable
        /// catalogs fail silently, and other errors raise a warning only in the top-level execution
        /// context.
        /// </summary>
        public bool IsCatalogAvailable
        {
            get
            {
                var available = false;
                try
                {
                    available = this.Validate();
                }
                catch (ObjectDisposedException) { }
                catch (CatalogUnavailableException) { }
                catch (Exception ex)
                {
                    if (this.EC.IsTopLevel)
                        Warning($"W2708-03: catalog [{this.Source}] unavailable:\n{ex.ToSummaryString()}");
                }
                return available;
            }
        }

        public bool DeferContent { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Deferred content is on by default and is copied into every fetch command.
        /// </summary>
        public CatalogSearchOperation(IExecutionContext ec, QUASADEX.Operations.OperationJournalWriter journal = null)
          : base(ec, journal) => DeferContent = true;

        #endregion

        #region Methods

        protected abstract bool ItemQualify(CatalogResultItem item);

        /// <summary>
        /// Calls are dropped unless the DEBUG symbol is defined, and even then output appears only
        /// in verbose mode.
        /// </summary>
        [Conditional("DEBUG")]
        protected void Trace(string message, object data = null)
        {
            if (this.ShowVerbose)
                Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
        }

        protected virtual bool Validate() => this.ValidateCurrentCatalog() != null;

        /// <summary>
        /// Compares the count of qualified items, not of items fetched, against ResultCountLimit.
        /// </summary>
        protected virtual bool AreEnoughItemsFound() => this._count >= this.ResultCountLimit;

        protected virtual bool ShouldRethrowQualificationError(CatalogResultItem item, Exception ex) => this.IsTransientException(ex);

        /// <summary>
        /// By default only timeouts count as transient, so only they escape ProcessItem; other
        /// qualification errors are logged and skipped.
        /// </summary>
        protected virtual bool IsTransientException(Exception ex) => ex is TimeoutException;

        protected void SearchInitiate(IQualifier qualifier = null)
        {
            // A budget of three fetches: FetchCatalog decrements first, so calls see 2, 1 and 0
            // and proceed, while the fourth sees -1 and stops.
            this.MaximumContinueCount = 3;
            this.ItemsProcessed = 0;
            // The default DateTime means no item has been accepted yet, which turns off the
            // update-time check for the first item fetched.
            this._pointer = default(DateTime);
            // A null argument falls back to the operation's own qualifier.
            this._searchqualifier = qualifier ?? this.Qualifier;
        }

        protected bool SearchContinue() => this.FetchCatalog();

        private void ProcessItem(CatalogResultItem item)
        {
            var xvalid = false;

            try
            {
                xvalid = ItemQualify(item);
            }
            catch (Exception ex)
            {
                if (this.ShowVerbose || this.ShowWarnings)
                {
                    Log.CreateWarning()
                       .WithHeader("W2077-25: operation [{0}] failed to qualify search result item {1}:\n{2}",
                        this, item.ContentKey.Data.To7String(), ex.ToSummaryString())
                       .WithExceptionData(ex)
                       .Submit();
                }

                // Exceptions chosen for rethrow leave the loop unchanged; the rest fall through
                // and the item counts as not qualified.
                if (this.ShouldRethrowQualificationError(item, ex))
                    throw;

                // Disposed-object errors are swallowed without this extra warning.
                if (ex as ObjectDisposedException == null)
                    Log.CreateWarning().WithHeader($"R3089-06: catalog search qualification error [{ex.GetType().Name}] ignored:")
                       .WithData(ex)
                       .Submit();
            }

            if (xvalid) this._count += 1;
        }

        protected void SearchLoop(IQualifier qualifier = null)
        {
            this.SearchInitiate(qualifier);
            while (!AreEnoughItemsFound())
            {
                if (!SearchContinue()) return;
            }
        }

        protected bool GetSigners(CatalogResultItem item, out TrustStatement signers)
        {
            signers = new EmptyTrustStatement();

            // Only publications are converted; for anything else signers stay empty and the method
            // returns false.
            if (item.IsPublication)
                signers = this.TrustSubjectConverter.ConvertToCollectionStatement(this.EC, item);

            return !(signers is EmptyTrustStatement);
        }

        private bool FetchCatalog()
        {
            var acquired = 0;

            if (--this.MaximumContinueCount < 0) return false;

            var op = new CatalogSearchCommand();

            op.Method            = new CatalogSearchProviderMethod();
            op.Argument          = this._searchqualifier;
            op.ContentType       = this.AcceptContentTypes;
            op.MaximumCount      = this.ResultCountLimit;
            // The last accepted update time caps the next batch, so each fetch continues below the
            // previous one.
            op.NotAfter          = this._pointer;
            op.NotBefore         = this.Parameters.NotBefore;
            op.NoDefaultIdentity = true;
            op.Actor             = this.Actor;
            op.DeferContent      = this.DeferContent;
            op.Sources.Add(this.Catalog);

            this.EC.Target.ExecuteExtract(out CatalogResultCollection result, op);

            foreach (var item in result.Items.OfType<CatalogResultItem>())
            {
                // Items not strictly older than the last accepted one are skipped. For example,
                // after accepting an item stamped T, another item stamped T or later is ignored
                // and the pointer stays at T.
                if (this._pointer != default(DateTime) && item.UpdateTime >= this._pointer)
                {
                    Log.CreateDebug().WithEventCode(this, "SearchContinue")
                       .WithHeader("M2077-26: invalid update time received from catalog; item ignored.")
                       .Submit();
                }
                else
                {
                    acquired += 1;
                    this._pointer = item.UpdateTime;

                    // A failed content acquisition only warns; the item is still qualified and
                    // counted as processed.
                    if (!this.CatalogResultConverter.AcquireDeferredContent(EC, item))
                    {
                        this.Warning(this.ShowWarnings, $"W2412-05: catalog search {this._searchqualifier.ToDebugString()} item {item.ContentKey.Data.To7String()} failed to acquire deferred content.", item.ToDebugString(), Log.GetStackTrace());
                    }

                    this.ProcessItem(item);
                    this.ItemsProcessed += 1;

                    // Stops mid-batch once the limit is met, leaving the rest of the batch unread.
                    if (this.AreEnoughItemsFound()) break;
                }
            }

            // An empty batch, or one where every item was skipped, returns false and ends
            // SearchLoop even if budget remains.
            return 0 < acquired;
        }

        #endregion

        #region Fields
        private IQualifier                           _searchqualifier;
        /// <summary>
        /// Update time of the last accepted item; upper bound for the next fetch.
        /// </summary>
        private DateTime                             _pointer;
        /// <summary>
        /// Number of items ItemQualify approved; compared with ResultCountLimit to end the loop.
        /// </summary>
        private int                                  _count;
        #endregion
    }
}
