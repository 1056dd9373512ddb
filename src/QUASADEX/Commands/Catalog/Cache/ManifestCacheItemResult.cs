using System;
namespace QUASADEX.Commands.Catalog.Cache
{
    /// <summary>
    /// Result item in the catalog manifest cache
    /// </summary>
    public class ManifestCacheItemResult
    {
        /// <summary>
        /// Identifier for the anchor
        /// </summary>
        public BinaryIdentifier Anchor;

        /// <summary>
        /// Identifier for the manifest content key
        /// </summary>
        public BinaryIdentifier ContentKey;

        /// <summary>
        /// The time of capture of the manifest
        /// </summary>
        public DateTime CaptureTime;

        /// <summary>
        /// The time of expiration
        /// </summary>
        public DateTime ExpirationTime;

        /// <summary>
        /// The time of failover 
        /// </summary>
        public DateTime FailoverTime;
    }
}
