namespace QUASADEX.Commands.Cube.Results
{
    /// <summary>
    /// Status of one routing entry.
    /// </summary>
    public class CubeRoutingEntryStatus
    {
    }
}
