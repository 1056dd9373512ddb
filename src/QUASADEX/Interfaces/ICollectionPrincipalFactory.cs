/*
 * Acquires a security principal for a requested name under a host principal, with an untyped
 * caller.
 */
using QUASADEX.Attributes;
using QUASADEX.Commands.Session;
using Security;

namespace QUASADEX.Interfaces
{
public interface ICollectionPrincipalFactory
{
    ISecurityPrincipal AcquireIdentity(IExecutionContext ec, string namerequested, ISecurityPrincipal host, object caller);
}
}
