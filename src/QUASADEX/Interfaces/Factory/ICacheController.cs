namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the cache commands of an execution target.
    /// </summary>
    public interface ICacheController
    {
    }
}
