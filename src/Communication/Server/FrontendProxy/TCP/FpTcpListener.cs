/*
 * Accepts TCP clients on the receiver endpoint and hands each one to the proxy. The proxy returns
 * the existing session for that client or builds a new FpTcpSession. Enabling the listener opens
 * the socket and starts a chain of accepts, with one accept pending at a time; each completion
 * starts the next.
 */
using Common;
using Communication.Server.FrontendProxy.Abstract;
using System;
using System.Net;
using System.Net.Sockets;

namespace Communication.Server.FrontendProxy.TCP
{
    /// <summary>
    /// Defines a TCP/IP listener for a frontend proxy.
    /// </summary>
    public class FpTcpListener : InternetListener
    {
        private TcpListener _network;

        public FpTcpListener(IProxyCallback parent, object receiver)
            : base(parent, receiver)
        {
            ReceiverEP = (IPEndPoint)receiver;
        }

        public override IPEndPoint ReceiverEP { get; }

        protected override void OnEnabled()
        {
            // when listening begins, open network...
            base.OnEnabled();
            // The socket is created and started only once, and is reused if the listener is
            // enabled again.
            _network = _network ?? CreateNetwork();
            BeginAccept();
        }

        private TcpListener CreateNetwork()
        {
            TcpListener result = new TcpListener(ReceiverEP);
            result.Start();
            return result;
        }

        public void BeginAccept()
        {
            _network.BeginAcceptTcpClient(OnAccept, null);
        }

        protected virtual Session CreateSession(TcpClient client)
        {
            return new FpTcpSession(this, client);
        }

        private void OnAccept(IAsyncResult ar)
        {
            try
            {
                TcpClient client = _network.EndAcceptTcpClient(ar);
                Session session = Parent.LookupSession(
                      this, client.Client.RemoteEndPoint,
                      (l, ep) => CreateSession(client));
            }
            catch (Exception error)
            {
                Warning($"W2492-06: FPROXY destination [{Destination}] accept error:\n{error.ToSummaryString()}");
            }
            // Also reached after the catch, so an accept error does not end the accept loop.
            BeginAccept();
        }
    }
}
