/*
 * Authentication session handle exposing authenticated, local and service identities, the method
 * descriptor, the parent execution target, a service name and a web browser session.
 */
using System;
using QUASADEX.Commands.Security;
using Security;
using Security.Interfaces.Authentication;

namespace QUASADEX.Interfaces
{

public interface IAuthenticationHandle : IAuthenticationSession,
                                         IServiceProvider,
                                         IHandle
{
    ISecurityPrincipal AuthenticatedIdentity { get; }
    ISecurityPrincipal LocalIdentity { get; }
    AuthenticationMethodDescriptor Descriptor { get; }
    IExecutionTarget Parent { get; }
    IPrincipalHandle ServiceIdentity { get; }
    string ServiceName { get; }
    Communication.Interfaces.IWebBrowserSession Session { get; }

    /// <summary>
    /// Validate takes and returns untyped objects.
    /// </summary>
    object Validate(object argument);
}
}
