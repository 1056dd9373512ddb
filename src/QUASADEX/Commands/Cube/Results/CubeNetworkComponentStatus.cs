namespace QUASADEX.Commands.Cube.Results
{
    /// <summary>
    /// Status of one component of the cube network.
    /// </summary>
    public class CubeNetworkComponentStatus
    {
    }
}
