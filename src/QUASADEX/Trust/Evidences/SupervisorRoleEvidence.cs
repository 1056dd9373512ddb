/*
 * Supervisor-role evidence whose scope is a new GlobalTrustScope for each instance.
 */
using QUASADEX.Trust.Abstract;
using QUASADEX.Trust.Scopes;

namespace QUASADEX.Trust.Evidences
{
    public class SupervisorRoleEvidence : EvidenceReferrer
    {
        public SupervisorRoleEvidence() : base(new GlobalTrustScope())
        {
        }
    }
}
