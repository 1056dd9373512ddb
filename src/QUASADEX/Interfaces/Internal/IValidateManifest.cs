namespace QUASADEX.Interfaces.Internal
{
    /// <summary>
    /// A domain state that validates a manifest.
    /// </summary>
    public interface IValidateManifest
    {
    }
}
