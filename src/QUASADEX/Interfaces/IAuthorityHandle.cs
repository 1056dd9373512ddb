/*
 * Authority handles list supported domains, answer certificate queries and accept log handles; log
 * handles receive reports and log queries run searches, each given the sending authority.
 */
using System;
using System.Collections.Generic;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Security.Report;

namespace QUASADEX.Interfaces
{

public interface IAuthorityHandle : IHandle,
                                    IObjectWithPrincipal,
                                    IServiceProvider
{
    IEnumerable<DomainSpecifier> SupportedDomains { get; }

    void AddAuthorityLog(IAuthorityLogHandle argument);
    IEnumerable<object> QueryCertificates(object searchargument);
}

/// <summary>
/// Report passes the sender first, so one log handle can serve several authorities.
/// </summary>
public interface IAuthorityLogHandle
{
    void Report(IAuthorityHandle sender, AuthorityReport argument);
}

public interface IAuthorityLogQuery
{
    IEnumerable<object> Query(IAuthorityHandle sender, object searchargument);
}
}
