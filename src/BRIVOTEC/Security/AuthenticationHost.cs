using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using BRIVOTEC.Consensus;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Security.Abstract;
using BRIVOTEC.Security.Data;
using BRIVOTEC.Security.P4759;
using DRATAVEL;
using Common;
using Common.Stateful;
using DRATAVEL.Converters;
using Serialization.BER;
using DRATAVEL.Data;
using DRATAVEL.Security;

namespace BRIVOTEC.Security
{
    /// <summary>
    /// The stateful authentication node of a network node.
    /// </summary>
    internal class AuthenticationHost : StatefulObject, IAuthenticationProtocolHost, ICertificateKeyMap, IContingentTicketProvider
    {
        /// <summary>
        /// Indexes the session entries.
        /// </summary>
        private readonly Dictionary<string, SessionEntry>  _sessions;

        /// <summary>
        /// Indexes the ticket entries.
        /// </summary>
        private readonly Dictionary<byte[], TicketEntry> _tickets;

        /// <summary>
        /// The lazily evaluated host certificate
        /// </summary>
        private readonly Lazy<X509Certificate2> _hostcertificate;

        /// <summary>
        /// Indexes the token entries.
        /// </summary>
        private readonly Dictionary<byte[], TicketEntry> _tokens;

        /// <summary>
        /// The lazily evaluated ticket provider.
        /// </summary>
        private readonly Lazy<IContingentTicketProvider> _ticketprovider;

        /// <summary>
        /// The certificate belonging to the host.
        /// </summary>
        protected X509Certificate2 HostCertificate => _hostcertificate.Value;

        /// <summary>
        /// Gets the object mapping between keys and certificates.
        /// </summary>
        public X509CertificateKeyMap CertMap { get; }

        /// <summary>
        /// Gets the parent node.
        /// </summary>
        protected IConsensusNode Node { get; }

        /// <summary>
        /// Gets the ticket provider.
        /// </summary>
        protected IContingentTicketProvider TicketProvider => _ticketprovider.Value;

        /// <summary>
        /// Creates a node authentication for the specified network host.
        /// </summary>
        /// <param name="node">The host network node.</param>
        public AuthenticationHost(IConsensusNode node)
        {
            /// Save the parent node.
            Node = node;

            /// Create the certificate key map
            CertMap = new X509CertificateKeyMap();

            /// Create the session index.
            _sessions = new Dictionary<string, SessionEntry>();

            /// create the certificate
            _hostcertificate = new Lazy<X509Certificate2>(ValidateHostCertificate);

            /// Create the ticket index
            _tickets = new Dictionary<byte[], TicketEntry>(new ByteArrayComparer());

            /// Create the token index.
            _tokens = new Dictionary<byte[], TicketEntry>(new ByteArrayComparer());

            /// Create the ticket provider
            _ticketprovider = new Lazy<IContingentTicketProvider>(ValidateTicketProvider);
        }

        /// <summary>
        /// Returns a string that represents the host.
        /// </summary>
        /// <returns>The base description followed by the node identifier.</returns>
        public override string ToString() => base.ToString() + "(" + Node.ID.ToString() + ")";


        /// <summary>
        /// Indicates if the authentication protocol should show IO level debug information.
        /// </summary>
        protected bool ShowIO => ClassTrace.IsTraceEnabled(typeof(P4759IOTraceFlag));

        /// <summary>
        /// Indicates if host certificates are shown in trace mode.
        /// </summary>
        protected bool ShowX509 => false;

        /// <summary>
        /// Indicated whether access tokens are shown in trace mode.
        /// </summary>
        protected bool ShowTokens => false;

        /// <summary>
        /// Indicates if access tickets are shown in trace mode.
        /// </summary>
        protected bool ShowTickets => false;

        /// <summary>
        /// Indicates if authentication sessions are shown in trace mode.
        /// </summary>
        protected bool ShowSession => false;

        /// <summary>
        /// Checks for exception on the specified task.
        /// </summary>
        /// <param name="task">The task to check.</param>
        protected void CheckTaskException(Task task)
        {
            // Obtain the task exception.
            Exception exception = task.Exception;

            // Check for a task exceptio
            if (exception != null)
            {
                // Indicate that this means a fatal failure in the host.
                exception = exception.PruneToSignificant();
                // Task.Exception is null for tasks that did not fault, including cancelled ones,
                // so only faults are reported. It is an AggregateException wrapper, so it is
                // pruned first and the warning message comes from the significant inner failure.
                Warning(true, $"W4759-10: CUBE authentication FATAL error: {exception.Message}", exception);
            }
        }

        /// <summary>
        /// Validates the host's own certificate.
        /// </summary>
        /// <returns>The host certificate.</returns>
        private X509Certificate2 ValidateHostCertificate()
        {
            // The certificate.
            X509Certificate2 certificate;

            /// Obtain the subject of the instance
            Data.Subject subject = Node.InstanceCertificate.Subject;

            // Create the certificate from the key.
            certificate = CreateX509Certificate(subject);

            /// Trace the host certificate.
            Trace(ShowX509, $"M4760-15: CUBE authenticator using certificate {certificate.Subject.Quote()}.");

            // Ad the certificate to the map
            CertMap.Insert(certificate);

            /// Report the certificate
            CUBESecurityMonitor.Report(SecurityEventCode.NodeAuthCertCreate, certificate);

            // Return the certificate.
            return certificate;
        }

        /// <summary>
        /// Validates the authenticators ticket provider.
        /// </summary>
        /// <returns>The ticket provider.</returns>
        private IContingentTicketProvider ValidateTicketProvider()
        {
            // This runs once, through the Lazy, on first access of TicketProvider. The provider
            // keeps a reference back to this host so that OnTicketAcquired can register each
            // acquired ticket with Node.
            return new HostTicketProvider(this);
        }

        /// <summary>
        /// Creates the certificate request.
        /// </summary>
        /// <param name="subject">The subject of the certificate.</param>
        /// <returns>The certificate request.</returns>
        /// <exception cref="NotSupportedException">The key type is not supported.</exception>
        private CertificateRequest CreateCertificateRequest(Subject subject)
        {
            // Every non-RSA key throws before the return, so a request that is returned is never
            // null.
            CertificateRequest request = null;
            // For example, network name "node-a" in contingent "alpha" gives "CN=node-a,O=alpha".
            // The same name is used for the self-signed host certificate and for certificates the
            // host issues.
            string subjectname = $"CN={subject.NetworkName},O={Node.Contingent.ContingentName}";

            // RSA.
            RSA rsa = subject.PublicKey.KeyObject as RSA;
            // Only RSA keys are accepted. The "as" cast gives null for any other key type and for
            // a null key object, and both reach the exception below.
            if (rsa != null)
            {
                // SHA-256 with PKCS#1 v1.5 padding is the signature scheme for both the
                // self-signed root and the node certificates it signs.
                request = new CertificateRequest(subjectname, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }

            // Check for unsupported key code
            else
            {
                // When the key object is null, "?." yields null and the brackets in the message
                // are empty. Otherwise they hold the key object's string form.
                throw new NotSupportedException($"E4760-13: CUBE authentication key [{subject.PublicKey.KeyObject?.ToString()}].");
            }

            // Return the certificate request
            return request;
        }

        /// <summary>
        /// Creates a certificate using the specified detail.
        /// </summary>
        /// <param name="subject">The public key.</param>
        /// <param name="issuer">The certificate.</param>
        /// <returns>The created certificate.</returns>
        private X509Certificate2 CreateX509Certificate(Subject subject, X509Certificate2 issuer = null)
        {
            // The certificate.
            X509Certificate2 certificate;

            // Create the request.
            CertificateRequest request = CreateCertificateRequest(subject);

            // Convert the current date to a timeoffset.
            DateTimeOffset now = DateTime.UtcNow;

            // Convert to expiration
            DateTimeOffset expires = now.AddDays(30.0);

            // Check for self-signed, root.
            if (issuer == null)
            {
                /// Add the basic constraints extension
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, true, 1, true));

                // Create self-signed certificate.
                certificate = request.CreateSelfSigned(now, expires);
            }

            // Use issuer to sign the certificate.
            else
            {
                // Check for expiration beyond the issuer expiration (use issuer expiration, instead).
                if (issuer.NotAfter < expires)
                    expires = issuer.NotAfter;

                // Present parent cert with serial number to request signature.
                certificate = request.Create(issuer, now, expires, AccessTokenFactory.CreateNonce(8, true));
            }

            // Return the certificate.
            return certificate;
        }

        /// <summary>
        /// Creates a certificate, signed by the host, that validates another node.
        /// </summary>
        /// <param name="subject">The subject of the other node.</param>
        /// <returns>The node validation certificate.</returns>
        private X509Certificate2 CreateNodeValidationCertificate(Subject subject)
        {
            CubeNetPublicKeyInfo publickey = subject.PublicKey;
            X509Certificate2 certificate;

            string subjectname = $"CN={subject.NetworkName},O={Node.Contingent.ContingentName}";

            // Create the certificate from the key.
            certificate = CreateX509Certificate(subject, HostCertificate);

            /// Trace the host certificate.
            Trace(ShowX509, $"M4765-13: CUBE authentication C4765 certificate created:", certificate.RawData.ToPrettyString());

            // Ad the certificate to the map
            CertMap.Insert(certificate);

            /// Report the certificate
            CUBESecurityMonitor.Report(SecurityEventCode.NodeValCertCreate, certificate);

            // Return the certificate.
            return certificate;
        }

        /// <summary>
        /// Creates an authentication protocol based on the specified protocol identifier.
        /// </summary>
        /// <param name="protocolid">The protocol identifier.</param>
        /// <returns>The authentication protocol.</returns>
        private IAuthenticationProtocol CreateProtocolDriver(int protocolid)
        {
            // The protocol driver.
            IAuthenticationProtocol protocol;

            // Switch on the protocol identifier.
            switch (protocolid)
            {
                // P-4750, contingent membership authentication.
                case 0:
                    // Protocol 0 is the only supported identifier. Each session gets its own
                    // server instance. Reading HostCertificate here can trigger the lazy creation
                    // of the host certificate, together with its map insert and monitor report,
                    // when the first session starts.
                    protocol = new P4759AuthServer(this, this.HostCertificate);
                    break;

                // Unsupported protocol.
                default:
                    // This is thrown inside the session's Lazy factory, and a Lazy in its default
                    // mode caches the exception. TransactWork catches it, replies with disposition
                    // 3, and clears the session, so a later request with the same key starts a
                    // fresh entry.
                    throw new NotSupportedException($"E4750-08: CUBE authentication protocol {protocolid} was not supported.");
            }

            /// Return the protocol.
            return protocol;
        }

        /// <summary>
        /// Creates an access token.
        /// </summary>
        /// <param name="entry">The ticket entry.</param>
        /// <returns>The access token.</returns>
        private AccessTokenInfo CreateAccessToken(TicketEntry entry)
        {
            // The token.
            AccessTokenInfo token;

            /// Get the ticket.
            IContingentAccessTicket ticket = entry.Ticket;

            // Create an access token.
            token = AccessTokenFactory.CreateAccessToken(ticket);

            /// Trace the host result.
            Trace(ShowTokens, $"M4764-05: CUBE authentication TOKEN created {token.AccessToken.To20String()} at {Node.Address}:", token.ToDebugString());

            // Lock the set of tokens.
            lock (_tokens)
            {
                // Record the token.
                _tokens.Add(token.AccessToken, entry);
            }

            // Return the token.
            return token;
        }

        #region IAuthenticationProtocolHost members

        /// <summary>
        /// Looks up the subject reation to a specified subject key identifier.
        /// </summary>
        /// <param name="keyid">The key identifier.</param>
        /// <returns>The subject value.</returns>
        X509Certificate2 ICertificateKeyMap.Lookup(string keyid)
        {
            // The certificate
            X509Certificate2 certificate = CertMap.Lookup(keyid);

            /// Check for failure.
            if (certificate == null)
            {
                /// Attempt to obtain local node certificate information.
                Data.Subject Subject = Node.CS.GetOtherNodeCert4765(keyid);

                // Check for success.
                if (Subject is not null)
                {
                    // Create the node validation certificate.
                    certificate = CreateNodeValidationCertificate(Subject);
                }
            }

            // Return the certificate.
            return certificate;
        }

        /// <summary>
        /// Inserts a certificate into the map.
        /// </summary>
        /// <param name="cert">The certificate to insert.</param>
        bool ICertificateKeyMap.Insert(X509Certificate2 cert) => CertMap.Insert(cert);

        /// <summary>
        /// Registers an access ticket during the authentication process.
        /// </summary>
        /// <param name="ticket">The access ticket.</param>
        /// <param name="token">The access token.</param>
        /// <param name="options">The options flags.</param>
        /// <returns>The access token, if one was returned.</returns>
        AccessTokenInfo IAuthenticationProtocolHost.Register(IContingentAccessTicket ticket, AccessTokenInfo token, int options)
        {
            // GetTicketEntry creates any missing entry, so entry is not null here and a token is
            // always returned. Reading entry.Token creates the access token and adds it to _tokens
            // the first time a ticket key is registered. Later registrations of an equal key
            // return that same token.
            TicketEntry entry;
            AccessTokenInfo result = null;

            /// Ths token must not be supplied.
            DebugVerifier.Assert(token == null);

            // The ticket must be valid.
            DebugVerifier.Assert(ticket.IsValid);

            // Get the entry.
            entry = GetTicketEntry(ticket);

            /// Trace the registered ticket.
            Trace(ShowTickets, $"W4762-09: CUBE authentication TICKET {ticket.TicketKey.To20String()} registered:", ticket.ToDebugString(), result.ToDebugString());

            // The client has previously authenticated the client application host.
            if (entry != null)
            {
                // Obtain the token.
                result = entry.Token;
            }

            /// Register the hosts.
            ((IDRATAVELDA)Node.Database).CertificateRegister(GetCertificateParameters(ticket));

            /// Return any token.
            return result;
        }

        /// <summary>
        /// Validates a certificate with a purpose.
        /// </summary>
        /// <param name="cert">The certificate.</param>
        /// <param name="purpose">The purpose.</param>
        /// <returns>A value indicating whether the certificate was validated for the requested purpose.</returns>
        bool IAuthenticationProtocolHost.Validate(X509Certificate2 cert, string purpose)
        {
            // The result.
            bool result = false;

            /// Report the validation request.
            Warning(false, $"W4762-10: TODO: validate certificate {cert.Subject.Quote()} for purpose {purpose}.");

            // Switch on the action.
            switch (purpose)
            {
                // Examine a node for contingent membership.
                case "consensus-member":
                // Both membership purposes share one branch. Any other purpose string, including
                // null, matches no case and leaves the result false.
                case "contingent-member":
                    /// Report the event.
                    CUBESecurityMonitor.Report(SecurityEventCode.NodeCertCheck, cert);

                    // Accept the host.
                    result = true;
                    break;

                // Examine a client for contingent validation.
                case "contingent-client":
                    /// Report the event.
                    CUBESecurityMonitor.Report(SecurityEventCode.ClientCertCheck, cert);

                    // Log the host for contingent consumption.
                    result = true;
                    // The client purpose is reported under a separate event code from node
                    // membership, so that monitoring can tell the two kinds of check apart.
                    break;
            }

            // Return the result.
            return result;
        }

        /// <summary>
        /// Acquires an access ticket.
        /// </summary>
        /// <param name="encodedticket">The encoded ticket bytes.</param>
        /// <param name="host">The host of the ticket operation.</param>
        /// <param name="hostcert">The host certificate.</param>
        /// <param name="clientcert">The client certificate.</param>
        /// <returns>The access ticket.</returns>
        IContingentAccessTicket IContingentTicketProvider.AcquireTicket(byte[] encodedticket, IAuthenticationProtocolHost host, X509Certificate2 hostcert, X509Certificate2 clientcert)
        {
            /// Validate the host.
            DebugVerifier.Assert(host == this);

            /// Use the ticket provider.
            return TicketProvider.AcquireTicket(encodedticket, host, hostcert, clientcert);
        }

        #endregion

        #region ICUBEAuthentication members

        /// <summary>
        /// Receives a relayed message.
        /// </summary>
        /// <param name="input">The data stream.</param>
        /// <returns>The response message stream.</returns>
        public async Task<RelayMessage> ReceiveMessage(RelayMessage input)
        {
            // The session entry.
            SessionEntry session = GetSession(input);

            // Allocate the next message.
            RelayMessage output = CreateResponseMessage(input);

            /// Process the status message.
            await TransactWork(session, input, output);

            /// Return the next message in the stream.
            return output;
        }

        /// <summary>
        /// Attempts to find the ticket corresponding to an access token.
        /// </summary>
        /// <param name="accesstoken">the access token.</param>
        /// <returns>The ticket, or null if the token was not found.</returns>
        public IContingentAccessTicket LookupTicket(byte[] accesstoken)
        {
            // Null means the token was never issued by this host. Tokens enter _tokens only
            // through CreateAccessToken, which runs on the first read of a ticket entry's Token.
            IContingentAccessTicket result = null;

            // Synchroniszed with the hash
            lock (_tokens)
            {
                /// Attempt to find the access token
                if (_tokens.TryGetValue(accesstoken, out TicketEntry entry))
                {
                    /// Use the original ticket
                    result = entry.Ticket;
                }

                /// Report missing token
                else
                {
                    // A miss is reported but not thrown, so callers must handle the null result. A
                    // null accesstoken makes TryGetValue throw ArgumentNullException rather than
                    // reach this branch.
                    Warning(true, $"W4767-05: CUBE token {accesstoken.To20String()} at {Node.Address} was not found.");
                }
            }

            /// Return the result
            return result;
        }

        /// <summary>
        /// Performs the transaction work.
        /// </summary>
        /// <param name="session">The session entry.</param>
        /// <param name="input">The input message.</param>
        /// <param name="output">The output message.</param>
        private async Task TransactWork(SessionEntry session, RelayMessage input, RelayMessage output)
        {
            // The request frame
            bool terminate = false;
            // Order matters below. session.ProtocolID must be stored before session.Protocol is
            // first read, because the lazy driver reads ProtocolID only once. The first frame
            // therefore fixes the driver for the session, and later protocol IDs are recorded but
            // do not switch it.
            MemoryStream buffer = new MemoryStream();

            // Deserialize the request frame
            AuthenticationFrame request;
            // The request is copied into a seekable memory buffer and rewound before
            // deserialization. The variable is reassigned to a new stream only after this block
            // has disposed of it.
            using (buffer)
            {
                /// Copy to the buffer
                await input.Body.CopyToAsync(buffer);
                
                /// Rewind the buffer
                buffer.Position = 0;

                /// Read the request
                request = AuthenticationSerializer.Deserialize(buffer);
            }

            /// Trace the received message.
            Trace(ShowIO, "M4760-05: CUBE authentication P4759 ---->", request.ToDebugString());

            // Record the protocol identifier.
            session.ProtocolID = request.ProtocolID;

            /// Create the response frame
            AuthenticationFrame response = new AuthenticationFrame();

            // Because it has received a valid request it will copy the request protocol identifier.
            response.ProtocolID = request.ProtocolID;

            /// Attempt to
            try
            {
                /// Obtain the cached protocol.
                IAuthenticationProtocol protocol = session.Protocol;

                // Call the transition function.
                response.ProtocolData = protocol.Transact(request.ProtocolData);

                // Indicate the operation is successful.
                response.Disposition = 1;

                // Check if protocol is completed
                terminate = protocol.IsCompleted;

            }

            // Handle exception.
            catch (Exception error)
            {
                /// Preserve the stack trace.
                error = error.PreserveStackTrace();

                /// Report
                Warning(true, $"W4760-12: CUBE authentication HOST error: {error.Message}", error);

                /// Indicate an error
                response.Disposition = 3;

                /// Provide a summary string
                response.ErrorMessage = error.ToSummaryString();

                /// Terminate the state machine.
                terminate = true;
            }

            /// Trace the received message.
            Trace(ShowIO, "M4760-05: CUBE authentication P4759 <----", response.ToDebugString());

            /// Allocate the buffer
            buffer = new MemoryStream();

            // Serialize the response message.
            using (buffer)
            {
                /// Serilaize
                AuthenticationSerializer.Serialize(response, buffer);

                /// Rewind the buffer
                buffer.Position = 0;

                /// Copy the buffer
                await buffer.CopyToAsync(output.Body);
            }

            /// Flush the stream.
            await output.Body.FlushAsync();

            /// Check for termination
            if (terminate)
            {
                /// Clear the session
                ClearSession(session);
            }
        }

        /// <summary>
        /// Gets a session entry.
        /// </summary>
        /// <param name="input">The sender address.</param>
        /// <returns>The session entry.</returns>
        private SessionEntry GetSession(RelayMessage input)
        {
            // The key combines sender address and session value. The same session value from two
            // senders therefore gives two independent entries, each with its own protocol driver.
            string sessionkey = new string[] { input.Sender.SAddress, input.Session.ToString() }.ToSeparatorList();

            // The state entry.
            SessionEntry entry;

            // Synchroninze the index.
            lock (_sessions)
            {
                // Attempt to find the session entry within the session index.
                if (!_sessions.TryGetValue(sessionkey, out entry))
                {
                    // Create the entry.
                    entry = new SessionEntry(this, sessionkey);

                    // Index the entry.
                    _sessions.Add(sessionkey, entry);

                    /// Trace the session creation.
                    Trace(ShowSession, $"M4765-10: CUBE authentication SESSION {sessionkey.To20String()} created.");
                }
            }

            /// Return the entry.
            return entry;
        }

        /// <summary>
        /// Clears a session.
        /// </summary>
        /// <param name="session">The session to clear.</param>
        private void ClearSession(SessionEntry session)
        {
            /// Lock the index
            lock (_sessions)
            {
                /// remove the index entry.
                if (_sessions.Remove(session.SessionKey))
                {
                    /// Trace the session clear.
                    Trace(ShowSession, $"M4765-10: CUBE authentication SESSION {session.SessionKey.To20String()} cleared.");
                }
            }
        }

        /// <summary>
        /// Creates the response message based on the request message.
        /// </summary>
        /// <param name="input">The request message.</param>
        /// <returns>The response message.</returns>
        private RelayMessage CreateResponseMessage(RelayMessage input)
        {
            // Create the response message
            RelayMessage result = new RelayMessage(null);

            // Swap the sender and recipient information.
            result.Sender = input.Recipient;
            // Sender and recipient are swapped so that the reply goes back to the requester.
            // Session, type and the request timestamp are carried over so the requester can match
            // the reply to its request.
            result.Recipient = input.Sender;

            // Mark the response to the request
            result.RequestTimestamp = input.Timestamp;

            // Record the session.
            result.Session = input.Session;

            // Record the type.
            result.Type = input.Type;

            // Return the response message.
            return result;
        }

        #endregion

        #region Access ticket factory


        /// <summary>
        /// Gets the certificate information.
        /// </summary>
        /// <param name="ticket">The contingent access ticket.</param>
        /// <returns>THE CERTIFICATE INFORMATION.</returns>
        private CertificateParameters GetCertificateParameters(IContingentAccessTicket ticket)
        {
            // The parameters come from the ticket's client certificate. Register passes them on to
            // the database certificate registration after the ticket entry is resolved.
            CertificateParameters result;

            /// Get the client certificate
            X509Certificate2 certificate = ticket.ClientCertificate;

            /// A certificate is required
            DebugVerifier.Assert(certificate != null, "E4771-05: client certificate required.");

            /// Rebuild the component information.
            result = CertificateConverter.GetCertificateParameters(certificate);

            /// Return the result.
            return result;
        }

        /// <summary>
        /// Asqures an access ticket for the specified client user parameters.
        /// </summary>
        /// <param name="ticket">The contingent access ticket.</param>
        /// <returns>The access ticket entry.</returns>
        private TicketEntry GetTicketEntry(IContingentAccessTicket ticket)
        {
            // ByteArrayComparer makes lookups compare key contents. Equal ticket keys held in
            // different arrays therefore share one entry and one access token. The lock makes the
            // check and the insert a single step, so concurrent callers cannot add the same key
            // twice.
            TicketEntry entry;

            /// Obtain the ticket key.
            byte[] ticketkey = ticket.TicketKey;

            // Synchronize the ticket index.
            lock (_tickets)
            {
                // Attempt to find the existing ticket in the index.
                if (!_tickets.TryGetValue(ticketkey, out entry))
                {
                    // Allocate the ticket entry.
                    entry = new TicketEntry(this, ticket);

                    // Index the entry.
                    _tickets.Add(ticketkey, entry);
                }
            }

            /// Retturn the entry.
            return entry;
        }

        #endregion

        #region Local classes

        /// <summary>
        /// An entry within the session index.
        /// </summary>
        private class SessionEntry
        {
            /// <summary>
            /// The lazily created protocol driver.
            /// </summary>
            private readonly Lazy<IAuthenticationProtocol> _protocol;

            /// <summary>
            /// Creates a new session entry based on the specified parameters.
            /// </summary>
            /// <param name="parent">The parent session.</param>
            /// <param name="sessionkey">The session key.</param>
            public SessionEntry(AuthenticationHost parent, string sessionkey)
            {
                /// Save the parent.
                this.Parent = parent;

                /// Save the session key.
                SessionKey = sessionkey;

                /// Allocate the protocol.
                _protocol = new Lazy<IAuthenticationProtocol>(() => { return Parent.CreateProtocolDriver(ProtocolID); });

            }

            /// <summary>
            /// Gets the node parent.
            /// </summary>
            public AuthenticationHost Parent { get; }

            /// <summary>
            /// Gets the session protocol driver
            /// </summary>
            public IAuthenticationProtocol Protocol => _protocol.Value;

            /// <summary>
            /// Gets or sets the host protocol identifier.
            /// </summary>
            public int ProtocolID { get; set; }

            /// <summary>
            /// Gets the session key.
            /// </summary>
            public string SessionKey { get; }
        }

        /// <summary>
        /// Contains information about an access token.
        /// </summary>
        private class TicketEntry
        {
            /// <summary>
            /// The lazy token value.
            /// </summary>
            readonly Lazy<AccessTokenInfo> _token;

            /// <summary>
            /// Creates an access ticket entry for the specified ticket.
            /// </summary>
            /// <param name="host">The host authentication that validated the ticket.</param>
            /// <param name="ticket">The access ticket.</param>
            public TicketEntry(AuthenticationHost host, IContingentAccessTicket ticket)
            {
                /// Save the host.
                Host = host;

                /// Save the ticket.
                Ticket = ticket;

                /// Create the token
                _token = new Lazy<AccessTokenInfo>(ValidateToken);
            }

            /// <summary>
            /// Validates the access token. 
            /// </summary>
            /// <returns>The access token.</returns>
            private AccessTokenInfo ValidateToken() => Host.CreateAccessToken(this);

            /// <summary>
            /// Gets the potential authenticator parent.
            /// </summary>
            public AuthenticationHost Host { get; }

            /// <summary>
            /// Gets the access ticet.
            /// </summary>
            public IContingentAccessTicket Ticket { get; }

            /// <summary>
            /// Gets the access token for the entry.
            /// </summary>
            public AccessTokenInfo Token => _token.Value;

        }

        /// <summary>
        /// A ticket provider for the host-level authenticator.
        /// </summary>
        private class HostTicketProvider : AccessTicketProvider
        {
            /// <summary>
            /// Gets the parent authentication node.
            /// </summary>
            public AuthenticationHost Parent { get; }

            /// <summary>
            /// Creates a new provider based on the specified node.
            /// </summary>
            /// <param name="host">The parent node.</param>
            public HostTicketProvider(AuthenticationHost host)
            {
                /// Save the parent node.
                Parent = host;
            }

            /// <summary>
            /// Called before creation of an access ticket.
            /// </summary>
            /// <param name="p">the parameter argument.</param>
            protected override void OnTicketCreateBefore(AccessTicketParameters p)
            {
                /// Let base override
                base.OnTicketCreateBefore(p);

                /// Assign the quota.
                p.Quota = new QuotaAssertion() { Quota = 1000000, Capacity = (long)(10000.0 * 1000000.0) };
            }

            /// <summary>
            /// Called when a ticket is acquired. 
            /// </summary>
            /// <param name="accessticket">The acquired access ticket.</param>
            /// <param name="created">A flag indicating whether the ticket was created.</param>
            protected override void OnTicketAcquired(IContingentAccessTicket accessticket, bool created)
            {
                /// Register the ticket with the node for re-validation.
                Parent.Node.RegisterTicket(accessticket);
            }
        }

        #endregion
    }
}
