/*
 * Internal manifest cache contracts: Lookup and Inject each take an execution context and a lookup
 * or inject command and return a ManifestCacheResult, and GetStatus reports on the cache from
 * string arguments. Entries hold a byte key, a replaceable factory that opens a content stream, a
 * binding, and an expiry check that depends on a failover flag.
 */
namespace QUASADEX.Catalog.Abstract
{
    using System.Collections.Generic;

    using QUASADEX.Commands.Catalog.Cache;
    using QUASADEX.Commands.Catalog;

    interface IManifestCache
    {
        QUASADEX.Commands.Catalog.Cache.ManifestCacheResult Lookup(IExecutionContext ec, QUASADEX.Commands.Catalog.ManifestCacheLookupCommand node);
        QUASADEX.Commands.Catalog.Cache.ManifestCacheResult Inject(IExecutionContext ec, QUASADEX.Commands.Catalog.ManifestCacheInjectCommand node);  

        // Service functions
        IEnumerable<object> GetStatus(IEnumerable<string> arguments);
    }

    interface IManifestCacheEntry
    {
        byte[] Key { get; }
        System.Func<System.IO.Stream> Content { get; set; }
        ManifestCacheBinding Binding { get; }

        void AddBinding(ManifestCacheBinding binding);
        bool IsExpired(bool failover);
    }
}
