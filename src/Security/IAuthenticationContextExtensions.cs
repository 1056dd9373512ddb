using Common;
using Security.Authentication;
using Security.Interfaces.Authentication;
using System;

namespace Security
{
    /// <summary>
    /// Defines extension routines for authentication context handling.
    /// </summary>
    public static class IAuthenticationContextExtensions
    {
        /// <summary>
        /// Returns null, rather than throwing, when the context does not also implement
        /// IAuthenticationContextCredentials.
        /// </summary>
        public static ISecurityPrincipal GetLocal(this IAuthenticationContext2 ac)
        {
            if (ac is IAuthenticationContextCredentials acr)
            {
                return acr.Local;
            }

            return null;
        }

        /// <summary>
        /// Follows the same rule as GetLocal, but for the remote principal.
        /// </summary>
        public static ISecurityPrincipal GetRemote(this IAuthenticationContext2 ac)
        {
            if (ac is IAuthenticationContextCredentials acr)
            {
                return acr.Remote;
            }

            return null;
        }

        /// <summary>
        /// Returns the authentication session information object by requesting it from an authentication context.
        /// </summary>
        /// <param name="ac">
        /// The authentication context.
        /// </param>
        /// <returns>
        /// The authentication session information object.
        /// </returns>
        public static AuthenticationSessionInfo GetSessionInfo(this IAuthenticationContext2 ac)
        {
            // The context is cast directly, so a context that is not an IServiceProvider throws
            // InvalidCastException. A context without a session service yields null.
            if (((IServiceProvider)ac).TryGetService<Interfaces.Authentication.IAuthenticationContextSession>(out var svc))
            {
                return svc.SessionInfo;
            }

            return null;
        }
    }
}
