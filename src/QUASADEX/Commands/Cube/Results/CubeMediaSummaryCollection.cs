namespace QUASADEX.Commands.Cube.Results
{
    /// <summary>
    /// Summary of the media of a cube.
    /// </summary>
    public class CubeMediaSummaryCollection
    {
    }
}
