namespace QUASADEX.Commands.Cube
{
    /// <summary>
    /// Gets the cube network manager of the execution target; carries no data.
    /// </summary>
    public class CubeNetworkManagerGetCommand : CubeNetworkCommand
    {
    }
}
