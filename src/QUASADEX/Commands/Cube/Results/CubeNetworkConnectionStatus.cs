namespace QUASADEX.Commands.Cube.Results
{
    /// <summary>
    /// Status of one connection of the cube network.
    /// </summary>
    public class CubeNetworkConnectionStatus
    {
    }
}
