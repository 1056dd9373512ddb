namespace QUASADEX.Commands.Cube.Results
{
    /// <summary>
    /// Summary of the routing table.
    /// </summary>
    public class CubeRoutingSummaryResult
    {
    }
}
