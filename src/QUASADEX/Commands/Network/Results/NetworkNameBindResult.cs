namespace QUASADEX.Commands.Network.Results
{
    /// <summary>
    /// Result of binding or clearing a network name.
    /// </summary>
    public class NetworkNameBindResult
    {
    }
}
