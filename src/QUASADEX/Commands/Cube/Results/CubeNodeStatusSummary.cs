namespace QUASADEX.Commands.Cube.Results
{
    /// <summary>
    /// Summary of the status of the cube nodes.
    /// </summary>
    public class CubeNodeStatusSummary
    {
    }
}
