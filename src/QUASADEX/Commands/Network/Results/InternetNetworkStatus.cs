/*
 * Network status result reporting the host name, interface type and addresses of local interfaces.
 */
using Common; using Common.Logging; using System.Net;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Network.Results
{
    public class InternetNetworkStatus : NetworkStatus
    {
        public IPAddress[] LocalInternetInterfaceAddresses;
        public string InterfaceType;
        public string HostName;
    }
}
