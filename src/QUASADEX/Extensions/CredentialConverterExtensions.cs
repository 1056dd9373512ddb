namespace QUASADEX.Extensions
{
	using QUASADEX.Commands.Security.Credentials;
	using QUASADEX.Interfaces;

	using global::Security.Interfaces.Authentication;

	using System.Linq;
	using System.Net;
	using QUASADEX.Interfaces.Converter;
	using Common;

	/// <summary>
	/// Provides extensions to test framework credential result.
	/// </summary>
	public static class CredentialConverterExtensions
	{
		/// <summary>
		/// Retrieves the QUASADEX interface that represents the cookie container from <see cref="CredentialResult"/>. 
		/// </summary>
		/// <param name="r">The command result.</param>
		/// <returns>The cookie collection.</returns>
		public static IWebCookieCollection GetCookieCollection(this CredentialResult r)
		{
			// When several cookie collections are present, the last one wins.
			return r.Items.OfType<IWebCookieCollection>().LastOrDefault();
		}

		/// <summary>
		/// Retrieves the cookie container from <see cref="CredentialResult"/>. 
		/// </summary>
		/// <param name="r">The command result.</param>
		/// <returns>The cookie container.</returns>
		public static CookieContainer GetCookieContainer(this CredentialResult r)
		{
			// Gives null when the result has no cookie collection.
			return r.GetCookieCollection()?.Container;
		}

		/// <summary>
		/// Retrieves the authentication context from <see cref="CredentialResult"/>. 
		/// </summary>
		/// <param name="r">The command result.</param>
		/// <returns>The authentication context.</returns>
		public static IAuthenticationContext2 GetAuthenticationContext(this CredentialResult r)
		{
			// A direct authentication context is used first. Otherwise the context is taken from
			// the last web client authentication item.
			return  r.Items.OfType<global::Security.Interfaces.Authentication.IAuthenticationContext2>().LastOrDefault() ??
					r.Items.OfType<IWebClientAuthentication>().Select(e => e.Authentication).LastOrDefault();
		}
	}
}
