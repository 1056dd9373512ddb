namespace QUASADEX.Diagnostics
{
    /// <summary>
    /// Disables contingent manifest signer check for the environment
    /// </summary>
    public class ContingentManifestSignerCheckDisableTraceFlag
    { }
}
