using Common;
using System.Collections.Generic;
namespace QUASADEX.Commands.Catalog.Cache
{
    /// <summary>
    /// Construct the list of items
    /// </summary>
    public class ManifestCacheCollectionResult : RecordSource<ManifestCacheItemResult>
    {
        /// <summary>
        /// Gets/sets the collection of found items
        /// </summary>
        public ManifestCacheItemResult[] Items;

        /// <summary>
        /// Returns an IEnumberable for the results
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<object> GetRecords()
        {
            // Items is handed out as-is, so a null array yields a null sequence rather than an
            // empty one, and callers must guard for that.
            return Items;
        }
    }
}
