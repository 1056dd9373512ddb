namespace QUASADEX.Commands
{
    /// <summary>
    /// Locates a namespace.
    /// </summary>
    public interface INamespaceLocator
    {
    }
}
