/*
 * Adds a way to resolve a client's security principal from an untyped site.
 */
using System;
using Security;

namespace Communication.Interfaces
{
    public interface ISessionManagerSecurity : ISessionManager, IServiceProvider
    {
        ISecurityPrincipal GetClientIdentity(Object site);
    }
}
