/*
 * Authenticates a remote peer by running a security protocol client terminal created from the
 * local principal. The peer is accepted only if the domain part of its name equals the delegate
 * name, or its qualified name equals the device CID. Validate either injects a commitment key and
 * then passes a challenge to the terminal, or defers to the base class. In both cases it then
 * reads the remote identity, which is resolved lazily from the terminal's "Remote" result. The
 * single terminal instance is shared by commitment injection, challenge processing and identity
 * validation.
 */
using System;
using System.Linq;

using Common;

using Security;
using Security.Interfaces;
using Security.Interfaces.Authentication;
using Security.Interfaces.KeyStores;

using QUASADEX.Extensions;
using QUASADEX.Commands;
using QUASADEX.Interfaces;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces.Factory;
using QUASADEX.StereoTypes;
using QUASADEX.Security.Abstract;

using Communication.Interfaces;

using Diagnostics = QUASADEX.Diagnostics;

namespace QUASADEX.Security.Authentication
{
	class HandshakeAuthenticationHandle : AuthenticationHandle, IHandshakeAuthenticationHandle
	{
		/// <summary>
		/// Created from the local principal's client factory on first use and reused afterwards.
		/// </summary>
		private readonly Lazy<ISecurityProtocolTerminal> _terminal;
		/// <summary>
		/// Not readonly because InvalidateRemoteIdentity swaps in a fresh Lazy, which repeats the
		/// check on the next read.
		/// </summary>
		private Lazy<ISecurityPrincipal> _remoteidentity;
		/// <summary>
		/// Set to DelegateMatch or DeviceCertificate by ValidateRemoteIdentity and used only in the
		/// verbose log.
		/// </summary>
		private String _grantreason;

		public override String AuthenticatedName => AuthenticatedIdentity?.Name;
		public override ISecurityPrincipal AuthenticatedIdentity => _remoteidentity.Value;
		protected IPrincipalHandle LocalPrincipal { get; }
		public override ISecurityPrincipal LocalIdentity => LocalPrincipal;
		protected ISecurityProtocolTerminal Terminal => _terminal.Value;
		protected String DelegateName { get; }
		protected String DeviceCID { get; }
		public override String ServiceName { get; }

		public HandshakeAuthenticationHandle (IExecutionTarget target, IPrincipalHandle handle, SessionAuthenticationData sad) : base (target)
		{
			// A delegate name is required, since it is the domain that remote names are matched
			// against.
			DelegateName = sad.Delegate ?? throw (new ArgumentNullException());
			LocalPrincipal = handle ?? throw (new ArgumentNullException());
			ServiceName = sad.ServiceName;
			DeviceCID = sad.DeviceCID;
			_terminal = new Lazy<ISecurityProtocolTerminal> (CreateTerminal);
			// Only prepares the lazy check; nothing is validated until AuthenticatedIdentity is
			// first read.
			InvalidateRemoteIdentity();
		}

		protected Boolean ShowVerbose => ClassTrace.IsTraceEnabled (typeof(HandshakeAuthenticationHandle));
		protected Boolean ShowCommitment => ClassTrace.IsTraceEnabled (typeof(Diagnostics.IdentityCommitmentTraceFlag));
		public override StereoType GetKind() => new HandshakeAuthenticationStereoType();
		/// <summary>
		/// This handle has no service identity of its own.
		/// </summary>
		protected override IPrincipalHandle AcquireServiceIdentity() => null;

		/// <summary>
		/// Validate an authentication event based on the data exchanged in the argument. 
		/// </summary>
		/// <param name="argument"></param>
		/// <returns></returns>
		public override Object Validate (Object argument)
		{
			Object r;
			Object[] m;

			// In the array form, element 0 holds the commitment key bytes and element 1 the
			// challenge message, and the key must reach the terminal before the challenge.
			if ((m = argument as Object[]) != null)
			{
				InjectCommitment ((Byte[])m[0]);
				r = ProcessChallenge (m[1]);
			}
			else
			{	// protocol predicate...
				r = base.Validate (argument);
			}
			// Reading AuthenticatedIdentity runs ValidateRemoteIdentity on first access, so a
			// rejected peer throws here. A default Lazy caches that exception, so later reads fail
			// the same way.
			if (AuthenticatedIdentity == null) { throw (new ApplicationException ($"E4667-01: remote identity not available.")); }
			if (ShowVerbose)
			{
				Log.Create (LogSeverity.Notice).WithHeader ($"M2626-26: OAUTH handshake authentication {AuthenticatedIdentity.GetQualifiedName().Quote()} " + 
					$"at {((ISecurityPrincipal)LocalPrincipal).GetQualifiedName().Quote()} ({_grantreason}) successful:")
					.WithFormattedData (new 
					{
						DelegateName = DelegateName, 
						ServiceName = ServiceName, 
						DeviceCID = DeviceCID,
						Reason = _grantreason
					}).Submit();
			}
			return r;
		}

		/// <summary>
		/// Invalidate the remote indentity.
		/// </summary>
		private void InvalidateRemoteIdentity() => _remoteidentity = new Lazy<ISecurityPrincipal> (ValidateRemoteIdentity);

		/// <summary>
		/// Attempt to establish the validity of the remote identity.
		/// </summary>
		/// <returns></returns>
		private ISecurityPrincipal ValidateRemoteIdentity()
		{
			// The terminal must have produced a "Remote" principal; an unfinished or failed
			// handshake throws here.
			if ((Terminal.GetResult ("Remote") is ISecurityPrincipal r) == false)
			{	// remote identity was not established...
				throw (new ArgumentException ($"E2626-33: handshake handle did not receive remote identity."));
			}
			var n = r.Name;
			var qn = r.GetQualifiedName();
			// The domain is the text after the last '@', for example "svc@corp" gives "corp". A
			// name without '@' yields the whole name.
			var dm = r.Name.Split ('@').Last();
			if (dm == DelegateName) { _grantreason = "DelegateMatch"; }
			else if (DeviceCID != null && qn == DeviceCID) { _grantreason = "DeviceCertificate"; }
			else
			{	// access denied...
				// Neither the delegate domain nor the device CID matched, so access is denied.
				throw (new IdentityAccessException ($"E2626-37: handshake access denied to {r.Name.Quote()}, expected domain {DelegateName.Quote()}."));
			}
			return r;
		}

		/// <summary>
		/// Inject the commitment into the security terminal.
		/// </summary>
		private void InjectCommitment (Byte[] value)
		{
			// The commitment bytes are loaded as a key through the local principal's key store.
			var key = LocalPrincipal.GetService <IKeyStoreLoad>().LoadKey (value);

			if (ShowCommitment) { Log.Pimp("M2629-72: handshake [{0}] commitment {1} inject ({2})...", LocalPrincipal, key.ID.To7String(), LocalPrincipal.Target); }
			// A commitment without its private part is rejected before the terminal ever sees it.
			if (key.HasPrivate == false)
			{
				throw (new InvalidOperationException ($"E2629-21: handshake " + 
					$"{((ISecurityPrincipal)LocalPrincipal).Name.Quote()} commitment {key.ID.To7String()} private-key unavailable."));
			}
			// The terminal picks the key up under the "InjectedCommitment" parameter name.
			Terminal.SetParameter ("InjectedCommitment", key);
		}

		/// <summary>
		/// Process the protocol challenge.
		/// </summary>
		/// <param name="message"></param>
		/// <returns></returns>
		private Object ProcessChallenge (Object message) => Terminal.Process (message);
		
		private ISecurityProtocolTerminal CreateTerminal() => LocalPrincipal.GetService<ISecurityProtocolClientFactory>().CreateClient();
	}
}
