/*
 * Runs the connection phase of an SMTP client state machine. A Connect request parks its caller;
 * then resolving the host, choosing an address, connecting the socket and the optional TLS upgrade
 * each run in a handler for a queued event. The Begin/End calls on Dns, TcpClient and SslStream
 * finish in callbacks that only queue a completion event, so the End call and any state change
 * happen in the event handler. Most handlers check the current state first and report events that
 * arrive in the wrong state. Shared fields hold the resolved address list, a cursor into it, the
 * chosen endpoint, and the plain, secure and active streams.
 */
namespace Communication.Client.SMTP.Implementation
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Security.Cryptography.X509Certificates;
    using Common;

    /// <summary>
    /// Layer that resolves the host, tries its addresses in turn, opens the TCP socket and can
    /// upgrade the stream to TLS.
    /// </summary>
    public abstract class SmtpClient02Connect : SmtpClient01State
    {
        /// <summary>
        /// This is the plain network stream after the socket connects and the SslStream after a
        /// successful handshake; it is null before the socket connects.
        /// </summary>
        protected Stream ActiveStream { get => _activestream; }
        /// <summary>
        /// True only after the TLS handshake succeeds and the secure stream replaces the plain one.
        /// </summary>
        public override bool IsSecure { get => _activestream == _securestream; }
        /// <summary>
        /// Null until a TLS upgrade has been started.
        /// </summary>
        public X509Certificate RemoteCertificate { get => _securestream?.RemoteCertificate; }

        /// <summary>
        /// Registers one handler for each event this layer consumes; ConnectionReadyEvent and
        /// SecurityEnabledEvent are queued here but not handled by this layer.
        /// </summary>
        protected SmtpClient02Connect()
        {
            AddHandler<ConnectEvent>(ProcessConnect);
            AddHandler<ResolveBeginEvent>(ProcessResolveBegin);
            AddHandler<ResolveCompleteEvent>(ProcessResolveComplete);
            AddHandler<SelectNextAddressEvent>(ProcessSelectNextAddress);
            AddHandler<ConnectBeginEvent>(ProcessConnectBegin);
            AddHandler<ConnectCompleteEvent>(ProcessConnectComplete);
            AddHandler<SwitchToSecureEvent>(ProcessSwitchToSecure);
            AddHandler<SecurityCompleteEvent>(ProcessSecurityComplete);
            AddHandler<DisconnectEvent>(ProcessDisconnect);
        }

        /// <summary>
        /// Completes the ConnectEvents parked in _connectwaiters, passing ex as the failure or null
        /// for success.
        /// </summary>
        protected void CompleteConnectWaiter(Exception ex = null) => _connectwaiters.Complete(ex);
        protected override void OnStateChanged(StateBase sold, StateBase snew)
        {
            base.OnStateChanged(sold, snew);
            // Entering a state queues the event that starts its work, so each step runs in a later
            // machine cycle rather than inside SetState.
            if (snew is ResolvingHost) QueueEvent(new ResolveBeginEvent());
            if (snew is Connected) QueueEvent(new ConnectionReadyEvent());
            if (snew is Closing) QueueEvent(new DisconnectEvent());
            // Any terminal or failed state releases pending Connect callers with an exception and
            // closes the streams.
            if (snew is Final || snew is Failed || snew is TerminatingAbnormally)
            {
                // Connect callers not yet completed receive this exception, which carries the
                // collected Errors.
                CompleteConnectWaiter(new SmtpConnectException($"E3099-07: SMTP connection to {$"{HostName}:{Port}".Quote()} aborted.", Errors));
                Cleanup();
            }
        }

        private void ProcessConnect(ConnectEvent e)
        {
            Exception exout = null;
            var completelater = false;
            try
            {
                // Only a fresh client can connect; a second Connect while connecting or connected
                // fails at once through the catch below.
                if (State is Initial)
                {
                    // The ConnectEvent is completed later, either when the connection is ready or,
                    // with an error, when the machine ends.
                    _connectwaiters.Enqueue(e);
                    SetState(new ResolvingHost());
                    completelater = true;
                }
                else
                {
                    throw new InvalidOperationException("E2365-04: SMTP client was already connected.");
                }
            }
            catch (Exception ex) { exout = new SmtpClientException($"E2157-45: SMTP client connection to {$"{HostName}:{Port}".Quote()} failed.", ex); }
            // Completing here covers only the rejected case; an accepted event stays parked in
            // _connectwaiters.
            if (!completelater) e.Complete(exout);
        }
        private void ProcessResolveBegin(ResolveBeginEvent e)
        {
            if (State is ResolvingHost)
            {
                // A literal IP address skips DNS and connects directly to the parsed endpoint.
                if (!TryParseIPAddress())
                {
                    // ResolveBegin either starts the asynchronous DNS lookup or queues an
                    // ErrorEvent; the state stays ResolvingHost until ResolveCompleteEvent
                    // arrives.
                    ResolveBegin();
                }
                else
                {
                    // No SelectNextAddressEvent is needed because _ep is already set from the
                    // parsed literal; if this connect fails, _dnsentry is null, so
                    // ProcessSelectNextAddress queues the error at once.
                    SetState(new ConnectingSocket());
                    QueueEvent(new ConnectBeginEvent());
                }
            }
        }
        private void ProcessResolveComplete(ResolveCompleteEvent e)
        {
            if (State is ResolvingHost)
            {
                // On a DNS failure ResolveEnd has already queued an ErrorEvent, so nothing more is
                // done here.
                if (ResolveEnd(e.AR))
                {
                    SetState(new ConnectingSocket());
                    // _nextaddress starts at zero, so the search begins at the head of the list.
                    QueueEvent(new SelectNextAddressEvent());
                }
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }
        /// <summary>
        /// Walks the DNS address list from the last position and picks the next IPv4 address; other
        /// families are skipped. When the list runs out, the connect fails.
        /// </summary>
        private void ProcessSelectNextAddress(SelectNextAddressEvent e)
        {
            IPAddress ipa;
            var complete = false;
            // For a list [IPv6, IPv4 A, IPv4 B], the first pass reads indexes 0 and 1 and stops at
            // A with _nextaddress = 2; after A fails, the next pass picks B; a third pass finds
            // the list exhausted.
            while (!complete && _dnsentry != null && (_nextaddress < _dnsentry.AddressList.Length))
            {
                ipa = _dnsentry.AddressList[_nextaddress++];
                if (ipa.AddressFamily == AddressFamily.InterNetwork)
                {
                    Status($"M2213-05: SMTP client connect {$"{ipa}:{Port}".Quote()} [{this}] ...");
                    _ep = new IPEndPoint(ipa, Port);
                    QueueEvent(new ConnectBeginEvent());
                    complete = true;
                }
            }
            if (!complete)
            {
                // _connecterror holds the exception of the last failed socket attempt, or null if
                // no IPv4 address was ever tried.
                QueueEvent(new ErrorEvent(new SmtpClientException($"E2251-35: SMTP client unable to connect to any of the DNS addresses.", _connecterror)));
            }
        }

        private void ProcessConnectBegin(ConnectBeginEvent e)
        {
            if (State is ConnectingSocket)
            {
                // ConnectBegin uses _ep, set either by TryParseIPAddress or by
                // ProcessSelectNextAddress.
                ConnectBegin();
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
                if (!ConnectEnd(e.AR))
                {
                    // A failed attempt moves on to the next DNS address instead of failing the
                    // whole connect.
                    QueueEvent(new SelectNextAddressEvent());
                }
                else
                {
                    // Entering Connected makes OnStateChanged queue ConnectionReadyEvent.
                    SetState(new Connected());
                }
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }
        /// <summary>
        /// Final makes OnStateChanged complete the waiters with an error and close the streams,
        /// whatever the state was before.
        /// </summary>
        private void ProcessDisconnect(DisconnectEvent e) => SetState(new Final());
        private void ProcessSecurityComplete(SecurityCompleteEvent e)
        {
            // On failure SecurityEnd has already queued an ErrorEvent, and _activestream stays on
            // the plain stream.
            if (SecurityEnd(e.AR))
            {
                // Later reads and writes go through the TLS stream once the handshake has passed.
                _activestream = _securestream;
                QueueEvent(new SecurityEnabledEvent());
            }
        }
        private void ProcessSwitchToSecure(SwitchToSecureEvent e)
        {
            // Only the first request starts a handshake; once _securestream exists, further
            // requests are reported as unhandled.
            if (_securestream == null)
            {
                SecurityBegin();
            }
            else
            {
                ReportUnhandledEvent(e);
            }
        }
        protected override void ProcessConnectionClosed(ConnectionClosedEvent e)
        {
            // A close in Final is ignored, in Failed it is reported as unhandled, and in any other
            // state it becomes an ErrorEvent.
            if (State is Failed)
            {
                ReportUnhandledEvent(e);
            }
            else if (State is Final)
            { //ignore
            }
            else
            {
                QueueEvent(new ErrorEvent(new Exception("E2209-05: connection was closed.")));
            }
        }

        private void ResolveBegin()
        {
            try
            {
                // "localhost" is allowed even when it fails the host-name check.
                if (!HostName.ValidateHostName() && HostName != "localhost") { throw new ArgumentException($"E2214-01: SMTP client hostname {HostName.Quote()} was not accepted."); }
                Status($"M2214-03: SMTP client resolve host {HostName.Quote()} [{this}] ...");
                // ResolveComplete only queues the result, so ProcessResolveComplete calls
                // EndGetHostEntry in the handler.
                Dns.BeginGetHostEntry(HostName, ResolveComplete, null);
            }
            catch (Exception ex) { QueueEvent(new ErrorEvent(ex)); }
        }
        private void ResolveComplete(IAsyncResult ar) => QueueEvent(new ResolveCompleteEvent(ar));
        private bool ResolveEnd(IAsyncResult ar)
        {
            try
            {
                // EndGetHostEntry throws on a failed lookup; the catch turns that into a queued
                // ErrorEvent.
                _dnsentry = Dns.EndGetHostEntry(ar);
                return true;
            }
            catch (Exception ex) { QueueEvent(new ErrorEvent(ex)); return false; }
        }

        private void ConnectBegin()
        {
            try
            {
                // The single _client is shared, so each retry from ProcessSelectNextAddress calls
                // BeginConnect on it again.
                _client.BeginConnect(_ep.Address, _ep.Port, ConnectComplete, null);
            }
            catch (Exception ex) { QueueEvent(new ErrorEvent(ex)); }
        }
        private void ConnectComplete(IAsyncResult ar) => QueueEvent(new ConnectCompleteEvent(ar));
        private bool ConnectEnd(IAsyncResult ar)
        {
            try
            {
                _client.EndConnect(ar);
                // The stream is taken only after EndConnect succeeds; a failure is kept in
                // _connecterror rather than queued as an error, so the next address can be tried.
                _networkstream = _client.GetStream();
                _activestream = _networkstream;
                return true;
            }
            catch (Exception ex) { _connecterror = ex; return false; }
        }

        private void SecurityBegin()
        {
            // The upgrade wraps the already connected network stream, with certificate checks done
            // by ValidateServerCertificate.
            _securestream = new SslStream(_networkstream, false, ValidateServerCertificate);
            try
            {
                // The name passed to the TLS handshake must be a valid host name or an IP literal.
                if (!HostName.ValidateHostName())
                {
                    // An IP literal fails the host-name check but is still passed to the handshake
                    // as the target name.
                    if (!IPAddress.TryParse(HostName, out var ipa))
                        throw new ArgumentException($"E2412-16: SMTP client specified hostname {HostName.Quote()} is invalid.");
                }
                _securestream.BeginAuthenticateAsClient(HostName, SecurityComplete, null);
            }
            catch (Exception ex) { QueueEvent(new ErrorEvent(ex)); }
        }
        private void SecurityComplete(IAsyncResult ar) => QueueEvent(new SecurityCompleteEvent(ar));
        private bool SecurityEnd(IAsyncResult ar)
        {
            try
            {
                _securestream.EndAuthenticateAsClient(ar);
                // CheckServerCertificate runs after the handshake, and an exception from it is
                // caught below like a handshake failure.
                CheckServerCertificate(_securestream.RemoteCertificate);
                return true;
            }
            catch (Exception ex) { QueueEvent(new ErrorEvent(ex)); return false; }
        }
        private bool ValidateServerCertificate(Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (errors != SslPolicyErrors.None)
            {
                // The null-conditional chain logs null for the hash and subject when no
                // certificate is given.
                Log.CreateDebug().WithHeader($"R2204-23: SMTP client reject certificate [{certificate?.GetCertHash().ToHex()}] errors [{errors}]:").WithData(certificate?.Subject).Submit();
            }
            // Any policy error rejects the certificate, and the handshake then fails.
            return errors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Disconnecting goes through the queue, so the move to Final and the cleanup happen in a
        /// handler.
        /// </summary>
        protected void Disconnect() => QueueEvent(new DisconnectEvent());
        private Boolean TryParseIPAddress()
        {
            if (IPAddress.TryParse(HostName, out var ipa))
            {
                _ep = new IPEndPoint(ipa, Port);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Closes the secure stream first, then the network stream beneath it; either may be null
        /// if the machine ended before they were created.
        /// </summary>
        private void Cleanup()
        {
            _securestream?.Close();
            _networkstream?.Close();
        }

        /// <summary>
        /// Created with the instance and shared by every connect attempt.
        /// </summary>
        private readonly TcpClient _client = new TcpClient();
        /// <summary>
        /// Holds the ConnectEvents waiting for the connection to be ready or for the machine to
        /// end.
        /// </summary>
        private readonly WaitableEventQueue<ConnectEvent> _connectwaiters = new WaitableEventQueue<ConnectEvent>();
        private IPEndPoint _ep;
        private NetworkStream _networkstream;
        private SslStream _securestream;
        private Stream _activestream;
        private IPHostEntry _dnsentry;
        /// <summary>
        /// Cursor into _dnsentry.AddressList; it only advances, so each address is tried at most
        /// once.
        /// </summary>
        private int _nextaddress;
        private Exception _connecterror;

        /// <summary>
        /// Completion events carry the IAsyncResult from the callback, so the matching End call
        /// runs in the handler.
        /// </summary>
        private class ResolveCompleteEvent : AsyncResultEvent
        {
            public ResolveCompleteEvent(IAsyncResult ar) : base(ar) { }
        }
        private class SelectNextAddressEvent : SmtpClientEvent { }
        private class ConnectBeginEvent : SmtpClientEvent { }

        private class ConnectCompleteEvent : AsyncResultEvent
        {
            public ConnectCompleteEvent(IAsyncResult ar) : base(ar) { }
        }
        private class SecurityCompleteEvent : AsyncResultEvent
        {
            public SecurityCompleteEvent(IAsyncResult ar) : base(ar) { }
        }
        private class DisconnectEvent : SmtpClientEvent { }
    }

}
