/*
 * Connector to security authorities exposing a realm, a requested name and readiness; it is
 * initialized from a key store and options and can be cloned for a caller.
 */
using System.Collections.Generic;
using Security;

namespace QUASADEX.Interfaces
{

public interface IAuthorityConnector
{
    string Realm { get; }
    string RequestedName { get; }
    IEnumerable<ISecurityPrincipal> Authorities { get; }
    bool IsReady { get; }

    void Initialize(IKeyStoreHandle store, object options, IExecutionContext ecrequesting);
    IAuthorityConnector Clone(ISecurityPrincipal caller, AuthorityConnectorParameters p);
    /// <summary>
    /// Transact takes and returns untyped objects.
    /// </summary>
    object Transact(object mbin);
}
}
