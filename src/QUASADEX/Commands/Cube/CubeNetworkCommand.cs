namespace QUASADEX.Commands.Cube
{
    /// <summary>
    /// Base of the commands on the cube network.
    /// </summary>
    public abstract class CubeNetworkCommand
    {
    }
}
