/*
 * Supplies a security context for repository access.
 */
namespace DORLERIA.Repositories {
    using Security;
    using global::Security.Context;

    public interface IRepositoryAccessContext {
        ISecurityContext Security { get; }
    }
}
