namespace QUASADEX.Diagnostics
{
    /// <summary>
    /// Disables contingent manifest caching for the environment
    /// </summary>
    public class ContingentManifestCacheDisableTraceFlag
    { }
}
