/*
 * Creates authentication contexts and validators tied to one service provider and an optional
 * requestor. Client and server contexts use the provider's ISecurityPrincipal unless a server
 * identity or an existing protocol is passed. The plain-text variants create a two-message
 * password context and a validator that compares hashed passwords.
 */
using Common;
using Security.Exceptions;
using Security.Interfaces.Authentication;
using Security.Interfaces.KeyStores;
using System;
using Security.Methods.Passwords;

namespace Security
{
    public class AuthenticationFactory
    {
        private readonly IServiceProvider _sp;
        private readonly object _requestor;

        public AuthenticationFactory(IServiceProvider sp, object requestor = null)
        {
            // A null provider is rejected here, because GetPrincipal queries it without a null
            // check.
            _sp = sp ?? throw new ArgumentNullException();
            _requestor = requestor;
        }

        public IAuthenticationContext2 CreatePlainTextAuthentication()
        {
            return new PlainTextPasswordAuthentication(_sp, _requestor);
        }

        public IAuthenticationCredentialValidator CreatePlainTextPasswordValidator(string password)
        {
            return new PlainTextPasswordValidator(password);
        }

        public IAuthenticationContext2 CreateClient()
        {
            return new Authentication.ClientAuthenticationContext(_sp, GetPrincipal(), _requestor);
        }

        public IAuthenticationContext2 CreateServer()
        {
            return new Authentication.ServerAuthenticationContext(_sp, GetPrincipal(), _requestor);
        }

        public IAuthenticationContext2 CreateServer(ISecurityPrincipal serveridentity)
        {
            return new Authentication.ServerAuthenticationContext(_sp, serveridentity, _requestor);
        }

        /// <summary>
        /// Static and provider-less, so a context made this way throws NotSupportedException if its
        /// client requests delegation.
        /// </summary>
        public static IAuthenticationContext2 CreateServer(Interfaces.ISecurityProtocolTerminal protocol)
        {
            return new Authentication.ServerAuthenticationContext(null, protocol);
        }

        /// <summary>
        /// Throws SecurityServiceUnavailableException when the provider has no ISecurityPrincipal.
        /// </summary>
        private ISecurityPrincipal GetPrincipal()
        {
            if (!_sp.TryGetService< ISecurityPrincipal>(out var p))
            {
                throw new SecurityServiceUnavailableException($"E2033-01: service provider [{_sp}] does not support [ISecurityPrincipal].");
            }
            return p;
        }

    }


}
