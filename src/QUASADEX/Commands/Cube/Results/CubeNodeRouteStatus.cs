namespace QUASADEX.Commands.Cube.Results
{
    /// <summary>
    /// Status of one route of a cube node.
    /// </summary>
    public class CubeNodeRouteStatus
    {
    }
}
