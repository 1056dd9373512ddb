namespace QUASADEX.Commands.Network.Parameters
{
    /// <summary>
    /// Parameters of binding or clearing a network name.
    /// </summary>
    public class NetworkNameBindParameters
    {
    }
}
