/*
 * Holds a session with its network type, URI and client end point.
 */
namespace QUASADEX.Commands.Network
{
    public class NetworkSessionDescriptor
    {
        public object NetworkType;
        public string URIRequested;
        public object Session;
        public object ClientEndPoint;
    }
}
