/*
 * Keeps one process-wide HttpServerClientInfo per remote address, shared by all connections from
 * that address. GetInfo creates the entry the first time an address appears and returns the same
 * object afterwards, and Clients returns a copy of the current entries. A single lock guards the
 * map for both.
 */
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Common;

namespace Communication.Server.HTTP
{
    public static class HttpServerConnectionManager
    {
        private static object _lockobj = new object();
        private static Dictionary<string, Implementation.HttpServerClientInfo> _clientmap = new Dictionary<string, Implementation.HttpServerClientInfo>();

        public static IEnumerable<Implementation.HttpServerClientInfo> Clients 
        {
            get
            {
                lock (_lockobj)
                {
                    return _clientmap.Values.ToList();
                }
            }
        }

        /// <summary>
        /// Conditional("DEBUG") removes calls to this method from builds compiled without the DEBUG
        /// symbol.
        /// </summary>
        [Conditional("DEBUG")]
        private static void Trace(string format, params object[] args)
        {
            Log.Trace("hscm: " + format, args);
        }

        public static Implementation.HttpServerClientInfo GetInfo(TcpClient client)
        {
            string ip;
            EndPoint ep = client.Client.RemoteEndPoint;
            if (ep is IPEndPoint ipep)
                ip = ipep.Address.ToString();
            else
                ip = ep.ToString();

            lock(_lockobj)
            {
                if (false == _clientmap.TryGetValue(ip, out Implementation.HttpServerClientInfo info))
                    _clientmap[ip] = info = new Implementation.HttpServerClientInfo(ip);
                return info;
            }
        }
    }
}
