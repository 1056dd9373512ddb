/*
 * Runs one side of an authentication protocol as a locked state machine that goes from initial to
 * processing to completed, and the subclass starts it by calling SetProtocol from its constructor.
 * Callers pass messages through Process until the protocol terminal reports ready, at which point
 * SessionID is derived from the protocol secret. Complete then records the caller's session
 * identifier and session object and ends the exchange. The remote principal is resolved and cached
 * on first use after ready, and for an ECA server whose client asked for another name it is
 * resolved through an IDelegationCallback from the service provider. Session info is built on
 * demand and dropped at every state change.
 */
using Common;
using Security.Authentication;
using Security.Diagnostics;
using Security.ECAP;
using Security.Handles;
using Security.Interfaces;
using Security.Interfaces.Authentication;
using Security.Interfaces.KeyStores;
using System;
using System.Diagnostics;
using System.Threading;

namespace Security.Authentication
{
    internal abstract class AuthenticationContext : IAuthenticationContext2, IAuthenticationContextCredentials, IAuthenticationContextSession, IAuthenticationContextCompletion, IEncryptionKeySecret
    {
        private readonly IServiceProvider _sp;
        private readonly ISecurityPrincipal _local;
        /// <summary>
        /// Stored and exposed through Requestor only; nothing here reads it.
        /// </summary>
        private readonly object _requestor;

        /// <summary>
        /// Cache for the remote principal, filled by GetRemotePrincipal the first time it runs
        /// after the protocol is ready.
        /// </summary>
        private ISecurityPrincipal _remote;
        /// <summary>
        /// Cached session info, cleared by SetState so the next read picks up the current SessionID
        /// and Session.
        /// </summary>
        private AuthenticationSessionInfo _info;
        /// <summary>
        /// Serialises Process, Complete and SessionInfo reads so that state checks and updates
        /// happen together.
        /// </summary>
        private readonly object _lockobj = new object();

        /// <summary>
        /// The protocol exactly as passed to SetProtocol; Start, Process, GetResult("Secret") and
        /// GetService go through this object, which may be a serialization wrapper.
        /// </summary>
        private ISecurityProtocolTerminal _protocol;
        /// <summary>
        /// The unwrapped terminal (the wrapper's inner Terminal, or _protocol itself); Disposition
        /// and the remote principal are read from here.
        /// </summary>
        private ISecurityProtocolTerminal _terminal;

        /// <summary>
        /// Set only on the delegation path, to the peer that actually authenticated on behalf of
        /// the requested name.
        /// </summary>
        private ISecurityPrincipal _interactor;

        private State _state = State.initial;
        /// <summary>
        /// Shared by every context; the first context gets sequence 1, the next 2, and so on,
        /// giving each instance a number for its trace lines.
        /// </summary>
        private static int _seqseed;
        private int _sequence;

        protected abstract string DebugTag { get; }

        public ISecurityPrincipal Interactor => _interactor;

        public bool IsDelegated => Interactor != null;

        public bool IsDevice { get; private set; }

        /// <summary>
        /// False before SetProtocol has run, because a null Protocol makes the comparison fail.
        /// </summary>
        public bool IsReady => Protocol?.Disposition == SecurityProtocolDisposition.ready;

        public ISecurityPrincipal Local => _local;

        protected ISecurityProtocolTerminal Protocol => _terminal;

        /// <summary>
        /// Null until the protocol is ready.
        /// </summary>
        public ISecurityPrincipal Remote => GetRemotePrincipal();

        public object Requestor => _requestor;

        /// <summary>
        /// Read from the wrapper-level protocol; the cast throws if the "Secret" result is not a
        /// Key.
        /// </summary>
        public Key Secret => (Key)_protocol.GetResult("Secret");

        public AuthenticationContext(IServiceProvider sp, ISecurityPrincipal principal, object requestor)
        {
            _sp = sp;
            // The service provider may be null (the static factory overload passes null), but the
            // principal may not.
            _local = principal ?? throw new ArgumentNullException();
            _sequence = Interlocked.Increment(ref _seqseed);
            _requestor = requestor;
            Trace("constructor on [" + sp + "] as [" + principal + "].");
        }

        #region ClassTrace related methods

        public bool Verbose => ClassTrace.IsTraceEnabled(typeof(AuthenticationContextTraceFlag));

        public override string ToString()
        {
            // Shows the sequence number, then the remote name once ready, or the protocol
            // disposition before that.
            return DebugTag + "(" + new object[] { _sequence, IsReady ? Remote?.Name : Protocol?.Disposition.ToString() ?? ""}.ToSeparatorList() + ")";
        }

        protected void Trace(string message)
        {
            // The {0,-30} format left-aligns the context text in a 30-character column.
            if (Verbose) { Log.Debug("[{0,-30}] {1}", this, message); }
        }
        
        #endregion

        /// <summary>
        /// A null input starts the protocol and returns its first outgoing message; any other input
        /// is handed to the protocol as the peer's message. This throws unless the state is
        /// processing, so a context that completed in SetProtocol rejects every call.
        /// </summary>
        public byte[] Process(byte[] input)
        {
            byte[] output;

            lock (_lockobj)
            {
                if (_state != State.processing) throw new InvalidOperationException("E2631-03: authentication context state.");

                if (input == null)
                {
                    output = Start();
                }
                else
                {
                    output = ProcessOverride(input);
                }

                // Each step that leaves the protocol ready derives a provisional SessionID with a
                // null arbitrator, which Complete may later replace.
                if (Protocol.Disposition == SecurityProtocolDisposition.ready)
                {
                    SessionID = DeriveKey(null);
                }
            }

            return output;
        }

        /// <summary>
        /// Derives key material from the protocol secret through the local principal's secret key
        /// store, varied by the arbitrator bytes.
        /// </summary>
        public byte[] DeriveKey(byte[] arbitrator)
        {
            return _local.GetService<IKeyStoreSecret>().DeriveSessionKey(Secret, arbitrator);
        }


        /// <summary>
        /// A second call after completion only logs a warning and keeps the first values. A call
        /// before the protocol is ready throws.
        /// </summary>
        public void Complete(byte[] sessionidentifier, object session, bool acceptdevice)
        {
            lock (_lockobj)
            {
                if (_state == State.completed)
                {
                    Log.Warning("W2396-16: [{0}] call to [Complete] ignored, already.", this);
                    return;
                }
                else if (_state != State.processing || !IsReady)
                {
                    Log.Warning("W2396-17: [{0}] unexpected state {1}.", this, _state);
                    throw new InvalidOperationException("authentication context is not ready.");
                }

                // The identifier passed in here replaces the one Process derived.
                SessionID = sessionidentifier;
                Session = session;
                IsDevice = acceptdevice;
                // Moving to completed also clears the cached session info, so SessionInfo reflects
                // the values just set.
                SetState(State.completed);
            }
        }

        /// <summary>
        /// Returns the context itself when it implements the requested type, otherwise the
        /// unwrapped protocol terminal when that matches, and otherwise null.
        /// </summary>
        public virtual object GetService(Type type)
        {
            object service = null;

            if (type.IsAssignableFrom(GetType()))
            {
                service = this;
            }
            else if (_protocol != null)
            {
                var terminal = _protocol is Serialization.SerializationWrapper sw ? sw.Terminal : _protocol;
                if (type.IsAssignableFrom(terminal.GetType()))
                {
                    service = terminal;
                }
            }

            return service;
        }

        public byte[] SessionID { get; private set; }

        public object Session { get; private set; }

        /// <summary>
        /// Built under the lock and cached until the next state change.
        /// </summary>
        public AuthenticationSessionInfo SessionInfo
        {
            get
            {
                lock (_lockobj)
                {
                    return ValidateSessionInfo();
                }
            }
        }

        /// <summary>
        /// Uses the key store overload without an arbitrator.
        /// </summary>
        public byte[] GetSymmetricKey()
        {
            return _local.GetService<IKeyStoreSecret>().DeriveSessionKey(Secret);
        }

        /// <summary>
        /// May be called only while the state is initial. A protocol that is already ready goes
        /// straight to completed and skips processing.
        /// </summary>
        protected void SetProtocol(ISecurityProtocolTerminal protocol)
        {
            if (_state != State.initial)
            {
                throw new InvalidOperationException("E2269-02: authentication protocol was already set.");
            }

            _protocol = protocol;
            // The same unwrapping as GetService, so Protocol always reports the inner terminal.
            _terminal = _protocol is Serialization.SerializationWrapper sw ? sw.Terminal : _protocol;

            if (_protocol.Disposition == SecurityProtocolDisposition.ready)
            {
                SetState(State.completed);
                return;
            }

            SetState(State.processing);
        }

        /// <summary>
        /// Overridable hooks; whatever the protocol returns must be a byte array or the cast
        /// throws.
        /// </summary>
        protected virtual byte[] Start() { return (byte[])_protocol.Start(); }

        protected virtual byte[] ProcessOverride(byte[] m)
        {
            return (byte[])_protocol.Process(m);
        }

        /// <summary>
        /// Callers must hold _lockobj. The cache makes repeated reads between state changes return
        /// the same instance.
        /// </summary>
        private AuthenticationSessionInfo ValidateSessionInfo()
        {
            return _info ?? (_info = new AuthenticationSessionInfo()
            {
                IsAuthenticated = true,
                AuthenticationIdentification = SessionID,
                AuthenticationSession = Session,
                LocalIdentity = _local,
                RemoteIdentity = Remote,
                Context = this,
            });
        }

        private void InvalidateSessionInfo()
        {
            _info = null;
        }

        /// <summary>
        /// Setting the current state again does nothing, so the cached session info survives.
        /// </summary>
        private void SetState(State snew)
        {
            if (_state != snew)
            {
                _state = snew;
                if (_state == State.completed)
                {
                    // SessionID may still be null here, as when SetProtocol
                    // completes an accepted protocol.
                    Trace("completed session " + SessionID?.To7String() + (IsDevice ? " device" : null) + (IsDelegated ? " delegate " + Interactor?.Name.Quote() : null) + ".");
                }
                InvalidateSessionInfo();
            }
        }

        private ISecurityPrincipal GetRemotePrincipal()
        {
            return IsReady ? (_remote ?? (_remote = AcquireRemotePrincipal())) : null;
        }

        /// <summary>
        /// For an ECA server, the remote is the authenticated peer, or the delegated identity when
        /// a name was requested, and it is then status-checked if it supports
        /// IPrincipalValidationStatus; other protocols supply it through GetResult("Remote").
        /// </summary>
        private ISecurityPrincipal AcquireRemotePrincipal()
        {
            ISecurityPrincipal remote;
            if (Protocol is IECAProtocolServer server)
            {
                if (server.NameRequested != null) // client said he wanted to use a different name, thus delegation
                {
                    remote = AcquireOriginalPrincipalFromDelegation(server);
                }
                else
                {
                    remote = server.Remote;
                }

                (remote as IPrincipalValidationStatus)?.ValidateStatus();
            }
            else
            {
                remote = (ISecurityPrincipal)Protocol.GetResult("Remote");
            }

            return remote;
        }

        private ISecurityPrincipal AcquireOriginalPrincipalFromDelegation(IECAProtocolServer server)
        {
            // Delegation needs a service provider that offers IDelegationCallback; without one it
            // throws NotSupportedException.
            if (_sp == null || !_sp.TryGetService<IDelegationCallback>(out var callback)) throw new NotSupportedException("E2269-05: authentication delegation was not supported in this context.");

            Trace("acquiring delegation parameters ...");

            // The authenticated peer becomes the interactor, while the identity returned by the
            // callback becomes Remote.
            _interactor = server.Remote;

            var parameters = new DelegationValidationParameters()
            {
                Context = this,
                Interactor = _interactor,
                NameRequested = server.NameRequested,
                OriginalCredential = server.OriginalCredential ?? throw new ArgumentException("E2269-04: authentication delegation original credential was missing."),
            };

            Trace("invoke delegation validator ...");

            return callback.GetOriginalIdentity(parameters);
        }

        private enum State
        {
            /// <summary>
            /// States only move forward; SetState never returns to initial.
            /// </summary>
            initial = 0,
            processing,
            completed,
        }
    }

}
