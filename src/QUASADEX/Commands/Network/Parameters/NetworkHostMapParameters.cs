namespace QUASADEX.Commands.Network.Parameters
{
    /// <summary>
    /// Parameters of mapping a network host.
    /// </summary>
    public class NetworkHostMapParameters
    {
    }
}
