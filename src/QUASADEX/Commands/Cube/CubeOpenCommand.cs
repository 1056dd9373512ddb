namespace QUASADEX.Commands.Cube
{
    /// <summary>
    /// Opens the cube at Location for Actor and gives its storage.
    /// </summary>
    public class CubeOpenCommand : CubeCommand, ICommandWithResult
    {
        public object Location;

        public object Actor;
    }
}
