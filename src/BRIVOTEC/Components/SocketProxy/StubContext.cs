/*
 * Bridges one relay session to one TCP connection by pumping bytes both ways through queued
 * events. Once the socket connects, or an echo stream stands in when the incoming message has no
 * setup data, RelayStart sends the reply message and starts two loops: relay input is read and
 * written to the socket, and socket data is read and written to the relay output. Each async
 * callback only queues an event; its handler ends the operation and queues the next step, so each
 * direction has at most one chunk in flight. Pooled buffers travel inside the events and return to
 * the pool after their write or on failure.
 */
namespace BRIVOTEC.Components.SocketProxy
{
    #region using

    using Abstract;
    using Common.Buffering;
    using Diagnostics;
    using Infrastructure;
    using System.Net.Sockets;
    using Common;
    using Events;
    using Network.Exceptions;
    using Network.Logical;
    using Network.Logical.Data;
    using Network.Physical;
    using Network.Physical.Serialization;
    using System;

    using System.Collections.Generic;
    using System.IO;

    #endregion

    internal class StubContext:
        SocketProxyContext
    {
        // == shared ========================================

        private IAsyncResult _sendar = null;
        /// <summary>
        /// Pending async results for the socket write, socket read, relay read and relay write;
        /// each is set when its operation begins and cleared in the completion handler, so a
        /// non-null value means that operation is in flight.
        /// </summary>
        private IAsyncResult _readar = null;
        private IAsyncResult _relayread = null;
        private IAsyncResult _relaywrite = null;

        // -- state --

        private bool WasRelayStarted = false;
        /// <summary>
        /// WasRelayStarted decides how a socket error is reported; WasCompleted keeps
        /// RelayCompleted from queuing a second close.
        /// </summary>
        private bool WasCompleted = false;

        // ==================================================

        private const int SocketReadBufferSize = 0x1000; // 4 KB.


        // ====================


        public string Key { get; }

        /// <summary>
        /// Buffers taken from this pool are handed along inside each event and released by
        /// whichever handler finishes with them.
        /// </summary>
        private BufferPool BP => BufferPool.Instance;

        public RelayMessage Incoming { get; }

        /// <summary>
        /// Reply relay message built in the constructor, addressed back to the incoming sender with
        /// the same session and type.
        /// </summary>
        public RelayMessage Outgoing { get; }

        /// <summary>
        /// Callout store/forward wrapper (interface).
        /// </summary>
        public RelayStream Input => Incoming.Body;

        /// <summary>
        /// Receiver store/forward wrapper (interface).
        /// </summary>
        public RelayStream Output => Outgoing.Body;

        /// <summary>
        /// Setup is null when the incoming message carried no setup data; then the echo path runs
        /// and Socket is never created.
        /// </summary>
        protected RelaySetupData Setup { get; }

        protected TcpClient Socket { get; }

        protected bool SocketIsWriting => _sendar is object;

        /// <summary>
        /// Set once data can flow: the connected TcpClient's network stream, or the echo stream.
        /// </summary>
        protected Stream SocketStream { get; private set; }


        public StubContext(ISocketProxyService parent,
            string key, RelayMessage incoming) 
                : base(parent)
        {
            this.Incoming = incoming;
            this.Key = key;

            // Sender and recipient are swapped so the reply goes back to whoever opened the
            // session.
            this.Outgoing = new RelayMessage(null)
            {
                Sender = this.Incoming.Recipient,
                Recipient = this.Incoming.Sender,
                RequestTimestamp = this.Incoming.Timestamp,
                Session = this.Incoming.Session,
                Type = incoming.Type
            };

            var setup = this.Incoming.Setup;

            if (setup is object)
            {
                this.Setup = setup;

                this.Trace(ShowIO, $"M3976-21: STUB R~~~R to {setup.NetworkDestination.Quote()} ...");

                this.Socket = new TcpClient();

                // The connect itself happens in SocketConnectStart when this event is processed;
                // the constructor does no network I/O.
                this.QueueEvent(new SocketConnectStartEvent(this));
            }
            else
            {
                this.Warning(true, @"W5176-17: STUB context has no setup-data, using echo service.");
                this.Trace(ShowIO, $"M3976-21: STUB R~~~R echo");

                var echo = new EchoStream();

                // The notice is written before RelayStart, so it is already in the stream when the
                // first socket read is queued.
                echo.Write("W5176-17: ### missing destination, echo service here ###\r\n\r\n.".ToUTF8());

                this.SocketStream = echo;

                // With no connect to wait for, the relay starts at once.
                this.RelayStart();
            }
        }

        public override string ToString()
        {
            // One letter per pending operation, blank when idle; with a socket read and a relay
            // read pending this yields StubContext(r R ).
            var limages = $"{(_readar is null ? " " : "r")}{(_sendar is null ? " " : "s")}";
            var rimages = $"{(_relayread is null ? " " : "R")}{(_relaywrite is null ? " " : "S")}";

            return $"{GetType().Name}({limages}{rimages})";
        }

        /// <summary>
        /// Yields the relay input, the relay output and the socket stream in that order, skipping
        /// any that are null; on the echo path the third is the echo stream.
        /// </summary>
        public override IEnumerable<object> GetRelayStreams()
        {
            var relay = Input;

            if (relay is object)
            {
                yield return relay;
            }

            relay = Output;

            if (relay is object)
            {
                yield return relay;
            }

            var sock = SocketStream;

            if (sock is object)
            {
                yield return sock;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only the stream is disposed here; the TcpClient is closed in RelayClosed.
            SocketStream?.Dispose();

            base.Dispose(disposing);
        }

        #region event-handling

        #region socket-connect-event-handling

        public override void SocketConnectStart(SocketConnectStartEvent e)
        {
            try
            {
                Trace(ShowIO, $"R3976-08: STUB remote endpoint {Setup.NetworkDestination} ...");

                // NetworkDestination is read as host:port, so example.local:8080 connects to
                // example.local on port 8080; a value without a colon or with a non-numeric port
                // throws and is queued as a socket error.
                var dest = Setup.NetworkDestination.Split(':');

                var host = dest[0];
                var port = int.Parse(dest[1]);

                Socket.Client.ReceiveTimeout = 2 * 1000; // milliseconds.

                // The callback runs on an I/O thread and only queues the completion event, so
                // EndConnect runs during event processing.
                Socket.BeginConnect(
                    host, port,
                    (ar) => QueueEvent(new SocketConnectCompleteEvent(this, ar)),
                    null);
            }
            catch (Exception error)
            {
                QueueEvent(new SocketErrorEvent(this, error));
            }
        }

        public override void SocketConnectComplete(SocketConnectCompleteEvent e)
        {
            try
            {
                // EndConnect rethrows a failed connect; the catch turns it into a socket error,
                // and since the relay has not started, the sender gets a failure status.
                Socket.EndConnect(e.AR);

                Trace(ShowIO, $"M3976-09: STUB S+++S");

                SocketStream = Socket.GetStream();

                RelayStart();
            }
            catch (Exception error)
            {
                Warning(true, $"W4111-28: STUB socket connect failed: {error.Message}", error);

                QueueEvent(new SocketErrorEvent(this, error));
            }
        }

        #endregion
        #region socket-write-event-handling

        public override void SocketWriteStart(SocketWriteStartEvent e)
        {
            int bytes = e.Count;

            // Only one socket write may be pending; the relay-read loop asks for the next read
            // only after this write completes.
            DebugVerifier.Assert(_sendar == null);

            Trace(ShowIO, $"R3972-03: STUB <---S 0x{bytes:X4}");

            try
            {
                // The buffer is passed as AsyncState so SocketWriteComplete can recover and
                // release it.
                _sendar = SocketStream.BeginWrite(e.Buffer, 0, bytes,
                    (ar) => QueueEvent(new SocketWriteCompleteEvent(this, ar)), e.Buffer);
            }
            catch (Exception error)
            {
                // BeginWrite threw, so no completion will run to release the buffer; it is
                // returned here.
                BP.Release(e.Buffer);

                QueueEvent(new SocketErrorEvent(this, error));
            }
        }

        public override void SocketWriteComplete(SocketWriteCompleteEvent e)
        {
            var buffer = e.AR.AsyncState as byte[];

            DebugVerifier.Assert(e.AR == _sendar);
            DebugVerifier.Assert(buffer is object);

            try
            {
                // Cleared before EndWrite, so a failing EndWrite still leaves no write marked as
                // pending.
                _sendar = null;

                SocketStream.EndWrite(e.AR);

                // The next relay read starts only after this write ends, keeping the
                // relay-to-socket direction to one chunk.
                QueueEvent(new RelayReadStartEvent(this));
            }
            catch (Exception error)
            {
                QueueEvent(new SocketErrorEvent(this, error));
            }
            finally
            {
                // Released whether the write succeeded or failed.
                BP.Release(buffer);
            }
        }

        #endregion
        #region socket-read-event-handling

        public override void SocketReadStart(SocketReadStartEvent e)
        {
            // Runs only during event processing and with no socket read pending.
            DebugVerifier.Assert(Parent.IsProcessing);

            DebugVerifier.Assert(_readar == null);

            var buffer = BP.Allocate(SocketReadBufferSize, "U3976-22-stub-socket-read");

            Trace(ShowIO, $"R3971-01: STUB S???> from [{SocketStream?.ToString()}] ...");

            // The callback only queues the completion; the buffer rides as AsyncState for
            // SocketReadComplete.
            _readar = SocketStream.BeginRead(
                buffer, 0, buffer.Length,
                (ar) => QueueEvent(new SocketReadCompleteEvent(this, ar)),
                buffer);
        }

        public override void SocketReadComplete(SocketReadCompleteEvent e)
        {
            var buffer = e.AR.AsyncState as byte[];
            int bytes = 0;

            DebugVerifier.Assert(_readar == e.AR);
            DebugVerifier.Assert(buffer is object);

            try
            {
                _readar = null;

                bytes = SocketStream.EndRead(e.AR);

                Trace(ShowIO, $"M3976-14: STUB S---> 0x{bytes:X4}");

                // A positive count hands the buffer to the relay write, e.g. a 0x0200-byte read
                // queues a 512-byte write; clearing the local keeps the finally block from
                // releasing a buffer the queued event now owns.
                if (0 < bytes)
                {
                    QueueEvent(new RelayWriteStartEvent(this, buffer, bytes));

                    buffer = null;
                }
                else
                {
                    // Zero bytes means the remote end closed; throwing sends it down the same
                    // socket-error path as a failure.
                    throw new ConnectionClosedException(@"E3976-13: STUB socket closed.");
                }
            }
            catch (Exception error)
            {
                QueueEvent(new SocketErrorEvent(this, error));
            }
            finally
            {
                BP.Release(buffer);
            }
        }

        public override void SocketError(SocketErrorEvent e)
        {
            Trace(ShowIO, $"E3976-11: STUB S===S");

            // Before RelayStart the sender has not been sent the reply, so the failure goes back
            // as a transmission status on the incoming session; afterwards the relay is closed
            // instead.
            if (!WasRelayStarted)
            {
                this.Parent.Send(NetworkMessageFactory.CreateTransmissionStatusMessage(Parent.Adapter, Incoming, TransmissionStatusCode.UnspecifiedFailure, null, Incoming.Session));
            }
            else
            {
                QueueEvent(new RelayClosedEvent(this));
            }
        }

        #endregion
        #region relay-event-handling

        /// <summary>
        /// Sends the reply message first, marks the relay as started, then starts both loops:
        /// relay-to-socket through RelayReadStart and socket-to-relay through SocketReadStart.
        /// </summary>
        private void RelayStart()
        {
            Trace(ShowIO, $"M3971-11: STUB R+++R");

            Parent.Send(Outgoing);

            WasRelayStarted = true;

            QueueEvent(new RelayReadStartEvent(this));

            QueueEvent(new SocketReadStartEvent(this));
        }

        /// <summary>
        /// Flushes the outgoing relay body; unlike the RelayClosed event handler it does not close
        /// the socket.
        /// </summary>
        public void RelayClosed()
        {
            Outgoing.Body.Flush();
        }

        #region relay-read-event-handling

        public override void RelayReadStart(RelayReadStartEvent e)
        {
            byte[] buffer = null;

            // Only one relay read may be pending; the next one is requested after the socket write
            // of the previous chunk finishes.
            DebugVerifier.Assert(_relayread == null);
            DebugVerifier.Assert(Parent.IsProcessing);

            try
            {
                buffer = BP.Allocate(SocketReadBufferSize, "M4053-19-stub-relay-read");

                Trace(ShowIO, $"M4053-19: STUB R???> from [{(Input)?.ToString()}] ...");

                _relayread = Input.BeginRead(
                        buffer, 0, buffer.Length,
                        (ar) => QueueEvent(new RelayReadCompleteEvent(this, ar)),
                        buffer);

                // Ownership passes to the pending read; if BeginRead throws, the local still holds
                // the buffer, the finally block returns it, and the exception reaches the caller.
                buffer = null;
            }
            finally
            {
                BP.Release(buffer);
            }
        }

        public override void RelayReadComplete(RelayReadCompleteEvent e)
        {
            byte[] buffer = null;
            int bytes = 0;

            buffer = e.AR.AsyncState as byte[];

            DebugVerifier.Assert(_relayread == e.AR);
            DebugVerifier.Assert(buffer != null);

            try
            {
                _relayread = null;

                bytes = Input.EndRead(e.AR);

                Trace(ShowIO, $"R3971-01: STUB R---> 0x{bytes:X4}");

                // A positive count goes to the socket; zero means the relay input has ended, and
                // RelayCompleted closes the session.
                if (0 < bytes)
                {
                    QueueEvent(new SocketWriteStartEvent(this, buffer, bytes));

                    // The queued socket write now owns the buffer, so the finally block must not
                    // release it.
                    buffer = null;
                }
                else
                {
                    RelayCompleted();
                }
            }
            catch (Exception error)
            {
                QueueEvent(new SocketErrorEvent(this, error));
            }
            finally
            {
                BP.Release(buffer);
            }
        }

        #endregion
        #region relay-write-event-handling

        public override void RelayWriteStart(RelayWriteStartEvent e)
        {
            var bytes = e.Count;
            var buffer = e.Buffer;

            DebugVerifier.Assert(_relaywrite == null);
            DebugVerifier.Assert(buffer != null);

            try
            {
                Trace(ShowIO, $"R3971-01: STUB <???R");

                // The byte count is captured into the completion event so its trace can report the
                // amount written.
                _relaywrite = Output.BeginWrite(buffer, 0, bytes,
                    (ar) => QueueEvent(new RelayWriteCompleteEvent(this, ar, bytes)),
                    buffer);

                buffer = null;
            }
            finally
            {
                BP.Release(buffer);
            }
        }

        public override void RelayWriteComplete(RelayWriteCompleteEvent e)
        {
            var buffer = e.AR.AsyncState as byte[];

            DebugVerifier.Assert(buffer != null);
            DebugVerifier.Assert(_relaywrite == e.AR);

            try
            {
                _relaywrite = null;

                Output.EndWrite(e.AR);

                Trace(ShowIO, $"R3971-01: STUB <---R 0x{e.Count:X4}");

                // The next socket read starts only after this relay write ends, keeping the
                // socket-to-relay direction to one chunk.
                QueueEvent(new SocketReadStartEvent(this));
            }
            catch (Exception error)
            {
                QueueEvent(new SocketErrorEvent(this, error));
            }
            finally
            {
                BP.Release(buffer);
            }
        }

        #endregion

        public override void RelayClosed(RelayClosedEvent e)
        {
            // The null check covers the echo path, which never creates a TcpClient; both an ended
            // relay input and a socket error after relay start arrive here.
            Socket?.Close();
        }

        private void RelayCompleted()
        {
            // Guards against queuing RelayClosedEvent more than once.
            if (WasCompleted)
            {
                return;
            }

            WasCompleted = true;

            Trace(ShowIO, $"R3971-05: STUB R===R");

            QueueEvent(new RelayClosedEvent(this));
        }


        #endregion

        #endregion

    }
}
