/*
 * Opens a plain outbound TCP connection to a fixed endpoint. Construction creates an unconnected
 * TcpClient, initialization starts an asynchronous connect, and the completion callback queues
 * either a connected event or an error event for the base connector to process. Terminating closes
 * the client first.
 */
using System;
using System.Net;
using System.Net.Sockets;
using BRIVOTEC.Network.Sockets.Abstract;
using static BRIVOTEC.Network.Sockets.Abstract.SocketConnector;

namespace BRIVOTEC.Network.Sockets
{
    internal class RawOutgoingConnector : SocketConnector
    {
        /// ******************************** Fields ********************************
        protected IPEndPoint EP { get; }

        override public TcpClient C { get; }

        override public bool IsInbound => false;

        override public object RemoteEP => EP;

        /// ******************************** Constructor ********************************
        /// 
        public RawOutgoingConnector(INetworkAdapter adapter, IPEndPoint ep) : base(adapter)
        {
            EP = ep;

            C = new TcpClient();
        }

        /// 
        /// ******************************** Lifecycle ********************************
        /// 
        protected override void OnInitialize()
        {
            C.BeginConnect
            (
                EP.Address,
                EP.Port,
                ar => ConnectCompleted(ar),
                null
            );
        }

        protected override void OnEnterTerminating()
        {
            C?.Close();

            base.OnEnterTerminating();
        }

        private void ConnectCompleted(IAsyncResult ar)
        {
            try
            {
                // Connect failures thrown by EndConnect, such as a refused connection, reach the
                // connector as a queued ErrorEvent instead of escaping the callback.
                C.EndConnect(ar);
                QueueEvent<SocketConnectedEvent>(new SocketConnectedEvent());
            }
            catch (Exception e)
            {
                QueueEvent<ErrorEvent>(new ErrorEvent(e));
            }
        }

    }
}
