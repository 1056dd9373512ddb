namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the asset commands of an execution target.
    /// </summary>
    public interface IAssetController
    {
    }
}
