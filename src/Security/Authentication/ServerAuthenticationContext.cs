/*
 * A server-side authentication context that either builds a new ECA server protocol for a
 * principal or adopts an existing protocol terminal, taking its local principal from the "Local"
 * result and leaving the requestor null.
 */
using Security.ECAP;
using Security.Interfaces;
using System;

namespace Security.Authentication
{
    internal class ServerAuthenticationContext : AuthenticationContext
    {
        protected override string DebugTag => "SAC";

        public ServerAuthenticationContext(IServiceProvider sp, ISecurityPrincipal principal, object requestor) : base(sp, principal, requestor)
        {
            var protocol = new ECAProtocolFactory().CreateServer(principal);
            SetProtocol(protocol);
        }

        /// <summary>
        /// If the adopted protocol is already ready, SetProtocol completes the context at once, and
        /// Process will refuse input.
        /// </summary>
        public ServerAuthenticationContext(IServiceProvider sp, ISecurityProtocolTerminal protocol) : base(sp, (ISecurityPrincipal)protocol.GetResult("Local"), null)
        {
            SetProtocol(protocol);
        }
    }

}
