/*
 * Runs one authentication handshake between two network addresses as a state machine, where
 * waiting, transacting and disposal become queued events handled by the Process methods. A client
 * session starts when the first waiter arrives: leaving Initial for ClientPending dispatches an
 * opening request, and each response fed through Transact yields a follow-up message until the
 * protocol returns no data. A responder session starts when Transact receives a request, which
 * moves it to HostPending and answers from the protocol. Once the protocol completes, a queued
 * ProtocolCompletedEvent moves the session to Ready or Failed, which releases the queued waiters,
 * and disposal moves it to Final.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

using Common;
using Common.Stateful;
using Common.Statistics;

using BRIVOTEC.Network;
using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Physical.Serialization;
using BRIVOTEC.Security.Abstract;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Security
{
    internal partial class CubeNetAuthenticationSession : StatefulObject, IAuthenticationSession, IAuthenticationProtocolHost, Abstract.ICertificateKeyMap
    {
        /// <summary>
        /// Set only when the protocol completes without error, from the protocol's remote
        /// credential; null before that.
        /// </summary>
        public CubeNetCertificate Certificate { get; private set; }
        public NetworkAddress Destination { get; }
        public Exception Error => (State as Failed)?.Error;
        public bool IsAuthenticated => State is Ready;
        public bool IsFailed => State is Failed;
        /// <summary>
        /// A session that has not started yet also counts as pending.
        /// </summary>
        public bool IsPending => State is Initial || State is Pending;
        public bool IsResponder { get; }
        public DateTime LastChangeTime { get; private set; }
        protected IAuthenticationManager Manager { get; }
        public IMessageProtection MessageProtection => _messageprotection.Value;
        public NetworkAddress Origin { get; }
        public IAuthenticationProtocol Protocol => _protocol.Value;
        /// <summary>
        /// Derived once from the protocol with a fixed tweak on first read, then cached.
        /// </summary>
        public byte[] SessionIdentifier => _sessionidentifier.Value;

        /// <summary>
        /// Guards the check-and-set in Report, which changes state directly instead of through a
        /// queued event.
        /// </summary>
        protected readonly Object _syncroot = new object();
        /// <summary>
        /// The protocol factory is not called here; the protocol, the identifier and the message
        /// protection are all built lazily on first use.
        /// </summary>
        public CubeNetAuthenticationSession(IAuthenticationManager manager, bool isresponder, Func<IAuthenticationProtocolHost, IAuthenticationProtocol> protocolfactory, NetworkAddress origin, NetworkAddress destination)
        {
            _id = ObjectNumberFactory.GetNextID();

            Destination = destination;
            IsResponder = isresponder;
            Manager = manager;
            Origin = origin;

            // The factory receives this session as its protocol host.
            _protocol = new Lazy<IAuthenticationProtocol>(() => protocolfactory(this));
            _sessionidentifier = new Lazy<byte[]>(ValidateSessionIdentifier);
            // Each session gets its own sequence counters.
            _messageprotection = new Lazy<IMessageProtection>(() => new MessageProtectionHelper());
            _completionwaiters = new WaitableEventQueue<WaiterEvent>();

            AddHandler<WaiterEvent>(ProcessWaiter);
            AddHandler<TransactEvent>(ProcessTransact);
            AddHandler<ProtocolCompletedEvent>(ProcessProtocolCompleted);
            AddHandler<DisposeEvent>(ProcessDispose);
        }

        private bool Verbose => ClassTrace.IsTraceEnabled(typeof(CubeNetAuthenticationSession));

        public override string ToString() => $"{GetType().Name}({_id})";
        public string ToDebugString() => $"S2({Origin}{(IsResponder ? "<=" : "=>")}{Destination})";
        private byte[] ValidateSessionIdentifier() => Protocol.DeriveSessionKey("session-identifier".ToUTF8());

        /// <summary>
        /// Teardown is queued rather than done here, so it goes through ProcessDispose and the
        /// Final state like the other operations.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            QueueEvent(new DisposeEvent());
        }

        /// <summary>
        /// The task completes with the message set by ProcessTransact, or with the exception that
        /// ProcessTransact caught.
        /// </summary>
        public Task<Message> Transact(Message input)
        {
            return QueueEvent(new TransactEvent(input)).Task;
        }

        public byte[] DeriveSessionKey(byte[] tweak = null)
        {
            return Protocol.DeriveSessionKey(tweak);
        }

        /// <summary>
        /// On a session still in Initial this also starts the client handshake; the task finishes
        /// when the session reaches Ready, Failed or Final.
        /// </summary>
        public Task EnqueueWaiter()
        {
            return QueueEvent(new WaiterEvent()).Task;
        }

        /// <summary>
        /// A transmission or service error fails the session only while it is pending; in any other
        /// state it has no effect.
        /// </summary>
        public SessionResponseStatus Report(Exception error)
        {
            lock (_syncroot)
            {
                if (!(State is Pending))
                    return SessionResponseStatus.NoEffect;

                SetState(new Failed(error));
            }
            // Entering Failed has already released the waiters with this error through
            // OnEnterState.
            return SessionResponseStatus.Abort;
        }

        #region overrides

        /// <summary>
        /// Side effects of each state: ClientPending sends the opening request, Ready and Failed
        /// conclude the session, and Final fails any waiters still queued with
        /// ObjectDisposedException; HostPending has none here.
        /// </summary>
        protected override void OnEnterState(StateBase snew)
        {
            base.OnEnterState(snew);

            switch (snew)
            {
                case ClientPending cp:
                    // Starting a client handshake sends its opening request at once through the
                    // manager's adapter.
                    Manager.Adapter.Dispatch(CreateAuthenticationRequest());
                    break;

                case Ready r:
                    OnEnterConclusiveState(null);
                    break;

                default:
                    if (State is Failed f)
                        OnEnterConclusiveState(f.Error);
                    else if (State is Final)
                        _completionwaiters.Complete(new ObjectDisposedException(nameof(CubeNetAuthenticationSession)));

                    break;
            }
        }
        /// <summary>
        /// Leaving Initial starts the performance measurement unless the session goes straight to
        /// Final, so Ready and Failed, which are reached only from a pending state, find _perfe
        /// already set.
        /// </summary>
        protected override void OnExitState(StateBase sold)
        {
            base.OnExitState(sold);

            switch (sold)
            {
                case Initial i:
                    if (!(State is Final))
                        _perfe = new PerformanceEvent(new[] { "CUBE.Network.Authentication.Session" });

                    break;
            }
        }

        /// <summary>
        /// InitiateHost checks the LastChangeTime stamped here before it restarts a finished
        /// responder session.
        /// </summary>
        private void OnEnterConclusiveState(Exception error)
        {
            LastChangeTime = DateTime.UtcNow;

            // The error key has to be added before the event is disposed.
            if (error != null)
                _perfe.AddEventKey("CUBE.Network.Authentication.Session.Error");

            _perfe.Dispose();

            this.Trace(Verbose, error != null ? LogSeverity.Error : LogSeverity.Information, $"R5198-07: authentication session {(error == null ? "successful" : "failed")}.", error);
            // A null error completes the queued waiters as successful.
            _completionwaiters.Complete(error);
        }
        #endregion
        #region events

        /// <summary>
        /// Waiters on a pending session are queued until it concludes; on Ready they finish at
        /// once, on Failed at once with its error, and in any other state with an
        /// InvalidOperationException.
        /// </summary>
        private void ProcessWaiter(WaiterEvent e)
        {
            var wqueued = false;
            Exception res = null;

            try
            {
                // Only a session still in Initial is started as a client; waiters on responder or
                // finished sessions are handled by the state below.
                if (State is Initial)
                    InitiateClient();

                switch (State)
                {
                    case Pending p:
                        wqueued = _completionwaiters.Enqueue(e);
                        break;

                    case Ready r:
                        break;

                    case Failed f:
                        res = f.Error;
                        break;

                    default:
                        throw new InvalidOperationException($"E5192-04: cannot wait in state [{State}].");
                }
            }
            catch (Exception x)
            {
                res = x;
            }

            // A waiter that the queue did not take is completed here, with null on success or with
            // the error found above.
            if (!wqueued)
                e.Complete(res);
        }
        /// <summary>
        /// Input that is not a RelayMessage is ignored and completes without error. Exceptions go
        /// to this transaction's task only; this handler never moves the session to Failed.
        /// </summary>
        private void ProcessTransact(TransactEvent e)
        {
            Exception error = null;

            try
            {
                if (e.Parameters is RelayMessage raq)
                    if (raq.IsRequest)
                    {
                        InitiateHost();
                        e.Result = AcceptAuthRequest(raq);
                    }
                    else
                    {
                        if (State is ClientPending cp)
                            e.Result = AcceptAuthResponse(raq);
                        else
                            throw new InvalidOperationException($"E5194-03: cannot accept authentication response in state [{State}].");
                    }
            }
            catch (Exception x)
            {
                error = x;
            }

            e.Complete(error);
        }
        /// <summary>
        /// Only a pending session reacts: a protocol error moves it to Failed, otherwise it keeps
        /// the remote credential and becomes Ready. In any other state, for example after Report
        /// has already failed it, the event is reported as unhandled.
        /// </summary>
        private void ProcessProtocolCompleted(ProtocolCompletedEvent e)
        {
            switch (State)
            {
                case Pending p:
                    if (Protocol.Error is Exception pe)
                        SetState(new Failed(pe));
                    else
                    {
                        Certificate = Protocol.RemoteCredential;
                        SetState(new Ready());
                    }
                    break;

                default:
                    ReportUnhandledEvent(e);
                    break;
            }
        }
        /// <summary>
        /// A second disposal is reported as unhandled instead of entering Final again.
        /// </summary>
        private void ProcessDispose(DisposeEvent e)
        {
            if (State is Final)
                ReportUnhandledEvent(e);
            else
                SetState(new Final());
        }
        #endregion
        #region initiate

        /// <summary>
        /// Does nothing while ClientPending; a session that is responding, finished or disposed
        /// cannot become a client.
        /// </summary>
        private void InitiateClient()
        {
            switch (State)
            {
                case Initial i:
                    SetState(new ClientPending());
                    break;

                case ClientPending cp:
                    break;

                default:
                    throw new InvalidOperationException($"E5194-02: cannot initiate client session in state [{State}].");
            }
        }
        /// <summary>
        /// A Ready session may restart as responder only after more than 5 seconds have passed
        /// since it concluded. If it concluded at t=0 s, a request at t=4 s throws E5194-01 and one
        /// at t=6 s moves it back to HostPending. Failed and Final sessions never restart.
        /// </summary>
        private void InitiateHost()
        {
            switch (State)
            {
                case Initial i:
                    SetState(new HostPending());
                    break;

                case Ready r when LastChangeTime.AddSeconds(5) < DateTime.UtcNow:
                    SetState(new HostPending());
                    break;

                case HostPending hp:
                    break;

                default:
                    throw new InvalidOperationException($"E5194-01: cannot initiate host session in state [{State}].");
            }
        }
        #endregion
        #region eventhandling

        /// <summary>
        /// Addressed from Origin to Destination, carrying what the protocol produces when it is
        /// given no input.
        /// </summary>
        private Message CreateAuthenticationRequest()
        {
            var msg = new RelayMessage((RelayStream)null)
            {
                Type = new MessageType(MessageKind.AuthenticationRequest),
                Recipient = Destination,
                Sender = Origin,
                AuthenticationData = Protocol.Transact(null)
            };

            ((System.IO.Stream)msg.Body).Flush();
            return msg;
        }
        /// <summary>
        /// Replies to the sender with the same message type and echoes the request timestamp.
        /// Missing authentication data throws before the protocol is used.
        /// </summary>
        private RelayMessage AcceptAuthRequest(RelayMessage authreq)
        {
            byte[] data;

            if ((data = authreq.AuthenticationData) == null)
                throw new AuthenticationException("E5204-08: authentication data required.");

            var msg = new RelayMessage((RelayStream)null)
            {
                Type = authreq.Type,
                AuthenticationData = Protocol.Transact(data),
                Sender = authreq.Recipient,
                Recipient = authreq.Sender,
                Timestamp = UniqueTimeSource.GetUniqueTime(),
                RequestTimestamp = authreq.Timestamp
            };

            ((System.IO.Stream)msg.Body).Flush();

            // Completion is queued rather than applied, so the reply is returned before the
            // session changes state.
            if (Protocol.IsCompleted)
                QueueEvent(new ProtocolCompletedEvent());

            return msg;
        }
        /// <summary>
        /// While the protocol still produces data, this returns the next message to the responder.
        /// A null result means the handshake finished on this side, so it returns null and queues
        /// completion.
        /// </summary>
        private Message AcceptAuthResponse(RelayMessage authres)
        {
            RelayMessage msg = null;
            DateTime reqts = authres.RequestTimestamp;

            if (Protocol.Transact(authres.AuthenticationData) is byte[] data)
            {
                msg = new RelayMessage((RelayStream)null)
                {
                    Type = authres.Type,
                    Sender = authres.Recipient,
                    Recipient = authres.Sender,
                    Timestamp = UniqueTimeSource.GetUniqueTime(),
                    AuthenticationData = data
                };

                ((System.IO.Stream)msg.Body).Flush();
            }
            else
                QueueEvent(new ProtocolCompletedEvent());

            return msg;
        }
        #endregion
        #region classes

        /// <summary>
        /// A shared base, so that checks such as IsPending and Report cover both roles.
        /// </summary>
        protected abstract class Pending : StateBase
        {
        }

        protected class ClientPending : Pending
        {
        }

        protected class HostPending : Pending
        {
        }

        /// <summary>
        /// Keeps the error that ended the session and the UTC time it happened.
        /// </summary>
        protected class Failed : StateBase
        {
            public Exception Error { get; }
            public DateTime TimeEntered { get; }

            public Failed(Exception error)
            {
                Error = error;
                TimeEntered = DateTime.UtcNow;
            }
        }

        protected class Ready : StateBase
        {
        }

        /// <summary>
        /// Backs the task returned by EnqueueWaiter.
        /// </summary>
        protected class WaiterEvent : WaitableEventTaskBase<int>
        {
        }

        protected class TransactEvent : WaitableEventTaskBase<Message, Message>
        {
            public TransactEvent(Message parameters) : base(parameters)
            {
            }
        }

        protected class ProtocolCompletedEvent : EventBase
        {
        }

        protected class DisposeEvent : EventBase
        {
        }

        #endregion
        private readonly Lazy<IAuthenticationProtocol> _protocol;
        private readonly Lazy<IMessageProtection> _messageprotection;
        private readonly Lazy<byte[]> _sessionidentifier;
        /// <summary>
        /// Holds waiters while the session is pending; they are completed together when it
        /// concludes or is disposed.
        /// </summary>
        private readonly WaitableEventQueue<WaiterEvent> _completionwaiters;

        /// <summary>
        /// Created on leaving Initial and disposed when the session concludes.
        /// </summary>
        private PerformanceEvent _perfe;
        /// <summary>
        /// Only used to name the session in ToString.
        /// </summary>
        private Int32 _id;
    }
}
