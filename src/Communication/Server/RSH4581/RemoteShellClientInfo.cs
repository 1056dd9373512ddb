using System.Net;

namespace Communication.Server.RSH4581
{
    public class RemoteShellClientInfo
    {
        public EndPoint RemoteEndpoint;

    } // end class
}
