using QUASADEX.Catalog.Abstract;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog.Cache;

namespace QUASADEX.Catalog.Operations
{
    /// <summary>
    /// Implements MANIFEST CACHE LOOKUP on the manifest cache the controller hands in.
    /// </summary>
    internal class ManifestCacheLookupOperation : ManifestCacheOperation
    {
        public ManifestCacheLookupOperation(IExecutionContext ec)
            : base(ec)
        {
        }

        protected ManifestCacheLookupCommand Node { get; private set; }

        public ManifestCacheLookupOperation WithManifestCache(IManifestCache cache)
        {
            SetManifestCache(cache);
            return this;
        }

        public ManifestCacheLookupOperation WithNode(ManifestCacheLookupCommand node)
        {
            Node = node;
            return this;
        }

        public ManifestCacheResult Execute()
        {
            return Cache.Lookup(EC, Node);
        }
    }
}
