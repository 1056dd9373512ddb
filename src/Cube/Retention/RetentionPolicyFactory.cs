using Cube.Interface;
using Security;

namespace Cube.Retention
{
    /// <summary>
    /// Creates CUBE retention policy statements from security principal.
    /// </summary>
    public static class RetentionPolicyFactory
    {
        /// <summary>
        /// Creates a retention policy statement of the security principal.
        /// </summary>
        /// <param name="principal">Security principal, or null for an anonymous policy.</param>
        /// <returns>Retention policy statement.</returns>
        public static IRetentionPolicy GetPolicy(ISecurityPrincipal principal) => (principal != null) ?
            new IndividualRetentionPolicyTemplate(principal).GetPolicy() :
            new AnonymousRetentionPolicyTemplate().GetPolicy();
    }
}
