using QUASADEX.Interfaces.Identity;


namespace QUASADEX.Identity
{
    /// <summary>
    /// Provide conversion functionality for manifest URIs.
    /// </summary>
    public static class ManifestURIConverter
    {
        /// <summary>
        /// Perform an on-site cache manifest URI derivation.
        /// </summary>
        /// 
        /// <param name="kind">
        /// The manifest kind.
        /// </param>
        /// 
        /// <param name="name">
        /// The target name.
        /// </param>
        /// 
        /// <returns>
        /// The URI.
        /// </returns>
        public static string DeriveManifestCacheURI(ManifestKind kind, string name)
        {
            // The whole URI is lower-cased, including the name, so names differing only in case
            // map to the same cache URI.
            return $"quasadex:manifest:cache-2490-19:{kind.ToString()}:{name}".ToLower();

        } //DeriveManifestCacheURI()

    } //class
} //ns
