namespace QUASADEX.Commands.Server
{
    /// <summary>
    /// Base of the specifiers of the HTTP handlers that the server binds to a path.
    /// </summary>
    public abstract class HttpHandlerFactory
    {
    }
}
