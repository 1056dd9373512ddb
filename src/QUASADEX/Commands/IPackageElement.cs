namespace QUASADEX.Commands
{
    /// <summary>
    /// An element of a package publication.
    /// </summary>
    public interface IPackageElement
    {
    }
}
