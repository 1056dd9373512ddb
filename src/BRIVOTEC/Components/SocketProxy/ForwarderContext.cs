namespace BRIVOTEC.Components.SocketProxy
{
    using BRIVOTEC.Components.SocketProxy.Events;
    using BRIVOTEC.Exceptions;
    using BRIVOTEC.Network;
    using BRIVOTEC.Network.Exceptions;
    using BRIVOTEC.Network.Physical;
    using BRIVOTEC.Network.Physical.Serialization;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Sockets;

    /// <summary>
    /// This class represents a client-connected context between a local socket and a remote
    /// (relay) socket.
    /// </summary>
    internal class ForwarderContext : Abstract.SocketProxyContext
    {
        /// <summary>
        /// Size of the buffer allocated to manage I/O to and from a connected socket. 
        /// </summary>
        public int BufferSize = 4096;
        /// <summary>
        /// Completion routine token for Socket Async send-operation.
        /// </summary>
        private IAsyncResult _sendar;
        /// <summary>
        /// Completion routine token for Socket Async read-operation.
        /// </summary>
        private IAsyncResult _readar;
        /// <summary>
        /// Completion routine token for Relay Async read-operation.
        /// </summary>
        private IAsyncResult _relayread;
        /// <summary>
        /// Completion routine token for Relay Async write-operation.
        /// </summary>
        private IAsyncResult _relaywrite;
        /// <summary>
        /// Gets the network address of this service node.
        /// </summary>
        public NetworkAddress Address => this.Parent.Address;
        /// <summary>
        /// Gets the network adapter for this service node.
        /// </summary>
        protected INetworkAdapter Adapter => this.Parent.Adapter;
        /// <summary>
        /// Gets the buffer pool for the service.
        /// </summary>
        protected Common.Buffering.BufferPool BP => Common.Buffering.BufferPool.Instance;
        /// <summary>
        /// Gets the relay destination of the relay-message.
        /// </summary>
        public NetworkAddress Destination { get; }

        /// <summary>
        /// Gets the officially assigned network name of the destination.
        /// </summary>
        public string NetworkDestination { get; }

        /// <summary>
        /// Gets the underlying TCP/IP client-socket.
        /// </summary>
        public TcpClient Client { get; }

        /// <summary>
        /// Gets the <see cref="Stream"/> for the client socket.
        /// </summary>
        protected Stream SocketStream { get; }
        /// <summary>
        /// Gets a value indicating whether the client-socket asynchronous send-operation is pending.
        /// </summary>
        protected bool SocketIsWriting => this._sendar != null;
        /// <summary>
        /// Gets the relay-in stream.
        /// </summary>
        protected RelayStream RelayInput => this.Incoming.Body;
        /// <summary>
        /// Gets the relay-out stream.
        /// </summary>
        protected RelayStream RelayOutput => this.Outgoing.Body;
        /// <summary>
        /// Gets the incoming relay message.
        /// </summary>
        protected RelayMessage Incoming { get; private set; }
        /// <summary>
        /// Gets the outgoing relay message.
        /// </summary>
        protected RelayMessage Outgoing { get; private set; }
        /// <summary>
        /// Gets the session id of the connected client.
        /// </summary>
        public long Session { get; }
        /// <summary>
        /// Gets a value indicating whether this context wants simulated relay Read-operations.
        /// </summary>
        /// <value><c>true</c> if wants relay.</value>
        public bool WantRelay => true;
        /// <summary>
        /// Gets a value indicating whether this instance was closed.
        /// </summary>
        protected bool WasClosed { get; private set; } = false;
        /// <summary>
        /// Initializes a new instance of the <see cref="ForwarderContext" /> class.
        /// </summary>
        /// <param name="parent">The owning forwarder.</param>
        /// <param name="client">The client.</param>
        public ForwarderContext(SocketProxyForwarder parent, TcpClient client, long session, NetworkAddress relaydestination, string networkdestination) : base(parent)
        {
            // A null client is rejected here because the stream, the trace and every later step
            // dereference it; the other arguments may be null.
            this.Client = client ?? throw new ArgumentNullException(nameof(client));
            this.NetworkDestination = networkdestination;
            this.Destination = relaydestination;
            this.Session = session;
            // The stream is taken once and kept, so all socket reads and writes for this context
            // go through the same stream.
            this.SocketStream = this.Client.GetStream();

            this.Trace(this.ShowIO, "M3976-20: PROXY S+++S");
            this.Trace(this.ShowVerbose, $"M3976-01: PROXY client from {this.Client.Client.RemoteEndPoint} accepted, connect relay ...");

            // The relay connect is queued, not run inline, so it happens on the event loop after
            // construction returns and the parent has added this context to its table.
            this.QueueEvent(new RelayConnectStartEvent(this));
        }
        /// <summary>
        /// Returns instance identity description string.
        /// </summary>
        /// <returns>A <see cref="string" /> that represents this instance.</returns>
        public override string ToString() => this.GetType().Name + $"({(this._readar == null ? " " : "r")}{(this._sendar == null ? " " : "s")}{(this._relayread == null ? " " : "R")}{(this._relaywrite == null ? " " : "S")})";
        /// <summary>
        /// Gets the relay streams associated with this instance.
        /// </summary>
        /// <returns>IEnumerable&lt;System.Object&gt;.</returns>
        public override IEnumerable<object> GetRelayStreams()
        {
            if (this.Incoming?.Body is RelayStream input)
                yield return input;
            if (this.Outgoing?.Body is RelayStream output)
                yield return output;
        }
        /// <summary>
        /// Called when [socket read start].
        /// </summary>
        public override void SocketReadStart(SocketReadStartEvent e)
        {
            Diagnostics.DebugVerifier.Assert(this._readar == null);
            // The buffer is sized from the parent's BufferSize, while the relay read uses this
            // context's own BufferSize; both come from the shared pool and must be released
            // exactly once.
            byte[] buffer = this.BP.Allocate(this.Parent.BufferSize, "U3977-07");
            this.Trace(this.ShowIO, $"R4053-17: PROXY S???> 0x{buffer.Length:X4}");
            // The buffer rides along as the async state so the completion handler can recover it
            // and hand it on or release it.
            this._readar = this.SocketStream.BeginRead(buffer, 0, buffer.Length, ar => this.QueueEvent(new SocketReadCompleteEvent(this, ar)), buffer);
        }
        /// <summary>
        /// Asynchronous completion routine.
        /// </summary>
        /// <param name="e">The read-complete event holding the asynchronous result token.</param>
        public override void SocketReadComplete(SocketReadCompleteEvent e)
        {
            int count;
            byte[] buffer = e.AR.AsyncState as byte[];
            Diagnostics.DebugVerifier.Assert(e.AR == this._readar);
            Diagnostics.DebugVerifier.Assert(buffer != null);
            try
            {
                // The token is cleared before EndRead so a failing EndRead still leaves no read
                // marked pending.
                this._readar = null;
                count = this.SocketStream.EndRead(e.AR);
                if (count > 0)
                {
                    this.Trace(this.ShowIO, $"R4053-17: PROXY S---> 0x{count:X4}");
                    // Ownership of the buffer passes to the relay-write event, so the local is
                    // nulled and the finally block releases nothing; on error or zero bytes the
                    // buffer is still held here and is released.
                    this.QueueEvent(new RelayWriteStartEvent(this, buffer, count));
                    buffer = null;
                }
                else
                    throw new ConnectionClosedException("W4053-16: socket connection closed.");
            }
            catch (Exception error)
            {
                this.QueueEvent(new SocketErrorEvent(this, error));
            }
            finally
            {
                this.BP.Release(buffer);
            }
        }
        /// <summary>
        /// Handles this context page-send (BeginWrite) operation.
        /// </summary>
        /// <param name="e">The write-start event holding the buffer to send.</param>
        public override void SocketWriteStart(SocketWriteStartEvent e)
        {
            int count = e.Count;
            Diagnostics.DebugVerifier.Assert(this._sendar == null);
            this.Trace(this.ShowIO, $"M3976-55: PROXY <---S 0x{count:X4}");
            // The buffer is passed as the async state so the completion can release it; until then
            // it must not be released or reused.
            try
            {
                this._sendar = this.SocketStream.BeginWrite(e.Buffer, 0, count, ar => this.QueueEvent(new SocketWriteCompleteEvent(this, ar)), e.Buffer);
            }
            catch (Exception error)
            {
                this.BP.Release(e.Buffer);
                this.QueueEvent(new SocketErrorEvent(this, error));
            }
        }
        /// <summary>
        /// Handles this context page-send (BeginWrite) asynchronous results.
        /// </summary>
        public override void SocketWriteComplete(SocketWriteCompleteEvent e)
        {
            byte[] buffer = e.AR.AsyncState as byte[];
            Diagnostics.DebugVerifier.Assert(this._sendar == e.AR);
            Diagnostics.DebugVerifier.Assert(buffer != null);
            try
            {
                this._sendar = null;
                this.SocketStream.EndWrite(e.AR);
                // The next relay read starts only after the socket write completes, so at most one
                // relay-to-socket transfer is in flight at a time.
                this.QueueEvent(new RelayReadStartEvent(this));
            }
            catch (Exception error)
            {
                this.QueueEvent(new SocketErrorEvent(this, error));
            }
            finally
            {
                this.BP.Release(buffer);
            }
        }
        /// <summary>
        /// Socket error has occured.
        /// </summary>
        /// <param name="e">The socket error event.</param>
        public override void SocketError(SocketErrorEvent e)
        {
            // Several errors can be queued for one context (socket read, socket write, relay read
            // or write), so only the first one is acted on.
            if (this.WasClosed)
                return;
            this.WasClosed = true;
            // The outgoing message exists only after the relay connect has started; an error
            // before that point has no relay to flush.
            if (this.Outgoing is RelayMessage)
            {
                this.Trace(this.ShowIO, "M3976-19: PROXY S===S");
                this.Trace(this.ShowVerbose, $"R3971-03: PROXY client closed [{e.Error.GetType().Name}], terminate relay ...");
                this.Outgoing.Body.Flush();
            }
        }
        /// <summary>
        /// Relays the connect start.
        /// </summary>
        /// <param name="e"></param>
        public override void RelayConnectStart(RelayConnectStartEvent e)
        {
            // The message carries this context's session id, which the parent uses as the key to
            // route relay replies and status messages back to this context.
            this.Outgoing = new RelayMessage(null)
            {
                Sender = this.Address,
                Recipient = this.Destination,
                Type = new Network.Logical.Data.MessageType() { TypeID = (int)RelayMessageType.Connect },
                Session = this.Session
            };
            // The setup block is added only when a network destination was configured, so a null
            // destination sends a bare connect.
            if (this.NetworkDestination != null)
            {
                this.Outgoing.Setup = new Network.Logical.Data.RelaySetupData()
                {
                    NetworkDestination = this.NetworkDestination
                };
            }
            this.Trace(this.ShowVerbose, $"M3976-02: PROXY relay connect ...");
            this.Adapter.Dispatch(this.Outgoing);
            // The socket read starts right after the connect is dispatched, without waiting for
            // the relay to answer, so client bytes are read in parallel with the connect.
            this.QueueEvent(new SocketReadStartEvent(this));
        }

        /// <summary>
        /// Handles the relay connect Complete event.
        /// </summary>
        /// <param name="relay">The relay.</param>
        public bool RelayConnectComplete(RelayMessage relay)
        {
            this.Incoming = relay;
            this.Trace(this.ShowVerbose, $"M3976-04: PROXY relay connected to {this.Incoming.Sender} with {this.Incoming.Hop} hop(s).");
            // Relay reads can begin only now, because RelayInput depends on Incoming, which is
            // null until the connect reply arrives.
            this.QueueEvent(new RelayReadStartEvent(this));
            return true;
        }
        /// <summary>
        /// Signals _trueInput availability_.
        /// </summary>
        public void RelayInputAvailable()
        {
        }
        /// <summary>
        /// Starts a simulated posted socket read operation to the relay.
        /// </summary>
        public override void RelayReadStart(RelayReadStartEvent e)
        {
            byte[] buffer = null;
            Diagnostics.DebugVerifier.Assert(this._relayread == null);
            try
            {
                buffer = this.BP.Allocate(this.BufferSize, "U3977-08-forwarder-relay-read");
                this.Trace(this.ShowIO, $"R4053-18: PROXY R???> from [{this.RelayInput}] ...");
                this._relayread = this.RelayInput.BeginRead(buffer, 0, buffer.Length, ar => this.QueueEvent(new RelayReadCompleteEvent(this, ar)), buffer);
                // After a successful BeginRead the buffer belongs to the pending operation;
                // nulling the local keeps finally from releasing it, while a failed BeginRead
                // still releases it.
                buffer = null;
            }
            catch (Exception error)
            {
                this.QueueEvent(new SocketErrorEvent(this, error));
            }
            finally
            {
                this.BP.Release(buffer);
            }
        }
        /// <summary>
        /// Completes a simulated blocking read operation from the relay; converts to write on client socket.
        /// </summary>
        /// <param name="e">The relay read-complete event.</param>
        public override void RelayReadComplete(RelayReadCompleteEvent e)
        {
            int count;
            byte[] buffer = e.AR.AsyncState as byte[];
            Diagnostics.DebugVerifier.Assert(e.AR == this._relayread);
            try
            {
                this._relayread = null;
                count = this.RelayInput.EndRead(e.AR);
                this.Trace(this.ShowIO, $"R4053-18: PROXY R---> 0x{count:X4}");
                // A zero-length relay read means the relay stream has ended, so it is treated as
                // a closed connection instead of becoming a socket write.
                if (count > 0)
                {
                    this.QueueEvent(new SocketWriteStartEvent(this, buffer, count));
                    buffer = null;
                }
                else
                    throw new ConnectionClosedException("W4053-16: relay connection closed.");
            }
            catch (Exception error)
            {
                this.QueueEvent(new SocketErrorEvent(this, error));
            }
            finally
            {
                this.BP.Release(buffer);
            }
        }
        /// <summary>
        /// Relay write start.
        /// </summary>
        /// <param name="e"></param>
        public override void RelayWriteStart(RelayWriteStartEvent e)
        {
            int length = e.Count;
            byte[] buffer = e.Buffer;
            Diagnostics.DebugVerifier.Assert(this._relaywrite == null);
            Diagnostics.DebugVerifier.Assert(buffer != null);
            try
            {
                // The length is captured in the callback so the completion event knows how many
                // bytes were sent.
                this._relaywrite = this.RelayOutput.BeginWrite(buffer, 0, length, ar => this.QueueEvent(new RelayWriteCompleteEvent(this, ar, length)), buffer);
                // No catch sits here: if BeginWrite throws, finally releases the buffer and the
                // exception goes on to the event loop rather than becoming a SocketErrorEvent.
                buffer = null;
            }
            finally
            {
                this.BP.Release(buffer);
            }
        }
        /// <summary>
        /// Relay write complete.
        /// </summary>
        /// <param name="e"></param>
        public override void RelayWriteComplete(RelayWriteCompleteEvent e)
        {
            byte[] buffer = e.AR.AsyncState as byte[];
            Diagnostics.DebugVerifier.Assert(e.AR == this._relaywrite);
            Diagnostics.DebugVerifier.Assert(buffer != null);
            try
            {
                this._relaywrite = null;
                this.RelayOutput.EndWrite(e.AR);
                // The next socket read starts only after the relay write completes, giving one
                // socket-to-relay transfer in flight at a time.
                this.QueueEvent(new SocketReadStartEvent(this));
            }
            catch (Exception error)
            {
                this.QueueEvent(new SocketErrorEvent(this, error));
            }
            finally
            {
                this.BP.Release(buffer);
            }
        }
        /// <summary>
        /// Handles the relay close event.
        /// </summary>
        public void RelayClosed()
        {
            this.Trace(this.ShowVerbose, "M3976-05: PROXY relay terminated.");
            // The client is closed only while it is still connected, so a client that has already
            // dropped is left alone.
            if (this.Client.Connected)
            {
                this.Client.Close();
            }
        }
    }
}
