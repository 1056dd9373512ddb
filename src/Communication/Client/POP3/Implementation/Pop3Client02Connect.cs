/*
 * Carries the client from Initial to Connected by resolving the host, opening a TCP connection
 * and, if InitiallySecure is set, running a TLS handshake, with each step driven by a queued
 * event. A ConnectEvent moves to ResolvingHost, and OnStateChanged then queues ResolveBeginEvent.
 * A literal IP or "localhost" skips DNS; otherwise DNS resolution runs and its result arrives as a
 * ConnectBeginEvent. The callbacks of the asynchronous DNS, connect and TLS calls only queue
 * events, so each End call runs inside event processing, and every failure becomes an ErrorEvent.
 * TLS can also be started later from a state that implements ISupportSecuritySwitch, after which
 * the client returns to that state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Common;
using Communication.Client.POP3.Exceptions;

namespace Communication.Client.POP3.Implementation
{

    public abstract class Pop3Client02Connect
        : Pop3Client01State
    {
        protected override System.IO.Stream ActiveStream { get { return _activestream; } }
        /// <summary>
        /// True only once a successful handshake has made the SSL stream the active stream.
        /// </summary>
        public override bool IsSecure { get { return _activestream != null && ReferenceEquals(_activestream, _securestream); } }

        readonly TcpClient _client;
        /// <summary>
        /// Holds the ConnectEvents still waiting for the connection outcome; entering Final
        /// completes them with an error.
        /// </summary>
        readonly Queue<WaitableEvent> _connectwaiters;

        /// <summary>
        /// The pending connect attempt; ConnectEnd ignores completions that do not match it.
        /// </summary>
        IAsyncResult _connect;
        NetworkStream _networkstream;
        SslStream _securestream;
        System.IO.Stream _activestream;

        protected Pop3Client02Connect()
        {
            _client = new TcpClient();
            _connectwaiters = new Queue<WaitableEvent>();

            AddHandler<ConnectEvent>(ProcessConnect);
            AddHandler<ResolveBeginEvent>(ProcessResolveBegin);
            AddHandler<ResolveCompleteEvent>(ProcessResolveComplete);
            AddHandler<ConnectBeginEvent>(ProcessConnectBegin);
            AddHandler<ConnectCompleteEvent>(ProcessConnectComplete);
            AddHandler<SecurityCompleteEvent>(ProcessSecurityComplete);
            AddHandler<SwitchToSecureEvent>(ProcessSwitchToSecure);
        }

        private void ProcessConnect(ConnectEvent e)
        {
            try
            {
                // Connecting is only allowed from Initial; in any other state the error goes to
                // the caller's event rather than being thrown into the machine.
                if (State is Initial)
                {
                    _connectwaiters.Enqueue(e);
                    SetState(new ResolvingHost());
                }
                else
                {
                    throw new InvalidOperationException(
                        "E2204-17: cannot connect in state [" +
                        State + "].");
                }
            }
            catch (Exception ex)
            {
                e.Complete(ex);
            }
        }

        private void ProcessResolveBegin(ResolveBeginEvent e)
        {
            if (State is ResolvingHost)
            {
                IPAddress ip;
                // For a literal address or "localhost" it skips DNS and queues ConnectBeginEvent
                // directly, still in ResolvingHost.
                if (!TryParseIPAddress(out ip))
                    ResolveBegin();
                else
                    QueueEvent(new ConnectBeginEvent(ip));
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessResolveComplete(ResolveCompleteEvent e)
        {
            if (State is ResolvingHost)
            {
                IPHostEntry entry;
                // On failure ResolveEnd has already queued an ErrorEvent, so nothing else is done
                // here.
                if (ResolveEnd(e.AR, out entry))
                    QueueEvent(new ConnectBeginEvent(entry.AddressList));
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessConnectBegin(ConnectBeginEvent e)
        {
            // Both the literal-address path and the DNS path arrive here while still in
            // ResolvingHost.
            if (State is ResolvingHost)
            {
                var connecting = new ConnectingSocket(e);
                SetState(connecting);
                ConnectBegin(connecting);
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessConnectComplete(ConnectCompleteEvent e)
        {
            if (State is ConnectingSocket)
            {
                // When ConnectEnd returns false, it has already queued an error or the completion
                // belonged to a stale attempt.
                if (ConnectEnd(e.AR))
                {
                    if (InitiallySecure)
                        QueueEvent(new SwitchToSecureEvent());
                    else
                        SetState(new Connected());
                }
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessSwitchToSecure(SwitchToSecureEvent e)
        {
            // Implicit TLS path, reached through InitiallySecure right after the TCP connect.
            if (State is ConnectingSocket)
            {
                SecurityBegin();
                SetState(new ConnectingSecurity());
            }
            else if (State is ISupportSecuritySwitch)
            {
                SecurityBegin();
                // The state passed in is read before SetState replaces it, so SwitchSecurity keeps
                // the state the upgrade started from.
                SetState(new SwitchSecurity(State));
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        private void ProcessSecurityComplete(SecurityCompleteEvent e)
        {
            if (State is ConnectingSecurity)
            {
                if (SecurityEnd(e.AR))
                {
                    _activestream = _securestream;
                    SetState(new Connected());
                }
            }
            else if (State is SwitchSecurity)
            {
                if (SecurityEnd(e.AR))
                {
                    _activestream = _securestream;
                    // Returns to the pre-upgrade state, and SecurityChangedEvent then announces
                    // the new stream.
                    SetState(((SwitchSecurity)State).Previous);
                    QueueEvent(new SecurityChangedEvent());
                }
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }

        protected override void OnStateChanged(StateBase sold, StateBase snew)
        {
            base.OnStateChanged(sold, snew);
            // Waiters still queued when the client reaches Final fail with all the errors
            // collected so far.
            if (snew is Pop3Client00Abstract.Final)
                CompleteConnectWaiters(
                    new AggregateException("Connection aborted.", Errors));
            // Entering ResolvingHost starts resolution automatically.
            if (snew is ResolvingHost)
                QueueEvent(new ResolveBeginEvent());
        }

        protected override void Dispose(bool disposing)
        {
            // Blocks until the CloseEvent completes.
            QueueEvent(new CloseEvent()).Wait();
        }

        protected override void Cleanup()
        {
            base.Cleanup();
            // Closes the TCP client and drops the network stream reference.
            _client.Close();
            _networkstream = null;
            Trace("client disconnected.");
        }

        /// <summary>
        /// Completes every queued waiter with the same result; null means success.
        /// </summary>
        protected void CompleteConnectWaiters(Exception error = null)
        {
            while (_connectwaiters.Any()) _connectwaiters.Dequeue().Complete(error);
        }

        private void ResolveBegin()
        {
            try
            {
                // An invalid name, or any exception from starting the lookup, becomes an
                // ErrorEvent instead of escaping the handler.
                if (!NameValidation.ValidateHostName(HostName))
                    throw new ArgumentException("The specified host-name is invalid.");
                Dns.BeginGetHostEntry(HostName, ResolveComplete, /*state*/null);
            }
            catch (Exception ex)
            {
                QueueEvent(new ErrorEvent(ex));
            }
        }

        /// <summary>
        /// Runs on the DNS callback and only queues an event, so Dns.EndGetHostEntry runs during
        /// event processing.
        /// </summary>
        private void ResolveComplete(IAsyncResult ar)
        {
            QueueEvent(new ResolveCompleteEvent(ar));
        }

        private bool ResolveEnd(IAsyncResult ar, out IPHostEntry entry)
        {
            entry = null;
            try
            {
                entry = Dns.EndGetHostEntry(ar);
            }
            catch (Exception ex)
            {
                QueueEvent(new ErrorEvent(ex));
            }
            return entry != null;
        }

        /// <summary>
        /// Each call uses the next address in the state's list; once the list is exhausted, the
        /// attempt fails with an ErrorEvent.
        /// </summary>
        private void ConnectBegin(ConnectingSocket state)
        {
            IPAddress ip;
            if (state.TryGetNextIP(out ip))
            {
                Log.Debug("[{0,-30}] connecting to {1} port {2} ...",
                    this, ip, Port);
                _connect = _client.BeginConnect(ip, Port, ConnectComplete, /*state*/null);
            }
            else
            {
                QueueEvent(new ErrorEvent(new Exception("E2204-15: out of available addresses.")));
            }
        }

        private void ConnectComplete(IAsyncResult ar)
        {
            QueueEvent(new ConnectCompleteEvent(ar));
        }

        private bool ConnectEnd(IAsyncResult ar)
        {
            bool success = false;
            if (ar == _connect)
            {
                _connect = null;
                try
                {
                    _client.EndConnect(ar);
                    // The network stream becomes the active stream immediately, so IsSecure stays
                    // false until a TLS handshake succeeds.
                    _networkstream = _client.GetStream();
                    _activestream = _networkstream;
                    success = true;
                }
                catch (Exception ex)
                {
                    // Wraps the socket exception in a Pop3ClientException before reporting it.
                    ex = new Pop3ClientException("E2204-18: POP3 connection error.", ex);
                    QueueEvent(new ErrorEvent(ex));
                }
            }
            return success;
        }

        private void SecurityBegin()
        {
            // leaveInnerStreamOpen is false, so disposing the SSL stream also closes the network
            // stream.
            _securestream = new SslStream(
                _networkstream,
                leaveInnerStreamOpen: false,
                userCertificateValidationCallback: ValidateRemoteCertificate
                );

            try
            {
                if (!NameValidation.ValidateHostName(HostName))
                    throw new ArgumentException(
                        "E2209-06: POP3 specified hostname is invalid.");

                Log.Success("[{0,-30}] TLS handshake start ...", this);
                _securestream.BeginAuthenticateAsClient(
                    HostName,
                    SecurityComplete,
                    /*state*/null);
            }
            catch (Exception ex)
            {
                QueueEvent(new ErrorEvent(ex));
            }
        }

        private bool ValidateRemoteCertificate(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors
            )
        {
            // Only a certificate with no policy errors is accepted; otherwise the subject and
            // errors are logged and the handshake fails, surfacing as an ErrorEvent from
            // SecurityEnd.
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;
            Warning("R2204-21: POP3 remote certificate [" +
                (certificate != null ? certificate.Subject : "") +
                "] rejected: " + sslPolicyErrors + ".");
            return false;
        }

        private void SecurityComplete(IAsyncResult ar)
        {
            QueueEvent(new SecurityCompleteEvent(ar));
        }

        /// <summary>
        /// Returns false after queuing the handshake exception as an ErrorEvent.
        /// </summary>
        private bool SecurityEnd(IAsyncResult ar)
        {
            try
            {
                _securestream.EndAuthenticateAsClient(ar);
                Log.Success("[{0,-30}] TLS handshake completed.", this);
                return true;
            }
            catch (Exception ex)
            {
                QueueEvent(new ErrorEvent(ex));
                return false;
            }
        }

        // returns whether the server IP can be precalculated. `localhost`
        // is a special use case for a bypass of HostName resolution should
        // localhost fail to resolve.
        private bool TryParseIPAddress(out IPAddress result)
        {
            if ("localhost".Equals(HostName)) // bypass resolution for localhost
                result = System.Net.IPAddress.Loopback;
            else
            {
                IPAddress ip;
                // Any literal IPv4 or IPv6 address also skips DNS; a host name yields false.
                if (IPAddress.TryParse(HostName, out ip))
                    result = ip;
                else
                    result = null;
            }
            return result != null;
        }

        // Events processed by the client.
        private class ConnectCompleteEvent
            : Pop3ClientEvent
        {
            public readonly IAsyncResult AR;
            public ConnectCompleteEvent(IAsyncResult ar) { AR = ar; }
        }

        private class ResolveBeginEvent
            : Pop3ClientEvent
        { }

        private class ResolveCompleteEvent
            : AsyncResultEvent
        {
            public ResolveCompleteEvent(IAsyncResult ar)
                : base(ar)
            { }
        }

        // this event will cause SSL negotiation on the socket (if
        //   the state allows it)
        protected class SwitchToSecureEvent
            : Pop3ClientEvent
        { }

        private class SecurityCompleteEvent
            : AsyncResultEvent
        {
            public SecurityCompleteEvent(IAsyncResult ar)
                : base(ar)
            { }
        }

        protected class SecurityChangedEvent
            : Pop3ClientEvent
        { }

        protected class ConnectionClosedEvent
        { }
    }
}
