/*
 * Implements the base layer of a POP3 client that runs as an event-driven state machine. The first
 * class declares the hooks a subclass must supply (active stream, command buffer, state setter,
 * content reads and event processors), along with logging helpers and every nested state, event
 * and interface type. The second class owns a Machine and forwards SetState, QueueEvent and
 * AddHandler to it, routes ReceiveEvent, SendEvent and ErrorEvent to the abstract processors, and
 * collects errors. Message retrieval runs in three steps: MessageCommand sends RETR, switches to
 * MessageContent and hands the caller a read stream, and MessageContent then serves one pending
 * read at a time from the command buffer until the content ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Communication.Client.POP3.Abstract;
using Communication.Client.POP3.Exceptions;
using Communication.Diagnostics;
using Common;

namespace Communication.Client.POP3.Implementation
{
    public abstract partial class Pop3Client00Abstract
        : IPop3ClientToStream, IDisposable
    {
        /// <summary>
        /// Standard port for POP3 over implicit TLS, where the connection starts encrypted.
        /// </summary>
        public const int DefaultPort = 995;
        public const double PromptTimeout = 5;
        /// <summary>
        /// TrySatisfy logs a warning for any content read whose buffer is smaller than this many
        /// bytes, e.g. a read of Count 100 triggers it.
        /// </summary>
        public const int MaximumLineLength = 126;
        /// <summary>
        /// When true, Machine logs every state transition even if event tracing is off.
        /// </summary>
        public bool ShowState = false;

        /// <summary>
        /// Gates TraceSend and TraceReceive, so command traffic is logged only while this trace
        /// flag is enabled.
        /// </summary>
        public bool ShowCommands { get { return ClassTrace.IsTraceEnabled(typeof(Pop3ClientCommandTraceFlag)); } }
        /// <summary>
        /// Enables the per-event log in Machine.OnAfterEventProcess and, together with ShowState,
        /// the state-transition log.
        /// </summary>
        public bool ShowEvents { get { return ClassTrace.IsTraceEnabled(typeof(Pop3ClientEventsTraceFlag)); } }

        /// <summary>
        /// In Pop3Client02Connect this is the plain network stream after connecting, and the SSL
        /// stream once a TLS handshake succeeds.
        /// </summary>
        protected abstract System.IO.Stream ActiveStream { get; }
        protected abstract CommandBuffer CB { get; } // access to command-buffer

        protected abstract Pop3Client Client { get; }

        /// <summary>
        /// Pop3Client01State implements this by forwarding to its Machine, which then calls
        /// OnStateChanged.
        /// </summary>
        protected abstract void SetState(StateBase snew);

        protected abstract void ReadBegin();

        protected abstract int ReadContent(
            Pop3ClientReadStream crs,
            byte[] buffer,
            int offset,
            int count
            );

        /// <summary>
        /// MessageContent.TrySatisfy calls this when a read arrives after the message content has
        /// ended.
        /// </summary>
        protected abstract void CommandComplete();

        protected abstract void ProcessSend(SendEvent e);

        protected abstract void ProcessWrite(WriteEvent e);

        protected abstract void ProcessReceive(ReceiveEvent e);
        protected abstract void ProcessError(ErrorEvent e);

        public abstract string HostName { get; set; }
        public abstract IEnumerable<Exception> Errors { get; }
        public abstract bool InitiallySecure { get; set; }
        public abstract bool IsSecure { get; }
        public abstract int Port { get; set; }
        public abstract TimerScheduler Scheduler { get; }

        /// <summary>
        /// Pads the client's ToString to 30 characters so the messages of different clients line up
        /// in the log.
        /// </summary>
        protected void Trace(string message)
        {
            Log.Debug("[{0}] {1}", ToString().PadRight(30), message);
        }

        protected void Warning(string message)
        {
            Log.Warning("[{0}] {1}", ToString().PadRight(30), message);
        }

        /// <summary>
        /// The &lt;==== arrow marks outgoing commands and ====&gt; in TraceReceive marks incoming
        /// lines; both are dropped unless ShowCommands is on.
        /// </summary>
        protected void TraceSend(string message)
        {
            if (!ShowCommands) return;
            Log.Debug("[{0}] <==== {1}", ToString().PadRight(30), message);
        }

        protected void TraceReceive(string message)
        {
            if (!ShowCommands) return;
            Log.Debug("[{0}] ====> {1}", ToString().PadRight(30), message);
        }

        /// <summary>
        /// Unlike TraceSend and TraceReceive, this is not gated by a trace flag.
        /// </summary>
        protected void TraceIO(string message)
        {
            Log.Network("{0}", message);
        }

        protected abstract void Dispose(bool disposing);
        /// <summary>
        /// In Pop3Client02Connect, Dispose(true) queues a CloseEvent and blocks until that event
        /// completes.
        /// </summary>
        public void Dispose() { Dispose(true); }

        /// <summary>
        /// Explicit interface implementation, so a read stream holding only IPop3ClientToStream can
        /// reach the protected ReadContent.
        /// </summary>
        int IPop3ClientToStream.ReadContent(
            Pop3ClientReadStream crs,
            byte[] buffer,
            int offset,
            int count
            )
        {
            return ReadContent(crs, buffer, offset, count);
        }

        // Abstract client state
        protected abstract class StateBase
        {
            /// <summary>
            /// Returning the type name makes state log lines show names such as ResolvingHost or
            /// Failed.
            /// </summary>
            public override string ToString()
            {
                return GetType().Name;
            }
        }

        protected abstract class Connecting : StateBase { }

        protected abstract class Authenticate
            : StateBase, IReceiveIndicator
        {
            /// <summary>
            /// Every authentication-phase state expects a server line unless a subclass overrides
            /// this.
            /// </summary>
            public virtual bool ExpectingData
            {
                get { return true; }
            }
        }

        // the command is expected to transition back to the
        // Ready state (when done).
        protected abstract class Command
            : StateBase, IReceiveData
        {
            /// <summary>
            /// The caller's waitable event: OnError completes it with the exception, and Finish
            /// completes it with null, which signals success.
            /// </summary>
            readonly Common.WaitableEvent _e;
            public Command(Common.WaitableEvent e)
            {
                _e = e;
            }

            public virtual bool ExpectingData { get { return false; } }

            public abstract string GetInitialCommand();

            // if returns true, more acks/nacks need
            // to be read from the server.
            public abstract bool OnSuccess(
                Pop3Client client,
                string line
                );

            public virtual void OnError(Exception ex)
            {
                _e.Complete(ex);
            }

            public virtual bool OnData(string line)
            {
                // Default multi-line handler: it ignores every line and returns true only on the
                // lone "." that ends a POP3 multi-line response.
                return ".".Equals(line);
            }

            public virtual void Finish()
            {
                _e.Complete(/*success*/null);
            }
        }

        protected class RequestCapabilities
            : Authenticate, IReceiveData
        {
            /// <summary>
            /// Receives each capability line; because it is a set, a line repeated by the server is
            /// stored once.
            /// </summary>
            public readonly HashSet<string> Items = new HashSet<string>();

            public bool OnData(string line)
            {
                // The "." terminator ends the list and is not stored.
                if (".".Equals(line))
                    return true;
                Items.Add(line);
                return false;
            }
        }

        protected class RequestSecuritySwitch
            : Authenticate
        { }

        protected class SecurityUpgrading
            : StateBase, ISupportSecuritySwitch
        { }

        protected class AuthenticateUser
            : Authenticate
        { }

        protected class AuthenticatePassword
            : Authenticate
        { }

        protected class ResolvingHost
            : Connecting
        { }

        protected class ConnectingSocket
            : Connecting
        {
            public readonly ConnectBeginEvent E;
            private int _index;

            public ConnectingSocket(ConnectBeginEvent e)
            {
                E = e;
            }

            /// <summary>
            /// Hands out the event's addresses in order and advances _index on each call; with two
            /// addresses the calls return IPs[0], then IPs[1], then false with a null result.
            /// </summary>
            public bool TryGetNextIP(out System.Net.IPAddress result)
            {
                if (_index < E.IPs.Length)
                    result = E.IPs[_index++];
                else
                    result = null;
                return result != null;
            }
        }

        protected class ConnectingSecurity
            : Connecting
        { }

        protected class Initial
            : StateBase
        { }

        protected class Connected
            : StateBase
        { }

        protected class ReadPrompt
            : StateBase, IReceiveIndicator
        {
            public bool ExpectingData { get { return true; } }
        }

        protected class SwitchSecurity
            : StateBase
        {
            /// <summary>
            /// The state that was active when a TLS upgrade started; ProcessSecurityComplete
            /// restores it after the handshake.
            /// </summary>
            public readonly StateBase Previous;
            public SwitchSecurity(StateBase previous)
            {
                Previous = previous;
            }
        }

        protected class Ready
            : StateBase, IReadyState
        {
            /// <summary>
            /// Ready and Failed both implement IReadyState, so a caller can detect an idle client
            /// by interface and read its Error, which is null for Ready.
            /// </summary>
            public Exception Error { get { return null; } }
        }

        protected class Failed
            : StateBase, IReadyState
        {
            readonly Exception _error;
            public Exception Error { get { return _error; } }

            public Failed(Exception error)
            {
                _error = error;
            }
        }

        protected class MessageCommand
            : Command
        {
            readonly GetMessageEvent _e;

            public override bool ExpectingData
            {
                get { return true; }
            }

            public MessageCommand(GetMessageEvent e)
                : base(e)
            {
                _e = e;
            }

            // the Ready-state and initial command for get-message
            public override string GetInitialCommand()
            {
                // For example, message index 3 produces "RETR 3".
                return "RETR " + _e.Index;
            }

            public override bool OnSuccess(Pop3Client client, string line)
            {
                // The stream is created and the state switched before the waiter completes, so the
                // caller receives a stream whose reads MessageContent already handles.
                var crs = new Pop3ClientReadStream(client);
                client.SetState(new MessageContent(client, this, crs));
                _e.Result = crs;
                _e.Complete(/*success*/null);
                // Returning false means no further acknowledgement lines are read for this
                // command.
                return false;
            }

            /// <summary>
            /// Left empty because OnSuccess already completed the event; the base Finish would
            /// complete it a second time.
            /// </summary>
            public override void Finish()
            {
            }
        }

        protected class MessageContent
            : StateBase, IReceiveIndicator
        {
            /// <summary>
            /// The only stream this state serves; reads from any other stream are rejected.
            /// </summary>
            Pop3ClientReadStream _crs;
            Pop3Client _client;
            ReadContentEvent _pending; // non-null when read requested
            /// <summary>
            /// Set once the command buffer reports the end of the message content; it never resets
            /// within this state.
            /// </summary>
            bool _done = false;

            /// <summary>
            /// Stays true until the content end has been read, so incoming data keeps being routed
            /// here.
            /// </summary>
            public bool ExpectingData { get { return !_done; } }

            public MessageContent(
                Pop3Client client,
                MessageCommand e,
                Pop3ClientReadStream crs
                )
            {
                _client = client;
                _crs = crs;
            }

            public void SatisfyReader(ReadContentEvent e)
            {
                // Guards against a stale stream left over from an earlier message.
                if (e.CRS != _crs)
                    throw new ArgumentException(
                        "E2586-02: POP3" +
                        " specified stream is no longer the current content stream.");
                // Only one read can be outstanding at a time.
                if (_pending != null)
                    throw new InvalidOperationException(
                        "E2586-03: POP3" +
                        " another read request is already pending.");
                _pending = e;
                TrySatisfy();
            }

            /// <summary>
            /// Completes the pending read as soon as it can; otherwise it leaves the read pending
            /// for a later call.
            /// </summary>
            public void TrySatisfy()
            {
                int len;
                ReadContentEvent complete = null;

                if (_pending != null)
                {
                    // After the end of content, the next read completes without setting Result, so
                    // it reports 0 bytes and the command is marked complete.
                    if (_done)
                    {
                        complete = _pending;
                        _pending = null;
                        _client.CommandComplete();
                    }
                    else
                    {
                        len = _pending.Count;

                        if (len < MaximumLineLength)
                            Log.Warning("W2586-07: POP3" +
                                " message content request buffer insufficient.");

                        // len goes in as the buffer space and comes back as the byte count copied;
                        // e.g. Count 4096 with 300 bytes available returns len 300 and _done
                        // false.
                        _done = _client.CB.ReadContent(
                            _pending.Buffer,
                            _pending.Offset,
                            ref len,
                            false
                            );

                        // If no bytes were copied and the content has not ended, the read stays
                        // pending.
                        if (_done || (len > 0))
                        {
                            complete = _pending;
                            _pending = null;
                            complete.Result = len;
                        }
                    }
                }

                // Completion happens only after _pending is cleared, so a continuation that issues
                // the next read does not hit the already-pending check.
                if (complete != null)
                    complete.Complete(/*success=*/null);
            }

            /// <summary>
            /// Fails the outstanding read, if any, with an exception and clears it so a new read
            /// can be requested.
            /// </summary>
            public void Cancel()
            {
                if (_pending != null)
                {
                    _pending.Complete(
                        new Exception("The request was cancelled."));
                    _pending = null;
                }
            }
        }

        protected class DeleteCommand
            : Command
        {
            readonly long _index;

            public override bool ExpectingData
            {
                // Expects server lines after DELE, unlike the Command default of false.
                get { return true; }
            }

            public DeleteCommand(DeleteMessageEvent e)
                : base(e)
            {
                _index = e.Index;
            }

            public override string GetInitialCommand()
            {
                return "DELE " + _index;
            }

            /// <summary>
            /// Returns true regardless of the line content.
            /// </summary>
            public override bool OnSuccess(Pop3Client client, string line)
            {
                return true;
            }
        }

        protected class Quitting
            : StateBase, IReceiveIndicator
        {
            public bool ExpectingData { get { return true; } }
        }

        protected class Closing
            : StateBase
        { }

        protected class Final
            : StateBase
        { }

        // Events processed by the client.
        protected abstract class Pop3ClientEvent
        {
            public override string ToString() => this.GetType().Name;
        }

        protected abstract class Pop3ClientWaitableEvent
            : WaitableEvent
        {
            /// <summary>
            /// Events with this base can be waited on; completing with null means success and
            /// completing with an exception means failure.
            /// </summary>
            public override string ToString() => this.GetType().Name;
        }

        protected abstract class AsyncResultEvent
            : Pop3ClientEvent
        {
            public readonly IAsyncResult AR;
            public AsyncResultEvent(IAsyncResult ar) { AR = ar; }
        }

        // indirect socket based high-level client calls
        protected abstract class MessageEvent
            : Pop3ClientWaitableEvent
        {
            public readonly long Index;
            public MessageEvent(long index)
            {
                Index = index;
            }
        }

        protected class ConnectEvent
            : Pop3ClientWaitableEvent
        { }

        /// <summary>
        /// Carries the candidate addresses; the single-address constructor wraps its address in a
        /// one-element array so ConnectingSocket iterates both cases the same way.
        /// </summary>
        protected class ConnectBeginEvent
            : Pop3ClientEvent
        {
            public readonly System.Net.IPAddress[] IPs;

            public ConnectBeginEvent(System.Net.IPAddress ip)
            {
                IPs = new System.Net.IPAddress[] { ip };
            }

            public ConnectBeginEvent(System.Net.IPAddress[] ips)
            {
                IPs = ips;
            }
        }

        protected class ConnectionReadyEvent
            : Pop3ClientEvent
        { }

        protected class WriteEvent
            : Pop3ClientEvent
        {
            public readonly byte[] Buffer;
            public readonly int Offset;
            public readonly int Count;

            public WriteEvent(byte[] buffer, int offset, int count)
            {
                Buffer = buffer;
                Offset = offset;
                Count = count;
            }
        }

        protected class WriteCompleteEvent
            : Pop3ClientEvent
        {
            public readonly IAsyncResult AR;

            public WriteCompleteEvent(IAsyncResult ar)
            {
                AR = ar;
            }
        }

        protected class ReceiveEvent
            : Pop3ClientEvent
        { }

        protected class ReadCompletedEvent
            : AsyncResultEvent
        {
            public ReadCompletedEvent(IAsyncResult ar)
                : base(ar)
            { }
        }

        protected class SendEvent
            : Pop3ClientEvent
        { }

        protected class GetHeadersEvent
            : Pop3ClientWaitableEvent
        {
            public long MessageCount; // from server, units of messages.
            public long TotalSize; // from server, units of octets.
            public IEnumerable<Pop3MessageHeader> Result;
        }

        protected class GetMessageEvent
            : MessageEvent
        {
            public System.IO.Stream Result;
            public GetMessageEvent(long index)
                : base(index) { }
        }

        protected class DeleteMessageEvent
            : MessageEvent
        {
            public DeleteMessageEvent(long index)
                : base(index) { }
        }

        protected class ReadContentEvent
            : Pop3ClientWaitableEvent
        {
            public readonly Pop3ClientReadStream CRS;
            public readonly byte[] Buffer;
            public readonly int Offset;
            public readonly int Count;
            public int Result; // out

            public ReadContentEvent(
                Pop3ClientReadStream crs,
                byte[] buffer,
                int offset,
                int count
                )
            {
                CRS = crs;
                Buffer = buffer;
                Offset = offset;
                Count = count;
            }
        }

        // Low-level communication events:
        // socket-based events and internal events.
        protected class CommandCompletedEvent
            : Pop3ClientEvent
        { }

        protected class QuitEvent
            : Pop3ClientWaitableEvent
        { }

        protected class ErrorEvent
            : Pop3ClientEvent
        {
            public readonly Exception Error;
            public ErrorEvent(Exception error) { Error = error; }
        }

        protected interface IReadyState
        {
            /// <summary>
            /// Null means the client is idle without error; non-null is the error that stopped it.
            /// </summary>
            Exception Error { get; }
        }

        protected interface IReceiveData
            : IReceiveIndicator
        {
            /// <summary>
            /// Called for each received line; returns true when the line ends the response.
            /// </summary>
            bool OnData(string line);
        }

        protected interface IReceiveIndicator
        {
            /// <summary>
            /// Tells the receive path whether the current state is waiting for server data.
            /// </summary>
            bool ExpectingData { get; }
        }
    }

    public abstract class Pop3Client01State
        : Pop3Client00Abstract
    {
        // Event loop and state.
        readonly Machine _machine;

        /// <summary>
        /// Gains the error of every processed ErrorEvent and is never cleared in this class;
        /// Pop3Client02Connect wraps it in the AggregateException it sends to connect waiters.
        /// </summary>
        readonly List<Exception> _errors;

        protected StateBase State { get { return _machine.State; } }

        protected override void SetState(StateBase snew)
        {
            _machine.SetState(snew);
        }

        /// <summary>
        /// Returns the same event so the caller can wait on it directly, as in QueueEvent(new
        /// CloseEvent()).Wait().
        /// </summary>
        protected T QueueEvent<T>(T e)
        {
            _machine.QueueEvent(e);
            return e;
        }

        protected void AddHandler<T>(Action<T> a)
        {
            _machine.AddHandler(a);
        }

        public override IEnumerable<Exception> Errors
        {
            get { return _errors; }
        }

        /// <summary>
        /// The machine starts in Initial, and these three registrations route events to the
        /// abstract processors.
        /// </summary>
        protected Pop3Client01State()
        {
            _errors = new List<Exception>();

            _machine = new Machine(this);
            
            AddHandler<ReceiveEvent>(ProcessReceive);
            AddHandler<SendEvent>(ProcessSend);
            AddHandler<ErrorEvent>(ProcessError);
        }

        protected override void ProcessError(ErrorEvent e)
        {
            Log.Error("[{0,-30}] error:\n{1}", this, Common.ExceptionExtensions.ToSummaryString(e.Error));

            _errors.Add(e.Error);

            // Once the client is Final or Failed, a later error is only logged and recorded, so
            // the first Failed state and its error are not replaced.
            if ((State is Pop3Client00Abstract.Final) || (State is Pop3Client00Abstract.Failed))
            {
                ReportUnhandledEvent(e);
            }
            else
            {
                SetState(new Failed(e.Error));
            }
        }

        protected void ReportUnhandledEvent(object e)
        {
            Log.Warning("[{0}] unhandled event [{1}] state [{2}].",
                this, e, State);
        }

        /// <summary>
        /// Throws when the machine's processing flag differs from the expectation; e.g.
        /// inside=false called from a handler reports "must not be in event-processing".
        /// </summary>
        protected void ValidateEventProcessing(bool inside)
        {
            if (_machine.IsProcessing != inside)
                throw new InvalidOperationException(
                    "[" + this + "] must" +
                    (inside ? "" : " not") +
                    " be in event-processing.");
        }

        protected class CloseEvent
            : Pop3ClientWaitableEvent
        { }

        class Machine
            : EventStateMachine<object, StateBase>
        {
            readonly Pop3Client01State _parent;

            public Machine(Pop3Client01State parent)
                : base(new Pop3Client00Abstract.Initial())
            {
                _parent = parent;
            }

            /// <summary>
            /// Runs the base transition first, then logs, then calls OnStateChanged, which is where
            /// subclasses react to entering a state.
            /// </summary>
            protected override void OnAfterStateChange(
                StateBase sold,
                StateBase snew
                )
            {
                base.OnAfterStateChange(sold, snew);
                if (_parent.ShowEvents || _parent.ShowState)
                    Log.Pimp("[{0,-30}] state [{1,-40}] ====> [{2}].",
                        _parent, sold, snew);
                _parent.OnStateChanged(sold, snew);
            }

            protected override void OnBeforeEventProcess(object e)
            {
                base.OnBeforeEventProcess(e);
            }

            /// <summary>
            /// Logs the state reached after each event when event tracing is on.
            /// </summary>
            protected override void OnAfterEventProcess(object e)
            {
                base.OnAfterEventProcess(e);
                if (_parent.ShowEvents)
                    Log.Debug("[{0,-30}] state [{1,-40}] ----- [{2}].",
                        _parent, State, e);
            }
        }

        // Cleanup a previously allocated resource.
        protected virtual void Cleanup()
        { }

        // Called after a new state is signaled at the client level
        protected virtual void OnStateChanged(StateBase sold, StateBase snew)
        { }
    }
}
