namespace QUASADEX.Commands.Cube.Results
{
    /// <summary>
    /// Summary of the routes of a cube node.
    /// </summary>
    public class CubeNodeRouteSummary
    {
    }
}
