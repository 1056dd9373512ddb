/*
 * Represents a session that is authenticated from the moment it is built: it has no pending state,
 * no error and no message exchange. Key material comes from the wrapped protocol, and the session
 * identifier and the message protection are created on first use and then reused.
 */
using System;
using Common;
using BRIVOTEC.Network;
using BRIVOTEC.Security.Abstract;
using BRIVOTEC.Security.Data;
using Serialization.BER;

namespace BRIVOTEC.Security
{
    internal sealed class ConnectorAuthenticationSession : IAuthenticationSession
    {
        private readonly Lazy<byte[]> _sessionidentifier;

        private readonly Lazy<IMessageProtection> _messageprotection;

        public NetworkAddress Destination { get; }

        public Exception Error => null;

        public bool IsAuthenticated => true;

        public bool IsPending => false;

        public bool IsResponder { get; }

        public NetworkAddress Origin { get; }

        public IMessageProtection MessageProtection => _messageprotection.Value;

        public IAuthenticationProtocol Protocol { get; }

        public byte[] SessionIdentifier => _sessionidentifier.Value;

        public ConnectorAuthenticationSession(IAuthenticationProtocol protocol,
                                              NetworkAddress origin,
                                              NetworkAddress destination,
                                              bool isresponder)
        {
            Protocol = protocol;
            Destination = destination;
            Origin = origin;
            IsResponder = isresponder;
            // The identifier is the protocol's session key derived with the fixed UTF-8 tweak
            // "session-identifier" and computed once on first read, so the protocol must be able
            // to derive keys by then.
            _sessionidentifier = new Lazy<byte[]>(() => Protocol.DeriveSessionKey("session-identifier".ToUTF8()));
            _messageprotection = new Lazy<IMessageProtection>(() => new MessageProtectionHelper());
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Nothing to exchange: the session is authenticated from the start.
        /// </summary>
        public System.Threading.Tasks.Task<Message> Transact(Message input) => System.Threading.Tasks.Task.FromResult<Message>(null);

        /// <summary>
        /// Unlike SessionIdentifier, each call goes back to the protocol and nothing is cached.
        /// </summary>
        public byte[] DeriveSessionKey(byte[] tweak = null) => Protocol.DeriveSessionKey(tweak);

        /// <summary>
        /// Returns an already completed task, so callers waiting on the session continue at once.
        /// </summary>
        public System.Threading.Tasks.Task EnqueueWaiter() => System.Threading.Tasks.Task.CompletedTask;

        /// <summary>
        /// Never pending, so an error never changes the session.
        /// </summary>
        public SessionResponseStatus Report(Exception error) => SessionResponseStatus.NoEffect;

        public string ToDebugString()
        {
            // For origin A and destination B, a responder gives "S1(A<=B)" and an initiator gives
            // "S1(A=>B)"; a null address appears as an empty string.
            return "S1(" + Origin?.ToString() + (IsResponder ? "<=" : "=>") + Destination?.ToString() + ")";
        }
    }
}
