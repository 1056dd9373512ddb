/*
 * Keeps authentication sessions for one network adapter and routes authentication messages to
 * them. The constructor registers the manager with the adapter's service dispatcher, which then
 * hands it the messages that MessageSelector accepts. TransactAsync maps each message to a session
 * using sender, recipient and direction, and creates responder sessions for incoming requests.
 * Sessions are stored in a dictionary keyed by DeriveKey strings, and every access to it locks
 * that dictionary. Dispose hands all stored sessions to a disposal context and empties the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Security;
using BRIVOTEC.Security.Data;
using Common;
using static System.Diagnostics.Debug;
using static Common.ServiceProviderExtensions;

namespace BRIVOTEC.Network.Services
{
    public class AuthenticationManager : IAuthenticationManager, INetworkNodeAsync
    {
        /// <summary>
        /// Session table keyed by DeriveKey strings; the dictionary itself is the lock object for
        /// every read and write.
        /// </summary>
        protected readonly Dictionary<string, IAuthenticationSession> _entries;
        /// <summary>
        /// Dispose logs a warning when this is not empty.
        /// </summary>
        protected readonly Dictionary<DateTime, IAuthenticationSession> _pendingrequests = new Dictionary<DateTime, IAuthenticationSession>();
        private bool _wasdisposed;
        private int _id;

        public INetworkAdapter Adapter { get; }

        public NetworkAddress Address => Adapter.LocalAddress;

        public ISecurityProvider Security => NetworkAddressManager.Security;

        public IEnumerable<IAuthenticationSession> Sessions
        {
            get
            {
                // Returns a copy taken under the lock, so callers can enumerate it while sessions
                // are added or removed.
                lock (_entries)
                    return _entries.Values.ToList();
            }
        }

        public AuthenticationManager(INetworkAdapter adapter)
        {
            Adapter = adapter ?? throw new ArgumentNullException(nameof(adapter));

            Adapter.GetService(out IServiceDispatcher dispatcher);
            _id = Common.ObjectNumberFactory.GetNextID();
            _entries = new Dictionary<string, IAuthenticationSession>();

            // Registration comes after _entries is created, because the dispatcher's calls into
            // Transact rely on the session table.
            dispatcher.RegisterService(this, MessageSelector);
        }

        private static bool MessageSelector(Message message)
        {
            // Claims every message whose type ID is 259 and leaves all other messages to other
            // services.
            return MessageClass.GetMessageType(message).TypeID == 259;
        }

        protected virtual bool ShowVerbose => Common.ClassTrace.IsTraceEnabled(typeof(CubeAuthenticationVerboseTraceFlag));

        public override string ToString() => "AuthMgr(" + Adapter.LocalAddress.NetworkName + ")";

        protected void Trace(string message)
        {
            Trace(ShowVerbose, Common.LogSeverity.Trace, message);
        }

        protected void Trace(bool condition, Common.LogSeverity severity, string message, params object[] data)
        {
            if (condition)
            {
                Common.Log.Create(severity)
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
            }
        }

        protected void Warning(string message, params object[] data)
        {
            Trace(true, Common.LogSeverity.Warning, message, data);
        }

        protected void Warning(bool condition, string message, params object[] data)
        {
            Trace(condition, Common.LogSeverity.Warning, message, data);
        }

        protected static void Check(bool condition, string message)
        {
            if (!condition)
                throw new AuthenticationException(message);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag turns repeated Dispose calls into no-ops.
            if (!_wasdisposed)
            {
                _wasdisposed = true;

                // Sessions are queued on the context and the table is cleared under the lock; the
                // context itself is disposed only after the lock is released.
                using (var dc = new Common.DisposalContext(true))
                {
                    lock (_entries)
                    {
                        dc.AddDisposal(_entries.Values);
                        _entries.Clear();
                    }
                }

                if (0 < _pendingrequests.Count)
                    Trace(true, Common.LogSeverity.Warning, "W5194-04: authentication manager disposing with " + _pendingrequests.Count + " pending requests.");
            }
        }

        /// <summary>
        /// Returns the stored session for the direction-qualified endpoint pair, creating and
        /// storing a CUBE.NET session when none exists and createif is set; otherwise returns null
        /// when nothing is stored.
        /// </summary>
        public IAuthenticationSession AcquireSession(NetworkAddress origin, NetworkAddress destination, bool createif, bool isresponder = false)
        {
            origin = origin ?? throw new ArgumentNullException(nameof(origin));
            destination = destination ?? throw new ArgumentNullException(nameof(destination));

            var s = DeriveKey(origin, destination, isresponder);

            lock (_entries)
            {
                // The non-short-circuit & always runs TryGetValue, so e is set; a session is
                // created only when the key is missing and createif is true.
                if (!_entries.TryGetValue(s, out var e) & createif)
                {
                    e = CubeNetAuthenticationFactory.CreateSession(this, origin, isresponder, null, destination);
                    _entries.Add(s, e);
                    Trace(ShowVerbose, Common.LogSeverity.Trace, "M4074-10: CUBE.NET session [" + e?.ToString() + "] for " + e.ToDebugString() + " created.");
                }
                else if (e != null)
                    Trace(false, Common.LogSeverity.Trace, "M4074-60: session [" + e?.ToString() + "] for (" + e.ToDebugString() + ") acquired.");
                else
                    Trace(ShowVerbose, Common.LogSeverity.Warning, "W4074-61: authentication session (" + origin + ", " + destination + ", " + isresponder + ") not found.", Common.Log.GetStackTrace());

                return e;
            }
        }

        /// <summary>
        /// The certificate is loaded through the security provider and must validate before it is
        /// registered with the address manager; the loaded instance is returned.
        /// </summary>
        public CubeNetCertificate AcceptCertificate(CubeNetCertificate netcert)
        {
            netcert = Security.LoadCertificate(netcert);

            var result = Security.ValidateCertificate(netcert);
            // Any result other than Validated throws AuthenticationException and nothing is
            // registered.
            Check(result == CertificateValidationResult.Validated, "E4074-10: bad signature.");

            NetworkAddressManager.AM.Register(netcert);

            return netcert;
        }

        /// <summary>
        /// The key is rebuilt from the session's own origin, destination and role, and whatever
        /// session is stored under it is removed, not necessarily this object; returns false when
        /// the key is absent.
        /// </summary>
        public bool DiscardSession(IAuthenticationSession session)
        {
            var key = DeriveKey(session.Origin, session.Destination, session.IsResponder);
            bool r;

            lock (_entries)
                r = _entries.Remove(key);

            return r;
        }

        public void RegisterSession(IAuthenticationSession session)
        {
            // An existing entry under the same key is overwritten; the warning appears only with
            // verbose tracing on.
            var s = DeriveKey(session.Origin, session.Destination, session.IsResponder);

            lock (_entries)
            {
                if (!_entries.TryGetValue(s, out var e))
                    _entries.Add(s, session);
                else
                {
                    Warning(ShowVerbose, "W5200-05: CUBE.NET authentication session exists, replacing.", s);
                    _entries[s] = session;
                }
            }
        }

        #region Transaction service

        public IEnumerable<Message> Transact(Message message)
        {
            // Blocks the caller until TransactAsync finishes.
            return TransactAsync(message).Result;
        }

        public async Task<Message[]> TransactAsync(Message input)
        {
            var isresponder = input.IsRequest;
            var result = (Message[])null;
            // A request makes this side the responder and creates a session if none exists; a
            // reply only reuses an existing client session. Example with SAddress values A and B:
            // a request from A to B uses key "server:A:B", and B's reply to A looks up
            // "client:A:B".
            var session = AcquireSession(isresponder ? input.Sender : input.Recipient, isresponder ? input.Recipient : input.Sender, isresponder, isresponder);

            if (session != null)
            {
                var output = await session.Transact(input);

                if (output != null)
                    result = new[] { output };
            }

            // An empty array, never null, is returned when no session exists or the session gave
            // no reply.
            result = result ?? new Message[0];

            return result;
        }

        #endregion 

        /// <summary>
        /// Derives a session key serialized as string from a Cube.NET endpoints.
        /// </summary>
        protected static string DeriveKey(NetworkAddress origin, NetworkAddress destination, bool responder)
        {
            // Example: origin A, destination B gives "client:A:B" as requester and "server:A:B" as
            // responder, so both roles for one pair can coexist.
            return (responder ? "server" : "client") + ":" + origin.SAddress + ":" + destination.SAddress;
        }
    }
}
