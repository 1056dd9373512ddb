/*
 * Records the component's trust statement, evidence, evidence factory and trust scope types in a
 * private static read-only array.
 */
namespace QUASADEX.Configuration.Components
{

    /// <summary>Lists the trust statement, evidence and scope types of the component.</summary>
    internal class QUASADEX_COMMON_TrustTypeSet
    {
        /// <summary>
        /// The array is initialized once for the type and shared by all instances. Its entries run
        /// from the accept, reject and confirm statements through the evidences and evidence
        /// factory to the domain, global and object scopes, and end with the signer statements.
        /// </summary>
        private static readonly System.Type[] _types = new System.Type[]
        {
            typeof(QUASADEX.Trust.TrustStatement),
            typeof(QUASADEX.Trust.Statements.SignedIntentStatement),
            typeof(QUASADEX.Trust.AcceptStatement),
            typeof(QUASADEX.Trust.RejectStatement),
            typeof(QUASADEX.Trust.ConfirmStatement),
            typeof(QUASADEX.Trust.Evidences.StaticEvidence),
            typeof(QUASADEX.Trust.Evidences.CatalogEvidence),
            typeof(QUASADEX.Trust.EvidenceFactory),
            typeof(QUASADEX.Trust.Evidences.SupervisorRoleEvidence),
            typeof(QUASADEX.Trust.Evidences.SessionEvidence),
            typeof(QUASADEX.Trust.Scopes.DomainTrustScope),
            typeof(QUASADEX.Trust.Scopes.GlobalTrustScope),
            typeof(QUASADEX.Trust.Scopes.ObjectTrustScope),
            typeof(QUASADEX.Trust.Statements.SignerStatement),
            typeof(QUASADEX.Trust.Statements.OwnerSignerStatement)
        };
    }
}
