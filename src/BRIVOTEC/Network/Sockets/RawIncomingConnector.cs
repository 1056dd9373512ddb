/*
 * Wraps an already accepted, connected TcpClient as an inbound connector with no connect step:
 * initialization just queues a connected event, and terminating closes the client before the base
 * class handles that state.
 */
using System.Net.Sockets;

using BRIVOTEC.Network.Sockets.Abstract;

using static BRIVOTEC.Diagnostics.DebugVerifier;

namespace BRIVOTEC.Network.Sockets
{
    internal class RawIncomingConnector : SocketConnector
    {
        override public TcpClient C { get; }

        override public bool IsInbound => true;

        override public object RemoteEP { get; }

        /// ******************************** Constructor ********************************
        /// 
        public RawIncomingConnector(INetworkAdapter adapter, TcpClient c) : base(adapter)
        {
            Assert(c.Connected);

            // Captured once here, so the remote endpoint stays readable after the client is
            // closed.
            RemoteEP = c.Client.RemoteEndPoint;
            C = c;
        }

        protected override void OnInitialize()
        {
            QueueEvent<SocketConnectedEvent>(new SocketConnectedEvent());
        }

        protected override void OnEnterTerminating()
        {
            C?.Close();

            base.OnEnterTerminating();
        }
    }
}
