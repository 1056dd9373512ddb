using Cube.Converters;
using Cube.Interface.Retention;
using Security;
using System;

namespace Cube.Retention
{
    /// <summary>
    /// Creates a retention policy for a named principal.
    /// </summary>
    public class IndividualRetentionPolicyTemplate : RetentionPolicyTemplate
    {
        /// <remarks>
        /// Initializes retention policy template.
        /// </remarks>
        /// <param name="principal">Security principal to create policy for.</param>
        public IndividualRetentionPolicyTemplate(ISecurityPrincipal principal)
        {
            // A principal is required; anonymous callers go through
            // AnonymousRetentionPolicyTemplate instead.
            _principal = principal ?? throw new ArgumentNullException();
        }


        /// <summary>
        /// Gets principal name that is used to provide HPP of this policy.
        /// </summary>
        protected override string QualifiedName => _principal.Name;

        // Provides explicit policy kind.
        protected override RetentionPolicyKind Kind => RetentionPolicyKind.Individual;



        // Principal of this security policy.
        private ISecurityPrincipal _principal;
    }
}
