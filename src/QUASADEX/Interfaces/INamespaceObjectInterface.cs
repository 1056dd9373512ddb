namespace QUASADEX.Interfaces
{
    /// <summary>
    /// An object of a namespace that offers an interface of its own.
    /// </summary>
    public interface INamespaceObjectInterface
    {
    }
}
