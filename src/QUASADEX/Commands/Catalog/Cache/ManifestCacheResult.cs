using QUASADEX.Attributes;
using System;
using System.IO;
namespace QUASADEX.Commands.Catalog.Cache
{
    /// <summary>
    /// Result object from acquiring an item from the cache
    /// </summary>
    [HtmlConverter("CatalogResultToHtmlConverter")]
    public class ManifestCacheResult 
    {
        /// <summary>
        /// Found, NotExpired and NotForFailover are independent flags, so a found entry can still
        /// be expired or unusable for failover.
        /// </summary>
        public bool Found;
        public Stream Content;
        public bool NotExpired;
        public bool NotForFailover;
        public bool Updated;
        public BinaryIdentifier Key;
        public DateTime ExpirationTime;
    }

}
