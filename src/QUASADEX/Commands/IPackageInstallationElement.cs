namespace QUASADEX.Commands
{
    /// <summary>
    /// An element of a package that takes part in its installation.
    /// </summary>
    public interface IPackageInstallationElement
    {
    }
}
