namespace QUASADEX.Commands.Cube.Results
{
    /// <summary>
    /// The remote adapters that a network adapter knows.
    /// </summary>
    public class CubeRemoteAdapterCollection
    {
    }
}
