using QUASADEX.Commands;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces;
using Common;
using QUASADEX.Operations;
using Cube.Interface;
using System;
using System.Collections.Generic;

namespace QUASADEX.Catalog.Operations
{
    /// <summary>
    /// Common class for catalog searches across several storages.
    /// </summary>
    internal abstract class CatalogCompositeSearchOperation : CatalogSearchCommonOperation
    {
        /// <summary>
        /// Instantiate operation.
        /// </summary>
        /// <param name="ec"></param>
        public CatalogCompositeSearchOperation(IExecutionContext ec, OperationJournalWriter journal)
            : base(ec, journal)
        {
            _storages = new List<IStorageHandle>();
        }

        private readonly List<IStorageHandle> _storages;

        /// <summary>
        /// Gets the search manager to use.
        /// </summary>
        protected ICatalogSearchManager SearchManager
        {
            get => _searchmanager;
        }
        private ICatalogSearchManager _searchmanager;

        /// <summary>
        /// Gets the result cache to use.
        /// </summary>
        protected ICatalogResultCache ResultCache
        {
            get => _resultcache;
        }
        private ICatalogResultCache _resultcache;

        /// <summary>
        /// Gets the storages to be searched.
        /// </summary>
        protected IEnumerable<IStorageHandle> Storages
        {
            get => _storages;
        }
     
        #region "methods" 

        /// <summary>
        /// Adds a catalog to search.
        /// </summary>
        /// <param name="handle"></param>
        protected void AddCatalog(IStorageHandle handle)
        {
            _storages.Add(handle);
        }

        /// <summary>
        /// Prepares a search manager.
        /// </summary>
        protected void SetSearchManager(ICatalogSearchManager manager)
        {
            _searchmanager = manager;
        }

        /// <summary>
        /// Prepares a result cache.
        /// </summary>
        protected void SetResultCache(ICatalogResultCache resultcache)
        {
            _resultcache = resultcache;
        }

        /// <summary>
        /// Gets the catalog handles to be searched.
        /// </summary>
        /// <returns></returns>
        protected IEnumerable<ICubeStorage> GetCatalogs()
        {
            foreach (var storage in _storages)
            {
                // Storages that are not connected are skipped with a warning instead of failing
                // the whole search.
                if (storage.GetObjectState() != ObjectState.connected)
                {
                    base.Warning("R3564-14: catalog search storage " + storage.URI.Quote() + " was not connected, skipped.");

                    continue;
                }

                ICubeStorage catalog;

                try
                {
                    // A storage that cannot be turned into a cube storage is logged and skipped;
                    // the search carries on with the others.
                    catalog = base.StorageConverter.ConvertToCubeStorage(EC, storage, base.Actor);
                }
                catch (Exception error)
                {
                    Log.Warning("W2062-01: argument [" + storage + "] does not support cube, ignore:\n{0}", error.ToSummaryString());

                    continue;
                }

                // This is a lazy iterator; the checks run again each time the result is
                // enumerated.
                yield return catalog;
            }
        }

        #endregion
    }
}
