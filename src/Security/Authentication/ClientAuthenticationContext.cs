/*
 * A client-side authentication context that builds an ECA client protocol for the given principal
 * and installs it through SetProtocol during construction.
 */
using Security.ECAP;
using System;

namespace Security.Authentication
{
    internal class ClientAuthenticationContext : AuthenticationContext
    {
        protected override string DebugTag => "CAC";

        public ClientAuthenticationContext(IServiceProvider sp, ISecurityPrincipal principal, object requestor) : base(sp, principal, requestor)
        {
            var protocol = new ECAProtocolFactory().CreateClient(principal);
            SetProtocol(protocol);
        }
    }
}
