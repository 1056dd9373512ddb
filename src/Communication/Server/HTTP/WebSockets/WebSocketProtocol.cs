using Common;
using Common.Stateful;
using System;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Communication.Client.WebSocket;
using Communication.Client.WebSocket.Abstract;

namespace Communication.Server.HTTP.WebSockets
{
    /// <summary>
    /// Implements a socket protocol for WebSockets, wrapping the data in a <see cref="Stream"/> facade.
    /// </summary>
    public class WebSocketProtocol : Common.Stateful.StatefulStream
    {
        /// <summary>
        /// Create backed on the indicated context.
        /// </summary>
        public WebSocketProtocol(Abstract.IRawSocketContext context)
        {
            // The context supplies the socket, the ping timer and the session; every I/O step
            // below goes through it.
            Context = context;

            // Read buffer collects raw socket bytes until a whole frame header and payload are
            // present.
            BR = new WebSocketReadFrameBuffer();
            BW = new WebSocketWriteFrameBuffer(false);
            _framewaiters = new WaitableEventQueue<FrameWaitEvent>();

            // Each public operation is queued as an event and handled one at a time by these
            // handlers, so the fields below are only touched from the processing side.
            AddHandler<FrameWaitEvent>(ProcessFrameWait);
            AddHandler<ClientReadEvent>(ProcessRead);
            AddHandler<SocketReadComplete>(ProcessSocketRead);
            AddHandler<SocketCloseEvent>(ProcessSocketClose);

            AddHandler<WriteEvent>(ProcessWrite);
            AddHandler<FlushEvent>(ProcessFlush);
            AddHandler<CloseEvent>(ProcessClose);

            AddHandler<TimeoutEvent>(ProcessTimeout);
            AddHandler<ClosedEvent>(ProcessClosed);
            AddHandler<ErrorEvent>(ProcessError);
        }

        public event EventHandler Closed;

        /// <summary>
        /// The interval between keep-alive pings.
        /// </summary>
        protected double PingInterval = 9;

        private readonly WaitableEventQueue<FrameWaitEvent> _framewaiters;
        /// <summary>
        /// The single pending client read; non-null while a read is waiting for frame data.
        /// </summary>
        private ClientReadEvent _pread;
        /// <summary>
        /// Set while a socket read is outstanding so that only one low-level read runs at a time.
        /// </summary>
        private bool _lowread;

        /// <summary>
        /// Gets a value of TRUE if the stream supports reading.
        /// </summary>
        override public bool CanRead
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether the stream supports seeking.
        /// </summary>
        override public bool CanSeek
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether the stream supports writing.
        /// </summary>
        override public bool CanWrite
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the backing socket context.
        /// </summary>
        protected Abstract.IRawSocketContext Context { get; }

        /// <summary>
        /// Gets a value that uniquely identifies this object for diagnostic purposes.
        /// </summary>
        public int ID
        {
            get { return Context.ID; }
        }

        /// <summary>
        /// The length of the backing data stream, not supported.
        /// </summary>
        override public long Length
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// The position of the backing data stream, not supported.
        /// </summary>
        override public long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Buffer serving as the main data buffer for the reception of
        /// web-sockets frames and inner payload data from a network
        /// source.
        /// </summary>
        private WebSocketReadFrameBuffer BR { get; }

        /// <summary>
        /// Buffer for the construction of web-sockets frames and inner payload
        /// data before being transferred to the network.
        /// </summary>
        private WebSocketWriteFrameBuffer BW { get; }

        /// <summary>
        /// Get or sets the buffer send state.
        /// </summary>
        public bool IsBinary { get; set; }

        /// <summary>
        /// Reports the type name and ID value.
        /// </summary>
        public override string ToString()
            => GetType().Name + '(' + Context.ID + ')';

        protected bool Verbose
        {
            get { return ClassTrace.IsTraceEnabled(typeof(Communication.Diagnostics.WebSocketProtocolVerboseTraceFlag)); }
        }

        protected bool ShowLowIO
        {
            get { return ClassTrace.IsTraceEnabled(typeof(Communication.Diagnostics.WebSocketProtocolLowIOTraceFlag)); }
        }

        protected bool ShowIO
        {
            get { return ClassTrace.IsTraceEnabled(typeof(Communication.Diagnostics.WebSocketProtocolIOTraceFlag)); }
        }

        protected override bool ShowEvents
        {
            get { return base.ShowEvents || ClassTrace.IsTraceEnabled(typeof(Communication.Diagnostics.WebSocketProtocolEventsTraceFlag)); }
        }

        protected override bool ShowState
        {
            get { return base.ShowState || ClassTrace.IsTraceEnabled(typeof(Communication.Diagnostics.WebSocketProtocolStateTraceFlag)); }
        }

        private void Check(bool condition, string message = null)
        {
            if (!condition)
                throw new ApplicationException(message ?? "E4484-14: WS socket protocol CHECK.");
        }

        private void Trace(string message, params object[] data)
        {
            Trace(Verbose, message, data);
        }

        [Conditional("DEBUG")]
        private void TraceLowIO(string message, params object[] data)
        {
            Trace(ShowLowIO, message, data);
        }

        private void Trace(bool condition, string message, params object[] data)
        {
            if (condition)
                Common.Log.CreateDebug()
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
        }

        private void Warning(bool condition, string message, params object[] data)
        {
            if (condition)
                Common.Log.CreateWarning()
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
        }

        public Task<WebSocketFrameInfo> WaitForFrame()
        {
            // Completes when a frame is complete in the read buffer; the result carries its code
            // and payload length.
            return QueueEvent(new FrameWaitEvent()).Task;
        }

        /// <summary>
        /// Closes the web-socket.
        /// </summary>
        /// <param name="code">The reason code.</param>
        /// <param name="message">The reason message.</param>
        public void Close(int code, string message)
        {
            // Keeps the reason text short; the two-byte code plus the text go into one close
            // payload.
            if (120 < message.Length)
                message = message.Substring(0, 120);

            // compose the reason, send it and schedule the close
            using (var buffer = new MemoryStream())
            {
                // The close code is written big-endian, high byte first, e.g. 1000 becomes 0x03
                // 0xE8.
                buffer.WriteByte((byte)(code >> 8));
                buffer.WriteByte((byte)(code & 0xff));
                buffer.Write(Common.StringExtensions.ToUTF8(message));
                CloseIf(false, buffer.ToArray());
            }
        }

        /// <summary>
        /// Flushes the writings to the transport.
        /// </summary>
        public override void Flush()
        {
            // Blocks until the buffered data has been framed and written, and rethrows any write
            // error.
            QueueEvent(new FlushEvent()).WaitAndValidate();
        }

        public override Task FlushAsync(CancellationToken cancellationToken)
        {
            TaskCompletionSource<int> cps = new TaskCompletionSource<int>();
            var flush = new StatefulStream.FlushEvent();
            // The handler is attached before queuing so that an immediate completion still settles
            // the task.
            flush.OnComplete += (sender, args) =>
            {
                if (flush.Error != null)
                    cps.SetException(flush.Error);
                else
                    cps.SetResult(0);
            };
            flush = QueueEvent(flush);
            return cps.Task;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        override public void Close()
        {
            CloseIf(false, null);
        }

        override public int Read(byte[] buffer, int offset, int count)
        {
            // Blocks the caller until a frame supplies data or the frame ends.
            return QueueEvent(new ClientReadEvent(buffer, offset, count)).WaitAndValidate().Result;
        }

        override public IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            // Queue the user's request for asynchronous service and remember its AsyncResult
            // so notification can be made when the task completes. Return the 
            // AsyncResult to the caller.
            var SocketRequest = new ClientReadEvent(buffer, offset, count);
            SocketRequest.AsyncState = state;
            SocketRequest.OnComplete += ((sender, args) =>
            {
                callback?.Invoke(SocketRequest);
            });
            SocketRequest = QueueEvent(SocketRequest);
            return SocketRequest;
        }

        override public int EndRead(IAsyncResult ar)
        {
            // We only know how to handle our own asynchronous result. If this is not
            // the type we gave out as the state object, throw an exception.

            if (!(ar is ClientReadEvent e))
                throw new ArgumentException();

            // If the operation isn't done (yet), report it.

            if (!e.IsCompleted)
                throw new InvalidOperationException("E4908-01: operation incomplete.");

            // The operation completed. Extract the number of bytes returned from the operation's
            // result, and return this to the caller.
            return e.Result;
        }

        override public Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cat)
        {
            return Task.Factory.FromAsync(
                (Func<byte[], int, int, AsyncCallback, object, IAsyncResult>)BeginRead,
                (Func<IAsyncResult, int>)EndRead,
                buffer, offset, count, null);
        }

        override public void Write(byte[] buffer, int offset, int count)
        {
            // Only buffers the data; nothing reaches the network until a flush.
            QueueEvent(new WriteEvent(buffer, offset, count, true));
        }

        override public IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            // Queue the user's request for asynchronous service and remember its AsyncResult
            // so notification can be made when the task completes. Return the 
            // AsyncResult to the caller.
            var SocketRequest = new WriteEvent(buffer, offset, count, true);
            SocketRequest.AsyncState = state;
            SocketRequest.OnComplete += ((sender, args) =>
            {
                callback?.Invoke(SocketRequest);
            });
            SocketRequest = QueueEvent(SocketRequest);
            return SocketRequest;
        }

        override public void EndWrite(IAsyncResult ar)
        {
            if (ar is WriteEvent e)
                e.WaitAndValidate();
            else
                throw new ArgumentException();
        }

        override public Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            return Task.Factory.FromAsync(
                (Func<byte[], int, int, AsyncCallback, object, IAsyncResult>)BeginWrite,
                EndWrite, buffer, offset, count, null);
        }

        override protected void OnEnterState(StateBase snew)
        {
            base.OnEnterState(snew);

            // Entering Running starts the keep-alive pings; entering Closing raises Closed and
            // queues the step to Final.
            if (snew is Running)
            {
                SchedulePingTimer();
            }
            else if (snew is Closing)
            {
                Closed?.Invoke(this, null);
                QueueEvent(new ClosedEvent());
            }
        }

        override protected void OnExitState(StateBase sold)
        {
            base.OnExitState(sold);

            // Leaving Running stops the pings so no timeout event arrives in a later state.
            if (sold is Running)
            {
                // Clear the ping activity.
                Context.ClearTimeout(this);
            }
        }

        private void SchedulePingTimer()
        {
            // to be sent every PingInterval unless we are sending something else.
            Context.SetTimeout(this, PingInterval, () => QueueEvent(new TimeoutEvent()));

            // Extend the session until the timeout expires.
            Context.ExtendSession();
        }

        protected override void OnEnterFinal()
        {
            // Clear the timer to remove reference to this object.
            Context.ClearTimeout(this);
            // No frame arrives any more: a pending read ends with what it has, a frame wait
            // without a frame.
            if (_pread != null)
            {
                ClientReadEvent pending = _pread;
                _pread = null;
                DeferredCompletionWorker.Instance.QueueWork(() => pending.Complete());
            }
            _framewaiters.Requeue(u =>
            {
                u.Result = new WebSocketFrameInfo();
                u.Complete(null);
            });
            base.OnEnterFinal();
        }

        /// <summary>
        /// When a user request arrives, try to satisfy it with data from
        /// the current buffer, otherwise start a read operation that will
        /// allow it to be satisfied.
        /// </summary>
        private void ProcessRead(ClientReadEvent e)
        {
            // Complete the request locally, unless we initiated the asynchronous operation.
            bool suspend = false;
            Exception error = null;

            try
            {
                // The first read, write or frame wait moves the stream from Initial to Running.
                EnsureRunning();

                // A single outstanding read at a time is permitted.
                Check(_pread == null || _pread == e, "E4484-08: read operation already pending.");
                _pread = e;

                if (BR.IsFrameComplete)
                    suspend = TrySatisfyRead();
                else if (State is Final)
                    _pread = null;
                else
                {
                    ReadSocketStart();
                    suspend = true;
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            // Suspended reads are completed later by TrySatisfyRead; others complete here, off the
            // processing thread.
            if (!suspend)
                DeferredCompletionWorker.Instance.QueueWork(() => e.Complete(error));
        }

        private void ProcessSocketRead(SocketReadComplete e)
        {
            try
            {
                ReadSocketComplete(e);
            }
            catch (ObjectDisposedException)
            {
                // Was close after receiving a websocket close frame.
                QueueEvent(new ClosedEvent());
            }
            catch (Exception ex)
            {
                Warning(true, "W4486-13: web-socket reading error: " + ex.Message, ex);
                QueueEvent(new ErrorEvent(ex));
            }
        }

        private void ProcessWrite(WriteEvent e)
        {
            Exception write_error = null;

            try
            {
                EnsureRunning();
                BW.Write(e.Buffer, e.Offset, e.Count);
            }
            catch (Exception ex)
            {
                write_error = ex;
            }

            e.Complete(write_error);
        }

        private void ProcessFlush(FlushEvent e)
        {
            bool suspend = false;
            Exception exception = null;

            try
            {
                // An empty buffer completes the flush without sending a frame.
                if (0 < BW.Length)
                {
                    // A -- Obtain the buffer stage for transmission.

                    WebSocketCode code = (IsBinary ? WebSocketCode.Binary : WebSocketCode.Text);
                    ArraySegment<byte> tosend = BW.PrepareToSend(code);

                    // B -- Write the data to the network.
                    Trace(ShowIO, "M4559-02: <==== " + code.ToString() + " (" + tosend.Count + ") ...");
                    // When the write starts, the flush completes only when the write task
                    // finishes.
                    suspend = WriteSocket(tosend, e);
                }
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            if (!suspend)
                e.Complete(exception);
        }

        private void ProcessFrameWait(FrameWaitEvent e)
        {
            bool suspend = false;
            Exception failed = null;

            try
            {
                EnsureRunning();

                // A fully consumed frame is dropped so the wait looks for the next one.
                if (BR.IsFrameComplete && BR.IsAtEof)
                    BR.ClearFrame();

                // Handle the immediate frame available condition.
                if (BR.IsFrameComplete)
                {
                    WebSocketFrameInfo frame = new WebSocketFrameInfo();
                    frame.IsFrameAvailable = true;
                    frame.Code = BR.CurrentFrame.Code;
                    frame.PayloadLength = BR.CurrentFrame.PayloadLength;
                    e.Result = frame;
                }
                else if (State is Final)
                    e.Result = new WebSocketFrameInfo();
                else
                {
                    ReadSocketStart();
                    // The waiter is requeued by ReadFrameComplete once a data frame arrives.
                    suspend = _framewaiters.Enqueue(e);
                }
            }
            catch (Exception ex)
            {
                failed = ex;
            }

            if (!suspend)
                e.Complete(failed);
        }

        private void ProcessTimeout(TimeoutEvent e)
        {
            // Timeouts after leaving Running are reported rather than sending a ping.
            if (State is Running)
            {
                SendPing();
                SchedulePingTimer();
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessClose(CloseEvent e)
        {
            switch (State)
            {
                // Closing before any I/O goes straight to Final; a repeated close while Closing is
                // ignored.
                case Initial initial:
                    SendClose(e.Payload);
                    SetState(new Final());
                    break;
                case Running running:
                    SendClose(e.Payload);
                    SetState(new Closing());
                    break;
                case Closing q:
                    break;
                default:
                    ReportUnhandledEvent(e);
                    break;
            }
        }

        private void ProcessSocketClose(SocketCloseEvent e)
        {
            switch (State)
            {
                case Running r:
                    SetState(new Final());
                    break;
                default:
                    ReportUnhandledEvent(e);
                    break;
            }
        }

        private void ProcessClosed(ClosedEvent e)
        {
            switch (State)
            {
                case Closing q:
                    SetState(new Final());
                    break;
                default:
                    ReportUnhandledEvent(e);
                    break;
            }
        }

        private void ProcessError(ErrorEvent e)
        {
            Close();
        }

        private async void ReadSocketStart()
        {
            try
            {
                // Avoid multiple low-level reading actions.
                // This will not overlay with a pending ProcessFrameWaitFrame which is an asynchronous task
                // to read OUTSIDE of the protocol processing, hence we need to be protected inside this
                // one.
                if (!WasDisposed && !_lowread)
                {
                    _lowread = true;
                    var buffer = new byte[ 4096 ];
                    // A length of zero marks the end of the socket stream.
                    int length = await Context.Socket.ReadAsync(buffer, 0, buffer.Length);
                    TraceLowIO("M4486-02: WS ----> (" + length + ')', Common.HexDump.Convert(buffer, 0, length, 16));
                    // The result is handled as an event so buffer state changes only on the
                    // processing side.
                    QueueEvent(new SocketReadComplete(buffer, length));
                }
            }
            catch (ObjectDisposedException e)
            {
                if (!WasDisposed && Context.IsConnected)
                {
                    // LESSON: If we receive this exception, check to see that a prior operation
                    // is not being overlapped on the socket. For Example, while receiving an
                    // buffer that uses a non-blocking method, but also issues a send in the same
                    // thread as the receive.
                    QueueEvent(new ErrorEvent(e));
                }
                else
                {
                    // Was closed following receiving web-socket close frame.
                }
            }
            catch (Exception e)
            {
                QueueEvent(new ErrorEvent(e));
            }
        }

        private void ReadSocketComplete(SocketReadComplete e)
        {
            _lowread = false;
            // Zero or a negative length is end of stream; it is still fed to the buffer first.
            bool eof = (e.Length <= 0);

            // Feed the content to the web-socket frame reader.
            BR.Write(e.Buffer, 0, e.Length);

            if (BR.IsFrameComplete)
                ReadFrameComplete();

            // Each time we receive data, reinitiate the read to look for additional data.
            else if (!eof)
                ReadSocketStart();
            else
            {
                Trace(Verbose, "M4554-05: WS socket connection closed.");
                QueueEvent(new SocketCloseEvent());
            }
        }

        private void ReadFrameComplete()
        {
            // Determine when the lower read level should restart.
            bool restart = true;

            // Handle the next frame.
            WebSocketFrameHeader header = BR.CurrentFrame;
            var code = header.Code;
            Trace(ShowIO, "M4559-01: ====> " + code.ToString() + " (" + header.PayloadLength + ") ...");

            switch (code)
            {
                // Continuation or initial text buffer frames are returned to the buffer
                // consumer.
                case WebSocketCode.Binary:
                case WebSocketCode.Text:
                    // Determine if the user read can be satisfied.
                    if (_pread != null)
                        TrySatisfyRead();

                    // Notify all waiters that a frame is available.
                    _framewaiters.Requeue(u => QueueEvent(u));
                    // ...and return to the caller to prevent the read-restart.                    
                    restart = false;
                    break;

                // Receipt of Ping. Promptly reply with a pong and
                // restart the keep-alive timer.
                case WebSocketCode.Ping:
                    ReceivePing(BR.ReadContent());
                    break;

                // Receipt of Pong. Restart the keep-alive timer.
                case WebSocketCode.Pong:
                    BR.ReadContent();
                    SchedulePingTimer();
                    break;

                case WebSocketCode.Close:
                    // A received close frame closes this side too, unless it is already closing.
                    CloseIf(true, BR.ReadContent());
                    break;

                default:
                    Warning(true, "W4555-01: web-socket code " + code + " was ignored.");
                    break;
            }

            // Determine when to ignore the current frame,
            if (restart)
            {
                BR.ClearFrame();
                ReadSocketStart();
            }
        }

        private bool TrySatisfyRead()
        {
            ClientReadEvent e = _pread;
            Check(e != null);
            Check(BR.IsFrameComplete);

            bool frame_final = BR.CurrentFrame.IsFinal;
            // True when the frame's payload has been fully read out of the buffer.
            bool empty = BR.IsAtEof;

            // Check for data in the buffer we can send to the user.
            bool satisfy;
            if (!empty)
            {
                int read = BR.Read(e.Buffer, e.CurrentOffset, e.Remaining);
                Check(0 < read);
                Check(read <= e.Remaining);

                // Adjust work completed and still expected.
                e.CurrentOffset += read;
                e.Remaining -= read;
                e.Result += read;
                // The read completes after copying when the frame is final or the buffer is full;
                // otherwise it keeps collecting from later frames.
                satisfy = frame_final || e.Remaining == 0;
            }

            // Check for the indication that the frame has ended.
            else
            {
                if (frame_final)
                    satisfy = true;
                else
                    satisfy = false;
            }

            // Determine if there is work left to do.
            if (satisfy)
            {
                _pread = null;
                Task.Factory.StartNew(() => e.Complete());
            }
            else
            {
                // Clean out the current frame and requeue the pending read,
                // otherwise read more data from the socket.
                if (!(((WebSocketFrameBuffer)BR).Position > ((WebSocketFrameBuffer)BR).Length))
                {
                    BR.ClearFrame();
                    QueueEvent(e);
                }
                else
                    ReadSocketStart();
            }

            // Always suspends, so ProcessRead leaves completion to this path.
            return true;
        }

        private void ReceivePing(byte[] content)
        {
            // send back a copy of the same ping.

            var pong = (new byte[] {
                0x8A, (byte)(content?.Length ?? 0) }
                ).Concat(content);
            
            WriteSocket(new ArraySegment<byte>(pong), null);

            SchedulePingTimer();
        }

        private void SendClose(byte[] payload)
        {
            if (payload == null)
                return;

            // A control frame carries at most 125 payload bytes.
            int length = Math.Min(payload.Length, 125);
            var frame = (new byte[] {
                0x88, (byte)length }
                ).Concat(payload);

            WriteSocket(new ArraySegment<byte>(frame, 0, 2 + length), null);
        }

        private void SendPing()
        {
            var ping = new byte[]
            {
                137 /*0x89*/, 0
            };

            WriteSocket(new ArraySegment<byte>(ping), null);
        }

        private void EnsureRunning()
        {
            Check(IsProcessing);
            if (State is Initial)
            {
                // Set into the Running state to enable I/O events.
                SetState(new Running());
            }
        }

        /// <summary>
        /// Helper method starts the asynchronous write task and performs that ensures
        /// that any exception in the task is consumed to stay compatible with the TAP pattern.
        /// </summary>
        private bool WriteSocket(ArraySegment<byte> tosend, WaitableEvent e)
        {
            Stream stream;
            bool suspend = false;

            // The subsequent write must be completed, otherwise
            // no clue this must be continued until completed.

            if ((stream = Context.Socket) != null)
            {
                TraceLowIO("M4486-03: WS <---- (" + tosend.Count + ")", Common.HexDump.Convert(tosend.Array, tosend.Offset, tosend.Count, 16));

                // We issue async in a background worker, since we no longer
                // are looking for synchronous completion at this level.
                stream
                    .WriteAsync(tosend.Array, tosend.Offset, tosend.Count)
                    .ContinueWith(t =>
                    {
                        // Runs on a pool thread; with no waiting event an error is turned into an
                        // ErrorEvent.
                        WriteComplete(t, e);
                    });

                suspend = true;
            }
            else
            {
                QueueEvent(new ErrorEvent(new ApplicationException("W4554-18: socket unavailable.")));
            }

            return suspend;
        }

        private bool WriteComplete(Task t, WaitableEvent e)
        {
            if (e != null)
                e.Complete(t.Exception);
            else
            {
                if (t.Exception != null)
                    QueueEvent(new ErrorEvent(t.Exception));
            }

            return t.Exception != null;
        }

        private void CloseIf(bool wasreceived, byte[] payload)
        {
            // Only one close is queued; later requests in Closing or Final are dropped.
            if (!(State is Final) && !(State is Closing))
                QueueEvent(new CloseEvent(wasreceived, payload));
        }

        /// <summary>
        /// A running state is an active connection on which
        /// Ping and Pong are processed.
        /// </summary>
        private class Running : StateBase
        {
            public Running()
            {
            }
        }

        /// <summary>
        /// Started once a Close frame is received.
        /// </summary>
        private class CloseInitiate : StateBase
        {
            public CloseInitiate()
            {
            }
        }

        /// <summary>
        /// Established once the TCP close is received.
        /// </summary>
        private class Closing : StateBase
        {
            public Closing()
            {
            }
        }

        private class ClientReadEvent : ReadEvent
        {
            public ClientReadEvent(byte[] buffer, int offset, int count)
                : base(buffer, offset, count, true)
            {
                CurrentOffset = offset;
                Remaining = count;
            }

            public int CurrentOffset;
            /// <summary>
            /// Updated as each frame is copied in, so a read spanning several frames resumes at the
            /// right place.
            /// </summary>
            public int Remaining;
        }

        private class SocketReadComplete : EventBase
        {
            public SocketReadComplete(byte[] buffer, int result)
            {
                Buffer = buffer;
                Length = result;
            }

            public byte[] Buffer;
            public int Length;
        }

        private class SocketCloseEvent : EventBase
        {
            public SocketCloseEvent()
            {
            }
        }

        private class FrameWaitEvent : WaitableEventTask<WebSocketFrameInfo>
        {
            public override string ToString()
                => GetType().Name;
        }

        private class CloseEvent
        {
            public bool WasReceived { get; }
            public byte[] Payload { get; }

            public CloseEvent(bool wasreceived = false, byte[] payload = null)
            {
                WasReceived = wasreceived;
                Payload = payload;
            }

            public override string ToString()
                => GetType().Name;
        }

        private class TimeoutEvent : EventBase
        {
            public TimeoutEvent()
            {
            }
        }

        protected class ErrorEvent : StatefulStream.EventBase
        {
            public readonly Exception Error;

            public ErrorEvent(Exception ex)
            {
                Error = ex; 
            }

            public override string ToString()
                => base.ToString() + '(' + Error.GetType().Name + ')';
        }

        private class ClosedEvent : EventBase
        {
            public ClosedEvent()
            {
            }
        }
    }
}
