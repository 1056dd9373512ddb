/*
 * Carries a socket-side failure, including the peer closing the connection, to the context, which
 * either reports failure to the sender or closes the relay.
 */
namespace BRIVOTEC.Components.SocketProxy.Events
{
    #region using

    using BRIVOTEC.Components.SocketProxy.Abstract;
    using BRIVOTEC.Components.SocketProxy.Events.Abstract;
    using BRIVOTEC.Network.Logical.Data;
    using System;

    #endregion

    internal class SocketErrorEvent:
        SocketProxyContextEvent
    {
        public Exception Error { get; }

        public SocketErrorEvent(SocketProxyContext context, Exception error) : base(context)
        {
            Error = error;
        }
    }
}
