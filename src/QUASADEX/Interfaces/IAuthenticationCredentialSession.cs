/*
 * An authentication session that also reports credential status, a requested name and user
 * indications, and processes untyped data with a parameter.
 */
using System;
using QUASADEX.Commands.Security.Credentials;
using Security.Interfaces.Authentication;

namespace QUASADEX.Interfaces
{

public interface IAuthenticationCredentialSession : IAuthenticationSession,
                                                    IServiceProvider
{
    CredentialStatusCode StatusCode { get; }
    string RequestedName { get; }
    object[] UserIndications { get; }

    /// <summary>
    /// sname and devicecid default to null, so only name is required.
    /// </summary>
    void SetRequestedName(string name, string sname = null, string devicecid = null);
    object Process(object data, object parameter);
}
}
