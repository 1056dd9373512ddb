namespace QUASADEX.Commands.Cube.Results
{
    /// <summary>
    /// Status of a cube node.
    /// </summary>
    public class CubeNodeStatus
    {
    }
}
