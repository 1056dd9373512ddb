/*
 * Lets a storage read stream carry a settable content key for caching.
 */
namespace QUASADEX.Catalog.Abstract
{
    public interface IStorageReadStreamCacheKey
    {
        byte[] ContentKey { get; set; }
    }
}
