namespace QUASADEX.Commands.Server
{
    /// <summary>
    /// Looks up the handler that the server binds to a request.
    /// </summary>
    public class ServerLookupCommand
    {
    }
}
