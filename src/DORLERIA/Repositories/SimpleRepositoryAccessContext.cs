/*
 * Access context that only carries the given security context, used to adapt security-based
 * service calls.
 */
using Security.Context;

namespace DORLERIA.Repositories
{
    /// <summary>
    /// For general purpose use
    /// </summary>
    public class SimpleRepositoryAccessContext : IRepositoryAccessContext
    {
        public SimpleRepositoryAccessContext(ISecurityContext security)
        {
            this.Security = security;
        }

        public ISecurityContext Security { get; }
    }
}
