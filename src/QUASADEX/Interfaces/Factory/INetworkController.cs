namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the network commands of an execution target.
    /// </summary>
    public interface INetworkController
    {
    }
}
