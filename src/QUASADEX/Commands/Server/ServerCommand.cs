namespace QUASADEX.Commands.Server
{
    /// <summary>
    /// Base of the server commands.
    /// </summary>
    public abstract class ServerCommand
    {
    }
}
