/*
 * Runs a keyword search against a single catalog by turning the qualifier into a set of digests
 * and reading results from a spooler built over the search manager. The digests and the spooler
 * are both built lazily on first use, so the qualifier, catalog and search manager must be set
 * before Execute. The first Spooler access pulls in the digests and the manager. Execute returns
 * the requested page of items followed by one RecordSetPaginationResult that carries the spooler's
 * count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common;
using Cube;

using QUASADEX.Catalog.Abstract;
using QUASADEX.Catalog.Search;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Commands.Database.Results;
using QUASADEX.Interfaces;

namespace QUASADEX.Catalog.Operations
{
    internal class CatalogSearchKeywordsOperation : CatalogSearchOperation, IElementaryCatalogSearchOperation
    {
        #region Properties

        protected IEnumerable<byte[]> Digests => this._digests.Value;

        /// <summary>
        /// Throws when WithSearchManager was not called or was given null; first reached while
        /// building the spooler.
        /// </summary>
        protected ICatalogSearchManager Manager => this._searchmanager ?? throw new ArgumentException($"E2228-05: search manager required.");

        protected CatalogResultSpooler Spooler => this._spooler.Value;

        public override int DefaultResultCountLimit => 8;

        #endregion

        #region Constructors

        public CatalogSearchKeywordsOperation(IExecutionContext ec, QUASADEX.Operations.OperationJournalWriter journal = null)
          : base(ec, journal)
        {
            this._digests = new Lazy<IEnumerable<byte[]>>(this.ValidateDigests);
            this._spooler = new Lazy<CatalogResultSpooler>(this.ValidateSpooler);
        }

        #endregion

        #region Methods

        public CatalogSearchKeywordsOperation WithSearchManager(ICatalogSearchManager manager)
        {
            this._searchmanager = manager;
            return this;
        }

        public CatalogSearchKeywordsOperation WithQualifier(IQualifier qualifier)
        {
            this.SetQualifier(qualifier);
            return this;
        }

        public IEnumerable<object> Execute()
        {
            var result = new List<object>();

            try
            {
                this.Spooler.Start();

                result.AddRange(this.Spooler.GetItems(this.Pagination));

                // Skip and Top echo the requested pagination; Total is read from the spooler after
                // the page was taken.
                result.Add(new RecordSetPaginationResult()
                {
                    Skip  = this.Pagination.Skip,
                    Top   = this.Pagination.Top,
                    Total = this.Spooler.ResultCount
                });
            }
            finally { /* Nothing to do */ }

            return result;
        }

        private IEnumerable<byte[]> ValidateDigests()
        {
            var qset = this.QualifierConverter.ConvertToDigestCollection(EC, this.Qualifier);
            // The HashSet with ByteArrayComparer drops digests the comparer treats as equal;
            // without it, byte arrays would compare by reference and equal-content duplicates
            // would stay.
            var digs = new HashSet<byte[]>(qset.Digests, new ByteArrayComparer());

            // An empty digest set is rejected, and this surfaces on the first Spooler access
            // inside Execute.
            if (!digs.Any()) throw new ArgumentException("E2131-01: catalog search was missing search arguments.");
            return digs;
        }

        private CatalogResultSpooler ValidateSpooler()
        {
            var retval = new CatalogResultSpooler(this.Manager, this.Catalog, this.Digests);
            return retval;
        }

        protected override bool ItemQualify(CatalogResultItem item)
        {
            // Execute reads from the spooler and never enters the base class's qualification loop,
            // so this override has nothing to check and throws if called.
            throw new InvalidOperationException();
        }

        #endregion

        #region Fields

        private ICatalogSearchManager                _searchmanager;
        private readonly Lazy<IEnumerable<byte[]>>   _digests;
        private readonly Lazy<CatalogResultSpooler>  _spooler;

        #endregion

        #region Explicit interface implementation for IElementaryCatalogSearchOperation

        /// <summary>
        /// Forwards the interface call to the inherited SetActor.
        /// </summary>
        void IElementaryCatalogSearchOperation.SetActor(object argument) => SetActor(argument);

        #endregion
    }
}
