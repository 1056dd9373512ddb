using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Communication.Client.WebSocket
{
    /// <summary>
    /// The process-wide source of client web sockets: connects a new socket for a location and
    /// keeps it listed until it closes or the pool is disposed.
    /// </summary>
    public class WebSocketPool : IDisposable
    {
        /// <summary>
        /// The shared pool.
        /// </summary>
        public static WebSocketPool Instance { get; } = new WebSocketPool();

        /// <summary>
        /// Handed to each socket's connect parameters.
        /// </summary>
        public RemoteCertificateValidationCallback CertificateValidator { get; set; }

        private readonly List<ClientWebSocket> _sockets = new List<ClientWebSocket>();

        /// <summary>
        /// Connects a socket to the location; the token factory is asked when the host requires
        /// a token. The caller disposes the socket, which then drops from the list.
        /// </summary>
        public async Task<ClientWebSocket> AllocateWebSocketClient(string location, Func<Task<string>> tokenfactory, X509Certificate2Collection certificates)
        {
            var parameters = new WebSocketConnectParameters();

            parameters.Location = location;
            parameters.TokenFactory = tokenfactory;
            parameters.Certificates = certificates;
            parameters.CertificateValidator = CertificateValidator;

            var result = new ClientWebSocket(parameters);

            lock (_sockets)
            {
                _sockets.Add(result);
            }

            try
            {
                await result.ConnectAsync();
            }
            catch
            {
                Release(result);
                throw;
            }

            return (result);
        }

        /// <summary>
        /// The sockets not yet closed, with their state.
        /// </summary>
        public IEnumerable<WebSocketClientMD> GetSocketList()
        {
            lock (_sockets)
            {
                _sockets.RemoveAll(s => s.State == WebSocketState.Closed);

                return (_sockets.Select(s => new WebSocketClientMD(s.State.ToString(), s.Parameters.Location)).ToList());
            }
        }

        private void Release(ClientWebSocket socket)
        {
            lock (_sockets)
            {
                _sockets.Remove(socket);
            }

            socket.Dispose();
        }

        /// <summary>
        /// Closes every listed socket.
        /// </summary>
        public void Dispose()
        {
            ClientWebSocket[] sockets;

            lock (_sockets)
            {
                sockets = _sockets.ToArray();
                _sockets.Clear();
            }

            foreach (var socket in sockets)
            {
                socket.Dispose();
            }
        }
    }
}
