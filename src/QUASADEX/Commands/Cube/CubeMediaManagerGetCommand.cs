namespace QUASADEX.Commands.Cube
{
    /// <summary>
    /// Gets the media storage manager of the execution target; carries no data.
    /// </summary>
    public class CubeMediaManagerGetCommand : CubeCommand
    {
    }
}
