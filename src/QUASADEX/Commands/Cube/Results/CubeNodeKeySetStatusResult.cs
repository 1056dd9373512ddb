namespace QUASADEX.Commands.Cube.Results
{
    /// <summary>
    /// Status of the key set of a cube node.
    /// </summary>
    public class CubeNodeKeySetStatusResult
    {
    }
}
