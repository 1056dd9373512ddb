/*
 * Opens authentication sessions for a requesting execution target and maps credentials to
 * principals.
 */
using System;
using Security.Interfaces.Authentication;

namespace QUASADEX.Interfaces
{

public interface IAuthenticationManager : IHandleObject,
                                          IServiceProvider
{
    /// <summary>
    /// idrequestor defaults to null, so the requesting principal is optional.
    /// </summary>
    IAuthenticationSession Open(object argument, IExecutionTarget etrequesting, IPrincipalHandle idrequestor = null);
    void MapCredential(IPrincipalHandle principal, ICredentialObject credential);
}
}
