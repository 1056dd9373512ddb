/*
 * Declares setting authentication session info, plus a settable ServerPrincipal typed as
 * IServiceProvider.
 */
using System;

using Security;
using Security.Authentication;

namespace QUASADEX.Interfaces.Executive
{
    public interface IExecutionTargetAuthenticationContext
    {
        IServiceProvider ServerPrincipal { get; set; }

        void SetSessionInfo(AuthenticationSessionInfo info);
    }
}
