using Common;
using Cube.Converters;
using Cube.Interface;
using Cube.Interface.Retention;

namespace Cube.Retention
{
    /// <summary>
    /// Base class of policies to be encoded.
    /// </summary>
    [IncludeType(typeof(AnonymousRetentionPolicyTemplate))]
    [IncludeType(typeof(IndividualRetentionPolicyTemplate))]
    public abstract class RetentionPolicyTemplate
    {
        /// <summary>
        /// Name of principal that should be used to generate
        /// HPP applicable to this policy.
        /// </summary>
        protected abstract string QualifiedName { get; }

        /// <summary>
        /// Returns explicit class of this policy to be included in Policy Statement.
        /// </summary>
        protected abstract RetentionPolicyKind Kind { get; }

        /// <summary>
        /// Returns policy statement or -file instance..
        /// </summary>
        /// <returns>Policy statement.</returns>
        public IRetentionPolicy GetPolicy()
        {
            // The policy key is the SHA-256 of an identifier derived from QualifiedName, so
            // principals with the same name share one policy key. The anonymous template uses the
            // fixed name "anonymous".
            return new RetentionPolicy() {
                Kind = Kind,
                PolicyKey = IdentifierDerivations.DeriveIndividualRetentionPolicyKey(QualifiedName).ToSHA256()
            };
        }
    }
}
