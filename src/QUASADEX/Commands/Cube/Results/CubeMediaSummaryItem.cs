namespace QUASADEX.Commands.Cube.Results
{
    /// <summary>
    /// Summary of one medium of a cube.
    /// </summary>
    public class CubeMediaSummaryItem
    {
    }
}
