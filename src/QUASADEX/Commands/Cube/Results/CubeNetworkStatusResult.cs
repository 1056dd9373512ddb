namespace QUASADEX.Commands.Cube.Results
{
    /// <summary>
    /// Status of the cube network.
    /// </summary>
    public class CubeNetworkStatusResult
    {
    }
}
