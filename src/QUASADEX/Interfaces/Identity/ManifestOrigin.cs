namespace QUASADEX.Interfaces.Identity
{
    /// <summary>
    /// The ManifestOrigin enumeration is used to indicate the origin for an identity token or manifest.
    /// </summary>
    public enum ManifestOrigin
    {
        /// <summary>
        /// Unspecified is the default value, since it is first.
        /// </summary>
        Unspecified,
        Catalog,
        Storage,
        Web,
        Handle,
        ManifestCache,
        User,
        SuperiorCatalog,
        Reference,
        Preset,
        Unknown = Unspecified,
        Cache = ManifestCache,
        DomainHandle = Handle
    }
}
