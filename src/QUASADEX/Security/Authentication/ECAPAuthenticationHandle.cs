/*
 * Authentication handle backed by an authentication context. The context is either the session
 * handed to the constructor or one created on first use by an AuthenticationFactory for the
 * service identity. The authenticated name and identity read the remote principal from that
 * context, and GetService returns the same context when asked for IAuthenticationContext2.
 */
using System;

using Security;
using Security.Interfaces.Authentication;

using Common;

using QUASADEX.Extensions;
using QUASADEX.Interfaces.Factory;
using QUASADEX.Commands;
using QUASADEX.Interfaces;

namespace QUASADEX.Security.Authentication
{
	class ECAPAuthenticationHandle : AuthenticationHandle
	{
		private IAuthenticationContext2 _ac;

		/// <summary>
		/// When the handle is built only from a session key, _ac stays null until AcquireContext
		/// runs, and these getters acquire it on first use.
		/// </summary>
		public override String AuthenticatedName => ((IAuthenticationContext2) AcquireContext()).GetRemote()?.Name;
		public override ISecurityPrincipal AuthenticatedIdentity => ((IAuthenticationContext2) AcquireContext()).GetRemote();
		public override Boolean IsParentRequired => false;
		public override String SessionKey { get; }

		public ECAPAuthenticationHandle (IExecutionTarget target, String sessionkey) : base (target) { SessionKey = sessionkey; }

		public ECAPAuthenticationHandle (IExecutionTarget target, IAuthenticationContextSession session) : base (target)
		{
			_ac = session;
			// The session ID is encoded as base32 text, so both constructors end with a string
			// session key.
			SessionKey = session.SessionID.ToBase32();
		}

		public override StereoType GetKind() => new ECAPAuthenticationStereoType();

		protected override IPrincipalHandle AcquireServiceIdentity() => Target.GetDefaultIdentity();

		public override Object GetService (Type stype)
		{
			if (stype == typeof(IAuthenticationContext2)) { return AcquireContext(); }
			else { return base.GetService (stype); }
		}

		/// <summary>
		/// The context is created at most once and then reused; the factory is built from
		/// ServiceIdentity, which this class supplies from the target's default identity.
		/// </summary>
		private Object AcquireContext() => _ac ?? (_ac = new AuthenticationFactory (ServiceIdentity).CreateServer());
	}
}
