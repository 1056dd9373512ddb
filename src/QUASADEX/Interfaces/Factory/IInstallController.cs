namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the install commands of an execution target.
    /// </summary>
    public interface IInstallController
    {
    }
}
