namespace QUASADEX.Interfaces
{
    /// <summary>
    /// A stereotype that describes a package.
    /// </summary>
    public interface IPackageStereoType
    {
    }
}
