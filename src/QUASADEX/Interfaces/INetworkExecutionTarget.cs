namespace QUASADEX.Interfaces
{
    /// <summary>
    /// An execution target reached over the network.
    /// </summary>
    public interface INetworkExecutionTarget : IExecutionTarget
    {
    }
}
