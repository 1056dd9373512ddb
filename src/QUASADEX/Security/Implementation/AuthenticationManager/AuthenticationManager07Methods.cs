/*
 * Opens authentication sessions from a password, from handshake data, or from an existing session
 * key or context. Password opening goes through the cached credential lookup and the entry's
 * validator. The context variants reuse a registered session when its key is known and otherwise
 * build a new handle on the target.
 */
using System;
using Common;
using QUASADEX.Commands;
using Security;
using Security.Interfaces;
using Security.Interfaces.Authentication;
using QUASADEX.Commands.Identity;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Security.Authentication;
using QUASADEX.Security.Credentials;


namespace QUASADEX.Security.Implementation.AuthenticationManager
{
	internal abstract class AuthenticationManager07Methods : AuthenticationManager04Identity
	// ===================================================================================
	{
		protected AuthenticationManager07Methods(IExecutionTarget et)
			: base(et)
		{
		}

		protected IAuthenticationSession OpenPassword(IAuthenticationContextWithPassword password, IPrincipalHandle idrequestor)
		{
			string username = password.GetUserName();
			if (string.IsNullOrWhiteSpace(username))
				throw new ArgumentException("E2209-08: username required.");
			// A missing requestor is only logged; the lookup then runs as the manager identity.
			if (idrequestor == null)
				Log.Restraint("R3086-08: authentication requestor was not set.");
			CredentialEntry entry;
			if (!TryGetCredentialEntry(idrequestor, username, out entry))
			{
				Warning("W2209-10: authentication credential entry for user " + username.Quote() + " was unavailable.");
				throw new AuthenticationCredentialException();
			}
			// Reading Validator may run the identity resolution and credential search for a
			// catalog entry.
			if (entry.Validator == null)
			{
				Warning("W2382-14: authentication " + username.Quote() + " credential validator unavailable.");
				// All three failure cases throw the same exception without detail; only the
				// warnings tell them apart.
				throw new AuthenticationCredentialException();
			}
			if (!entry.Validator.AcceptCredential(password.GetPassword()))
			{
				Warning("W2209-11: authentication " + username.Quote() + " password verification [" + entry.Validator + "] failed.");
				throw new AuthenticationCredentialException();
			}
			IAuthenticationSession result;
			// The key is random data encoded in base 32, the same encoding used when a context's
			// session ID is looked up below.
			string sessionkey	= SessionIdentifier.CreateRandom().Data.ToBase32();
			result				= new BasicAuthenticationSession(sessionkey, entry.Identity, username);
			// Verbose mode logs this at trace severity, otherwise at information.
			Log.CreateDebug().WithSeverity(Verbose ? LogSeverity.Trace : LogSeverity.Information)
				.WithHeader("{0}", "M2246-06: identity " + entry.Identity.Name.Quote() + " authenticated username " + username.Quote() + " session " + result.SessionKey.To7String() + " by " + (idrequestor?.Name ?? "(no-requestor)") + " from password.")
				.Submit();
			return result;
		}

		protected IAuthenticationSession OpenAuthenticationData(Communication.Interfaces.SessionAuthenticationData sad, IExecutionTarget etrequesting)
		{
			HandshakeAuthenticationHandle result;
			IdentityAcquireCommand c		= new IdentityAcquireCommand();
			c.Authentication				= sad;
			IPrincipalHandle identity;
			// The identity comes from running the acquire command with the handshake data on the
			// target.
			Target.ExecuteExtract(out identity, c);
			result							= new HandshakeAuthenticationHandle(etrequesting, identity, sad);
			return result;
		}

		protected IAuthenticationSession OpenSessionAuthenticationContext(ISessionAuthenticationContext context)
		{
			IAuthenticationSession authsession;
			if (!TryLookupSessionKey(context.SessionKey, out authsession))
				authsession = new ECAPAuthenticationHandle(Target, context.SessionKey);
			return authsession;
		}

		protected IAuthenticationSession OpenSecurityAuthenticationContext(IAuthenticationContextSession ac)
		{
			IAuthenticationSession authsession;
			if (!TryLookupSessionKey(ac.SessionID.ToBase32(), out authsession))
				authsession = new ECAPAuthenticationHandle(Target, ac);
			return authsession;
		}
	}
}
