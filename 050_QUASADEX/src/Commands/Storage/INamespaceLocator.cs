namespace QUASADEX.Commands.Storage
{
    /// <summary>
    /// Locates a namespace.
    /// </summary>
    public interface INamespaceLocator
    {
    }
}
