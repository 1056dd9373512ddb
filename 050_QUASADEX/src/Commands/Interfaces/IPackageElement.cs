namespace QUASADEX.Commands.Interfaces
{
    /// <summary>
    /// An element of a package publication.
    /// </summary>
    public interface IPackageElement
    {
    }
}
