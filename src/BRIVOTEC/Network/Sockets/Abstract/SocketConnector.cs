/*
 * Adapts the stream connector to a TcpClient supplied by subclasses. The I/O stream is taken
 * lazily from the client, and I/O counts as available only while the client is connected. A
 * SocketConnectedEvent that arrives in the Connecting state initializes the link and then starts
 * both the write and the read handlers. On entering Terminating, the client is closed before the
 * base handling runs.
 */
using System;
using System.IO;
using System.Net.Sockets;
using Common.Stateful;
using static System.Diagnostics.Debug;

namespace BRIVOTEC.Network.Sockets.Abstract
{
    internal abstract class SocketConnector : StreamConnector
    {
        private Lazy<Stream> _io;

        public abstract TcpClient C { get; }

        protected override bool IsIOAvailable => C?.Connected ?? false;

        /// <summary>
        /// The stream is obtained from C on first use, so C needs to be connected only by the time
        /// I/O starts.
        /// </summary>
        protected override Stream IO => _io.Value;

        public override object LocalEP
        {
            get
            {
                object ep;

                // An exception while reading the endpoint is logged as a warning and reported as
                // null.
                try
                {
                    ep = C?.Client?.LocalEndPoint;
                }
                catch (Exception e)
                {
                    Warning("W4049-16: socket local endpoint unavailable [" + e.GetType().Name + "]:", e);
                    ep = null;
                }

                return ep;
            }
        }

        public override object RemoteEP
        {
            get
            {
                object ep;

                try
                {
                    ep = C?.Client?.RemoteEndPoint;
                }
                catch (Exception e)
                {
                    Warning("W4049-56: socket remote endpoint unavailable [" + e.GetType().Name + "]:", e);
                    ep = null;
                }

                return ep;
            }
        }


        public SocketConnector(INetworkAdapter adapter)
            : base(adapter)
        {
            AddHandler<SocketConnectedEvent>(ProcessSocketConnected);
            InvalidateIO();
        }

        private void InvalidateIO()
        {
            _io = new Lazy<Stream>(() => C.GetStream());
        }

        protected override void OnEnterTerminating()
        {
            C?.Close();
            base.OnEnterTerminating();
        }

        private void ProcessSocketConnected(SocketConnectedEvent e)
        {
            // In any other state the event is reported as unhandled rather than acted on.
            if (State is Connecting)
                LinkStart();
            else
                ReportUnhandledEvent(e);
        }

        protected void LinkStart()
        {
            LinkInitialize();
            // The link is initialized first, so both handlers start on a ready link.
            QueueEvent(new WriteStartEvent());                       // Enable output handler
            QueueEvent(new ReadStartEvent());                          // Enable input handler
        }

        protected class SocketConnectedEvent : StatefulObject.EventBase
        {
        }
    }
}
