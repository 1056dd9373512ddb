namespace QUASADEX.Commands.Cube.Results
{
    /// <summary>
    /// Quota status of a cube node.
    /// </summary>
    public class CubeNodeQuotaStatus
    {
    }
}
