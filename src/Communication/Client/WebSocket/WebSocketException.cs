/*
 * Exception thrown by the web-socket client for connect, handshake and protocol failures.
 */
using System;

namespace Communication.Client.WebSocket
{
    public class WebSocketException : Exception
    {
        /// <summary>
        /// Graceful when closed from remote end.
        /// </summary>
        public bool WasGraceful { get; }

        public WebSocketException(string message, Exception inner = null)
            : base(message, inner)
        {
        }

        /// <summary>
        /// ClientWebSocket passes true when a network read returns zero bytes, as the remote end
        /// closed the connection.
        /// </summary>
        public WebSocketException(bool graceful, string message, Exception inner = null)
            : base (message, inner)
        {
            WasGraceful = graceful;
        }
    }
}
