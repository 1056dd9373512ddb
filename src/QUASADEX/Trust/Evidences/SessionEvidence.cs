/*
 * Session evidence whose scope is a new GlobalTrustScope for each instance.
 */
using QUASADEX.Interfaces;
using QUASADEX.Trust.Abstract;
using QUASADEX.Trust.Scopes;

namespace QUASADEX.Trust.Evidences
{
    public class SessionEvidence : EvidenceReferrer
    {
        public SessionEvidence ( object authentication ) : base ( new GlobalTrustScope()  ) { }
    }
}
