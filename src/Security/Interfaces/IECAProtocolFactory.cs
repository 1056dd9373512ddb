/*
 * Factory for protocol terminals in server, client, anonymous and authority roles. Each terminal
 * is built from a principal passed as an IServiceProvider. Clients also take a protection
 * selector, which defaults to zero.
 */
using System;
using Common;
namespace Security.Interfaces
{
    [ObjectFactory]
    public interface IECAProtocolFactory
    {
        ISecurityProtocolTerminal CreateServer( IServiceProvider principal );
        ISecurityProtocolTerminal CreateClient( IServiceProvider principal, long protectionselector = 0 );
        ISecurityProtocolTerminal CreateAnonymous( IServiceProvider principal );
        ISecurityProtocolTerminal CreateAuthority( IServiceProvider principal );
    }
}
