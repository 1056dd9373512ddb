/*
 * Installs a session into an HTTP session security context or discards it; requestidentifier is
 * optional in both calls.
 */
using Common;

namespace QUASADEX.Interfaces
{

[ObjectFactory]
public interface IAuthenticationSessionInstaller
{
    IHttpSessionSecurityContext Install(object session, string requestidentifier = null);
    void Discard(object session, string requestidentifier = null);
}
}
