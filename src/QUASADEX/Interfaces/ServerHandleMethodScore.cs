namespace QUASADEX.Interfaces
{
    /// <summary>
    /// How well a server handler serves a request method.
    /// </summary>
    public class ServerHandleMethodScore
    {
    }
}
