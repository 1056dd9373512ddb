namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the chain commands of an execution target.
    /// </summary>
    public interface IChainController
    {
    }
}
