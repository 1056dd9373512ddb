namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the trust commands of an execution target.
    /// </summary>
    public interface ITrustController
    {
    }
}
