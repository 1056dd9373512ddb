namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Resolves namespace names and anchors.
    /// </summary>
    public interface INamespaceResolver
    {
    }
}
