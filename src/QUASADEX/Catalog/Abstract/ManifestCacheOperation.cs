/*
 * Base for operations that use the manifest cache; Cache stays null until a derived class calls
 * SetManifestCache.
 */
namespace QUASADEX.Catalog.Abstract
{
    using Operations;
    using Abstract;
    using QUASADEX.Operations;

    abstract class ManifestCacheOperation : StandardOperation
    {
        protected IManifestCache Cache { get; private set;  }

        public ManifestCacheOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
        {
            
        }

        protected void SetManifestCache(IManifestCache cache)
        {
            Cache = cache;
        }
    }
}
