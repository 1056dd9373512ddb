/*
 * Turns the different authentication objects a session can carry into one
 * SessionAuthenticationData record with an origin, realm and authenticated name, and checks a
 * record for the fields later steps require. CreateFrom picks a branch by the argument's runtime
 * type and hands certificate-based context credentials to CreateFromAuthenticationContext.
 * ValidateSAD is a separate check that callers apply when a key identifier, a name and a realm are
 * all mandatory.
 */
using System;
using System.Text;
using Communication.Interfaces;
using Security;
using Security.Interfaces;
using Security.Interfaces.Authentication;
using Security.Interfaces.Passwords;
using Common;

namespace Communication.Server.Authentication
{
	public class SessionAuthenticationDataFactory
	{
		#region Conversion

		/// <summary>Converts password-credentials or principal to SAD.</summary>
		/// <param name="argument"></param>
		public static SessionAuthenticationData CreateFrom(
			object argument)
		{
			SessionAuthenticationData result;

			// The type tests run in order, so an object that implements several of these
			// interfaces takes the first branch it matches. An existing record is returned
			// unchanged.
			if (argument is IPasswordContextCredentials password)
			{
				// Only password-method contexts are accepted. A password context with any other
				// method throws rather than falling through to the later branches.
				if (password.Method is Security.Methods.PasswordMethod)
				{
					result = new SessionAuthenticationData();

					result.Origin = password;
					// The realm comes from the host identity. Format and KeyID are left unset for
					// this origin.
					result.Realm = password.HostIdentity.Name;
					result.UPN = password.AuthenticatedName;
				}
				else
				{
					throw new ArgumentException("E2195-03: password context is not valid.");
				}
			}
			else if (argument is IAuthenticationContextCredentials)
			{
				result = CreateFromAuthenticationContext((IAuthenticationContextCredentials)argument);
			}
			else if (argument is IAuthenticationSession session)
			{
				result = new SessionAuthenticationData { Origin = session, UPN = session.AuthenticatedName, Format = "F2622-21", Realm = "local" };
			}
			else if (argument is SessionAuthenticationData sad)
			{
				result = sad;
			}
			else if (argument is ISecurityPrincipal principal)
			{
				result = new SessionAuthenticationData { Origin = principal, UPN = principal.Name, Format = "F2861-17", Realm = "local" };
			}
			else
			{
				throw new ArgumentException("E2195-04: unable to use [" + argument + "] to create SAD.");
			}

			return result;
		}

		public static SessionAuthenticationData ValidateSAD(
			SessionAuthenticationData argsad)
		{
			// The checks run in the order key, name, realm, so the first missing field decides the
			// error. A name or realm made only of whitespace counts as missing. The same instance
			// is returned, so the call can be chained.
			if (!NameValidation.ValidateBase32Identifier(argsad.KeyID))
			{
				throw new ArgumentException("E2195-11: SAD missing key-identifier.");
			}

			if (String.IsNullOrWhiteSpace(argsad.UPN))
			{
				throw new ArgumentException("E2195-12: SAD missing authenticated-name.");
			}

			if (String.IsNullOrWhiteSpace(argsad.Realm))
			{
				throw new ArgumentException("E2195-13: SAD missing realm.");
			}

			return argsad;
		}

		private static SessionAuthenticationData CreateFromAuthenticationContext(
			IAuthenticationContextCredentials acs)
		{
			SessionAuthenticationData result;
			ISecurityPrincipal remote = acs.Remote;

			(remote as IPrincipalValidationStatus)?.ValidateStatus();

			string upn;

			// Devices are named by their primary name; other remotes are named by their plain
			// name.
			if (acs.IsDevice)
			{
				upn = remote.GetPrimaryName();
			}
			else
			{
				upn = remote.Name;
			}

			result = new SessionAuthenticationData();

			result.Origin = acs;
			result.Format = "quasadex:sad:2195-07";
			result.KeyID = remote.KeyID;

			result.UPN = upn;

			// The realm is the local side's name, while the key and certificate come from the
			// remote principal.
			result.Realm = acs.Local.Name;

			result.Certificate = remote.Certificate.GetBytes();

			return result;
		}

		#endregion
	}
}
