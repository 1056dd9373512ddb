namespace QUASADEX.Interfaces.Internal
{
    /// <summary>
    /// A domain state that accepts a manifest.
    /// </summary>
    public interface IAcceptManifest
    {
    }
}
