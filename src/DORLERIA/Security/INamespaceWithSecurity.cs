/*
 * Extends a database-backed namespace with a security context property.
 */
using Security.Context;
using DORLERIA.Database;

namespace DORLERIA.Security {
    public interface INamespaceWithSecurity: INamespaceWithDatabase {
        ISecurityContext Security { get; }
    }
}
