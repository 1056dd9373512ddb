/*
 * Describes a repository dispatcher: its security context, servers, service names and repository
 * name. It also declares access checks against a permission level, optionally with a signer
 * reference, and access invalidation by name.
 */
using DRATAVEL.Data;
using DRATAVEL.Security;
using Security.Context;
using System.Collections.Generic;

namespace DRATAVEL.Network.Abstract
{
    /// <summary> Interface to CUBE repository services. </summary>
    ///
    public interface ICubeRepositoryDispatcher
    {
        ISecurityContext Security { get; }

        IEnumerable<ICubeRepositoryServer> Servers { get; }

        string[] Services { get; }

        string RepositoryName { get; }

        bool CheckAccess(IAuthorizationTicket ticket, PermissionLevel level, SignerReference sigref = null);

        bool InvalidateAccess(params string[] names);
    }
}
