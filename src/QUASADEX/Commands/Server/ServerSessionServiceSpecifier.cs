namespace QUASADEX.Commands.Server
{
    /// <summary>
    /// Base of the specifiers of services that run in a server session.
    /// </summary>
    public abstract class ServerSessionServiceSpecifier
    {
    }
}
