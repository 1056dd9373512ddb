/*
 * Relays bytes over TCP between one accepted client and the listener's destination, driven by the
 * proxy's event loop. The constructor reports Incoming as not pending; the handler then calls
 * Read(Incoming), which starts the connect. Once connected, the session reports both directions,
 * and each Read starts one asynchronous read. A finished read is written to the other side. The
 * same direction is reported again only after that write completes, so each direction has at most
 * one read or write in flight and its buffer is never refilled while still being written. A
 * zero-byte read or an error terminates the session through the proxy.
 */
using Common;
using Communication.Server.FrontendProxy.Abstract;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Communication.Server.FrontendProxy.TCP
{
    internal class FpTcpSession : InternetSession
    {
        private readonly TcpClient _originalclient;
        private TcpClient _destinationclient;
        /// <summary>
        /// _dbuffer carries destination-to-client data and _obuffer carries client-to-destination
        /// data. Each holds 16384 bytes, so one read moves at most that many bytes.
        /// </summary>
        private byte[] _dbuffer;
        private byte[] _obuffer;
        private Stream _dio;
        private Stream _oio;
        /// <summary>
        /// Set by OnClosing; checked before starting a client read or a destination write.
        /// </summary>
        private bool _closing;
        private const int BufferSize = 16384;

        public FpTcpSession(FpTcpListener parent, TcpClient client)
            : base(parent, client.Client.RemoteEndPoint)
        {
            _originalclient = client;
            _dbuffer = new byte[BufferSize];
            _obuffer = new byte[BufferSize];
            Parent.Parent.ReportSession(this, BufferDirection.Incoming, false);
        }

        /// <summary>
        /// Parent cast back to the TCP listener to reach DestinationEP.
        /// </summary>
        protected FpTcpListener Listener { get { return (FpTcpListener)Parent; } }

        // tcp session properties

        protected Stream OriginalIO { get { return _oio ?? (_oio = _originalclient.GetStream()); } }

        protected TcpClient DestinationClient
        {
            get { return _destinationclient ?? throw new InvalidOperationException("E2529-06: FP destination client required."); }
        }

        protected Stream DestinationIO
        {
            // Opened lazily from the destination client; throws until the connect has created
            // _destinationclient.
            get { return _dio ?? (_dio = (_destinationclient ?? throw new InvalidOperationException("E2529-07: FP destination was not connected.")).GetStream()); }
        }

        // session implementation

        public override void Write(BufferDirection which)
        {
            throw new NotSupportedException();
        }

        public override void Forward(ForwardBuffer fbuffer)
        {
            throw new NotSupportedException();
        }

        public override void Read(BufferDirection which)
        {
            Trace("read " + which + " ...");
            if (which == BufferDirection.Incoming)
            {
                // The first Incoming read connects instead of reading. OnConnected then reports
                // both directions, which leads back here to read from the destination.
                if (_destinationclient == null)
                {
                    IPEndPoint dep = Listener.DestinationEP;
                    Trace("connecting " + dep + " ...");
                    _destinationclient = new TcpClient();
                    _destinationclient.BeginConnect(dep.Address, dep.Port, OnConnected, null);
                }
                else
                {
                    BeginReadDestination();
                }
            }
            else if (which == BufferDirection.Outgoing)
            {
                BeginReadOriginal();
            }
        }

        protected override void OnClosing()
        {
            // Set first, so that during shutdown BeginReadOriginal and BeginSendDestination start
            // nothing more. Read completions that then throw ObjectDisposedException are ignored.
            _closing = true;
            _dio?.Close();
            _oio?.Close();
            _originalclient?.Close();
            _destinationclient?.Close();
            _destinationclient = null;
            Trace("closed.");
        }

        // tcp session implementation

        private void OnConnected(IAsyncResult ar)
        {
            try
            {
                // ObjectDisposedException terminates the session without a warning; any other
                // connect error logs a warning first.
                DestinationClient.EndConnect(ar);
                Trace("***** [" + Parent.Destination + "] connected.");
                Parent.Parent.ReportSession(this, BufferDirection.Outgoing, false);
                Parent.Parent.ReportSession(this, BufferDirection.Incoming, false);
                UpdateLastIO();
            }
            catch (ObjectDisposedException e)
            {
                Terminate("object disposed", e);
            }
            catch (Exception e)
            {
                Log.CreateWarning().WithHeader($"W2492-56: FPROXY destination [{Parent.Destination}] tcp error:\n{e.ToSummaryString()}").WithExceptionData(e).Submit();
                Terminate("destination not connected", e);
            }
        }

        // original

        private void BeginReadOriginal()
        {
            if (!_closing)
            {
                OriginalIO.BeginRead(_obuffer, 0, _obuffer.Length, OnReadOriginalComplete, null);
            }
        }

        private void OnReadOriginalComplete(IAsyncResult ar)
        {
            try
            {
                int bytes = OriginalIO.EndRead(ar);
                TraceIO("====> [" + OriginalRequestor + "] " + bytes + " ...");
                if (0 < bytes)
                {
                    // Forwards only the bytes read. The next client read starts only after this
                    // write completes, via OnSendDestinationComplete.
                    BeginSendDestination(bytes);
                    UpdateLastIO();
                }
                else
                {
                    // A zero-byte read means the client closed its side.
                    Terminate("original closed.");
                }
            }
            catch (ObjectDisposedException)
            {
                // socket close op
            }
            catch (Exception error)
            {
                Warning($"W2492-07: FPROXY original [{OriginalRequestor}] read error:\n{error.ToSummaryString()}");
                Terminate("original read error", error);
            }
        }

        private void BeginSendDestination(int bytes)
        {
            if (!_closing)
            {
                TraceIO("<---- [" + Parent.Destination + "] " + bytes + " ...");
                // DestinationIO throws if no destination exists. Client reads start only after
                // OnConnected reports Outgoing, so one exists here.
                DestinationIO.BeginWrite(_obuffer, 0, bytes, OnSendDestinationComplete, null);
            }
        }

        private void OnSendDestinationComplete(IAsyncResult ar)
        {
            try
            {
                DestinationIO.EndWrite(ar);
                UpdateLastIO();
            }
            catch (Exception error)
            {
                Warning($"W2492-57: FPROXY destination [{Parent.Destination}] send error:\n{error.ToSummaryString()}");
            }
            // Reports Outgoing even after a send error, so the dispatcher calls Read(Outgoing) and
            // the next client read starts.
            Parent.Parent.ReportSession(this, BufferDirection.Outgoing, false);
        }

        // destination

        private void BeginReadDestination()
        {
            DestinationIO.BeginRead(_dbuffer, 0, _dbuffer.Length, OnReadDestinationComplete, null);
        }

        private void OnReadDestinationComplete(IAsyncResult ar)
        {
            try
            {
                int bytes = DestinationIO.EndRead(ar);
                TraceIO("----> [" + Parent.Destination + "] " + bytes);
                if (0 < bytes)
                {
                    TraceIO("<==== [" + OriginalRequestor + "] " + bytes);
                    // Written from _dbuffer. The next destination read waits until
                    // OnWriteOriginalComplete reports Incoming.
                    OriginalIO.BeginWrite(_dbuffer, 0, bytes, OnWriteOriginalComplete, null);
                    UpdateLastIO();
                }
                else
                {
                    Terminate("destination closed");
                }
            }
            catch (ObjectDisposedException)
            {
                // socket close op
            }
            catch (Exception error)
            {
                Warning($"W2492-58: FPROXY destination [{Parent.Destination}] read error:\n{error.ToSummaryString()}");
                Terminate("destination read error", error);
            }
        }

        private void OnWriteOriginalComplete(IAsyncResult ar)
        {
            try
            {
                OriginalIO.EndWrite(ar);
                UpdateLastIO();
            }
            catch (Exception error)
            {
                Warning($"W2492-59: FPROXY original [{OriginalRequestor}] write error:\n{error.ToSummaryString()}");
                Terminate("original write error", error);
            }
            // Reporting Incoming as not pending makes the dispatcher call Read(Incoming), which
            // now reads from the destination again.
            Parent.Parent.ReportSession(this, BufferDirection.Incoming, false);
        }
    }
}
