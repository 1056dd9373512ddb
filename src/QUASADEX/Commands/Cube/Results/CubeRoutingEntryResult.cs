namespace QUASADEX.Commands.Cube.Results
{
    /// <summary>
    /// Result of a query of one routing entry.
    /// </summary>
    public class CubeRoutingEntryResult
    {
    }
}
