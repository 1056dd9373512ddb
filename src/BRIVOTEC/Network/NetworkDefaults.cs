using System.Net;
using System.Net.Sockets;

namespace BRIVOTEC.Network
{
    /// <summary>
    /// Contains the default value of statically configurable values.
    /// </summary>
    public static class NetworkDefaults
    {
        /// <summary>
        /// The port number using this system.
        /// </summary>
        public static int DefaultPortNumber => 19791;

        /// <summary>
        /// The host endpoint using this system.
        /// </summary>
        public static IPEndPoint DefaultHostEndPoint => new IPEndPoint(IPAddress.Parse("127.0.0.1"), DefaultPortNumber);
    }
}
